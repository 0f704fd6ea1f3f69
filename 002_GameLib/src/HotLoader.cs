/*
 * Tracks registered files with the write time last seen and calls each file's IHotLoad callback
 * when the time on disk differs. Per-frame polling checks a few files every tenth tick and
 * continues from a rotating index. ScanForChanges sweeps every file once and then raises
 * evOnReload. Both paths share _scanIndex, so a full scan resets the rotation.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GameLib
{
    public static class HotLoader
    {
        static public event Action evOnReload;

        public static bool Enabled = false;
        private class WatchedFile
        {

            public string Path;
            public DateTime Modified;
            public IHotLoad Callback;

            public FileInfo GetFile()
            {
                return GetFile(Path, Callback.InContentDirectory, Callback.FileExtension);
            }
            /// <summary>
            /// Content paths become RootDirectory\path.ext with a backslash separator. Other paths
            /// are used exactly as given, with no extension added.
            /// </summary>
            public static FileInfo GetFile(string path, bool isContent, string ext)
            {
                if (isContent)
                    path = Core.Content.RootDirectory + @"\" + path + "." + ext;

                return new FileInfo(path);
            }
        }


        static List<WatchedFile> _timestamps = new List<WatchedFile>();

        public static void Register(string path, IHotLoad callback)
        {
            var file = WatchedFile.GetFile(path, callback.InContentDirectory, callback.FileExtension);
            // Stores the current write time so the first check does not reload a file that was
            // just registered.
            var load = new WatchedFile() { Path = path, Modified = file.LastWriteTime, Callback = callback };
            _timestamps.Add(load);
        }

        static int _scanIndex;
        internal static void CheckForSomeFileChanges()
        {
            if (!Enabled)
                return;

            SPerformance.BeginBlock("Incremental Hot Load");

            //Check for reload per N cycle
            if (GameEngine.Tick % 10 == 0)
            {
                // Checks up to ten files per tenth tick, resuming where the last pass stopped.
                // With 25 files, the third pass checks files 20 to 24 and then wraps to files 0 to
                // 4. An empty list runs zero iterations.
                for (int i = 0; i < Math.Min(10, _timestamps.Count); i++)
                    IterateUpdateCheck();
            }

            SPerformance.EndBlock();
        }
        public static void ScanForChanges()
        {
            // Starts from the first file and stops once the index reaches the end of the list, so
            // every file is checked exactly once.
            _scanIndex = 0;
            if (_timestamps.Count > 0)
            {
                do
                {
                    IterateUpdateCheck();

                } while (_scanIndex < _timestamps.Count);
            }
            evOnReload?.Invoke();
        }

        private static void IterateUpdateCheck()
        {
            // Wraps the rotating index so it can keep advancing across calls. Both callers avoid
            // reaching here with an empty list, where the modulo would divide by zero.
            _scanIndex %= _timestamps.Count;

            var load = _timestamps[_scanIndex];

            var info = load.GetFile();

            // Any difference, earlier or later, triggers a reload. The stored time is updated only
            // after the callback returns, so a callback that throws leaves the old time and is
            // called again on the next check.
            if (info.LastWriteTime != load.Modified)
            {
                load.Callback.HotReload(load.Path);
                load.Modified = info.LastWriteTime;
            }
            _scanIndex++;
        }


    }
}

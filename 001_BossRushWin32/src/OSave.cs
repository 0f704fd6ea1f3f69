/*
 * Saves and loads a game-state object as a text file under the user's application-data folder. The
 * first line holds the format number from Version, which a subclass must override because the base
 * throws. The remaining text is the object's public fields in OSaveObject's form. Loading reads
 * all lines, refuses a higher version, joins the rest and parses it back into this instance.
 * _BeforeSave runs before writing and _AfterLoad after each load that does not throw.
 */
using GameLib;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BossRushWin32
{
    /// <summary>
    /// Thrown while loading when the file's version number is higher than Version returns.
    /// </summary>
    class VersionException : Exception
    {
        public VersionException(int version)
            : base("Version " + version + " cannot be read")
        {
        }
    }

    class OSaveGame : OSaveObject
    {
        string _path;

        public OSaveGame(string file = "save.sav")
        {
            _path = AppData(file);
        }
        /// <summary>
        /// The folder comes from the runtime type's namespace, so a subclass in another namespace
        /// saves elsewhere. The Create option makes the application-data folder if it is absent.
        /// </summary>
        private string AppData(string file)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            var rootNamespace = GetType().Namespace;
            return Path.Combine(appData, "MelsaTec", rootNamespace, file);
        }

        public virtual int Version()
        {
            throw new NotSupportedException();
        }

        public async System.Threading.Tasks.Task SaveAsync()
        {
            _BeforeSave();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Version().ToString());
            SerializeObject(this, sb);

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using (FileStream stream = File.Open(_path, FileMode.OpenOrCreate, FileAccess.Write))
            {
                // OpenOrCreate keeps the existing bytes, so the length is reset to zero; otherwise
                // a shorter save would leave the tail of an older one.
                stream.SetLength(0);
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    await writer.WriteAsync(sb.ToString());
                }
            }
        }

        protected virtual void _BeforeSave()
        {
        }

        public void DeleteFile()
        {
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }
        }

        public async System.Threading.Tasks.Task<bool> LoadAsync()
        {
            List<string> lines = new List<string>();
            if (File.Exists(_path))
            {

                using (StreamReader stream = File.OpenText(_path))
                {
                    while (!stream.EndOfStream)
                    {
                        lines.Add(await stream.ReadLineAsync());
                    }
                    stream.Close();
                }
            }
            // A missing file yields no lines, which _LoadInner reports as not loaded.
            return _Load(lines);
        }

        public bool Load()
        {
            List<string> lines = new List<string>();
            if (File.Exists(_path))
            {
                using (StreamReader stream = File.OpenText(_path))
                {
                    while (!stream.EndOfStream)
                    {
                        lines.Add(stream.ReadLine());
                    }
                    stream.Close();
                }
            }
            return _Load(lines);
        }

        /// <summary>
        /// _AfterLoad gets true only when the file's data was applied. If _LoadInner throws,
        /// _AfterLoad does not run.
        /// </summary>
        private bool _Load(List<string> lines)
        {
            var loaded = _LoadInner(lines);
            _AfterLoad(loaded);
            return loaded;
        }

        private bool _LoadInner(List<string> lines)
        {
            if (lines.Count < 2) return false;

            string version = lines[0];
            if (version == null) return false;

            int i;
            if (!Int32.TryParse(version, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                throw new Exception("failed to parse file");
            }
            // Equal and lower versions are accepted; only a higher one is refused.
            if (i > Version())
            {
                throw new VersionException(i);
            }

            StringBuilder sb = new StringBuilder();
            // The lines are joined with no separator, so the newline after each field's comma
            // drops out and the text parses as one line.
            for (int j = 1; j < lines.Count; j++)
            {
                sb.Append(lines[j]);
            }

            UnSerializeObject(new StringReader(sb.ToString()), this);
            return true;
        }

        protected virtual void _AfterLoad(bool fromFile)
        {
        }
    }
}

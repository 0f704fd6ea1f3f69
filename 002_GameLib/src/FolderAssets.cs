/*
 * Loads all files with one extension from a content folder as child assets and exposes them by
 * key. _Load lists the folder on disk and builds each child with the supplied constructor from its
 * content-relative path. It stores the child under the key made by _CleanUpKey and then the key
 * parser, queues it on the same load, and reports completion only once every child has loaded. The
 * subclasses differ only in key handling: integer ids parsed from file names, lowercased names, or
 * a string-keyed bag whose list order is rotated as items are handed out.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace GameLib
{
    /**
     * Loads every file with the extension in a content folder as a T, keyed by its file name.
     */
    public class FolderAssets<TKey, T> : IAsset where T : IAsset
    {
        /// <summary>
        /// Filled only by _Load, so it is empty until the load has run.
        /// </summary>
        protected Dictionary<TKey, T> _assets = new Dictionary<TKey, T>();

        private Func<string, T> _constructor;
        private Func<string, TKey> _keyParser;
        private string _extension;

        public FolderAssets(
            string path,
            Func<string, T> constructor,
            Func<string, TKey> keyParser,
            string extension = "xnb") :
            base(path)
        {
            _constructor = constructor;
            _keyParser = keyParser;
            _extension = extension;
        }

        /// <summary>
        /// Applied to the file name (without extension) before keyParser.
        /// </summary>
        protected virtual string _CleanUpKey(string key)
        {
            return key;
        }

        public IEnumerable<T> Assets { get { return _assets.Values; } }

        /// <summary>
        /// Throws KeyNotFoundException for an absent key, as Dictionary does; FolderNamedAssets
        /// offers Contains to check first.
        /// </summary>
        public T this[TKey key] { get { return _assets[key]; } }

        /// <summary>
        /// The assets are created and registered here, before returning, and queued on the same
        /// load; this completes once all of them are loaded.
        /// </summary>
        public override bool _Load(OLoad load)
        {
            var bundle = new IAssetBundle();
            // The disk path is the application base directory plus the content root plus this
            // asset's Path. Children are still addressed by the content-relative Path below.
            var folder = System.IO.Path.Combine(AppContext.BaseDirectory, load.con.RootDirectory, Path);

            // Sorted so the order does not depend on the file system.
            foreach (var file in System.IO.Directory.GetFiles(folder, "*." + _extension).OrderBy(f => f, StringComparer.Ordinal))
            {
                var name = System.IO.Path.GetFileNameWithoutExtension(file);
                // The child gets the content-relative name without extension, for example Path
                // "sfx" and file "hit.xnb" give "sfx/hit".
                var asset = _constructor(Path + "/" + name);
                // Dictionary.Add throws on a duplicate key, so two file names that clean up or
                // parse to the same key stop the load here.
                _assets.Add(_keyParser(_CleanUpKey(name)), asset);

                load.Queue(asset);
                bundle.Register(asset);
            }

            if (_assets.Count == 0)
            {
                Core.RaiseError(new Exception("no ." + _extension + " files found in " + Path));
            }

            // If every child is already loaded, report completion now; otherwise finish later,
            // when the bundle raises evLoaded.
            if (bundle.CheckIsLoaded()) { return true; }

            bundle.evLoaded += (IAssetBundle b) => { CompleteLoad(); };
            return false;
        }
    }

    /**
     * For loading assets that derive from IAsset, identified by int.
     */
    public class FolderIdAssets<T> : FolderAssets<int, T> where T : IAsset
    {
        public FolderIdAssets(
            string path,
            Func<string, T> constructor,
            string extension = "xnb") : 
            base(path, constructor, ((string s) => {
            // Each file name must be an integer, for example "12.xnb" becomes key 12. Any other
            // name makes int.Parse throw a FormatException.
            return int.Parse(s, CultureInfo.InvariantCulture);
        } ), extension) { }
    }
    public class FolderNamedAssets<T> : FolderAssets<string, T> where T : IAsset
    {
        public FolderNamedAssets(
            string path,
            Func<string, T> constructor,
            string extension = "xnb") :
            base(path, constructor, (s => { return s; }), extension){}
        public bool Contains(string name)
        {
            // Keys are stored lowercased by _CleanUpKey, so the name passed here must already be
            // lowercase to match.
            return _assets.ContainsKey(name);
        }

        protected override string _CleanUpKey(string i)
        {
            return i.ToLowerInvariant();
        }

    }
    public class FolderAssetBag<T> : FolderAssets<string, T> where T : IAsset
    {
        /// <summary>
        /// Null until _Load runs. Its order is then changed by GetRandomIsh and Shuffle,
        /// independently of the dictionary.
        /// </summary>
        public List<T> Bag;

        public FolderAssetBag(
            string path, 
            Func<string, T> constructor, 
            string extension = "xnb") :
            base(path, constructor, (s => { return s; }), extension)
        {
        }

        public override bool _Load(OLoad load)
        {
            var ret = base._Load(load);
            // Filled right after base._Load because the children are registered synchronously
            // there, even when they have not finished loading.
            Bag = Assets.ToList();
            return ret;
        }

        public T GetRandomIsh()
        {
            // Picks from the front half only, and the pick is moved to the end. An item just
            // returned must drift back through the back half before it can be chosen again, which
            // keeps repeats rare without tracking history.
            var i = util.Seeder.Next(Bag.Count / 2);
            var result = Bag[i];
            Bag.RemoveAt(i);
            Bag.Add(result);
            return result;
        }

        public void Shuffle()
        {
            util.Shuffle<T>(Bag);
        }
    }
}

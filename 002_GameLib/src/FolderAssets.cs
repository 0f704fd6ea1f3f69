using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace GameLib
{
    /**
     * For loading assets that derive from IAsset, identified by int.
     */
    public class FolderIdAssets<T> : FolderAssets<int, T> where T : IAsset
    {
        /// <summary>
        /// Keys must parse as integers. A non-numeric key throws, as int.Parse does. The invariant
        /// culture keeps parsing independent of the machine's locale.
        /// </summary>
        public FolderIdAssets(
            string path,
            Func<string, T> constructor,
            string extension = "xnb") : 
            base(path, constructor, ((string s) => {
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
            return _assets.ContainsKey(name);
        }

        /// <summary>
        /// Lower-casing with the invariant culture keeps keys the same on every machine.
        /// </summary>
        protected override string _CleanUpKey(string i)
        {
            return i.ToLowerInvariant();
        }

    }
    /// <summary>
    /// Bag stays null until _Load has run.
    /// </summary>
    public class FolderAssetBag<T> : FolderAssets<string, T> where T : IAsset
    {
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
            // The bag is filled only after the base load has finished.
            Bag = Assets.ToList();
            return ret;
        }

        /// <summary>
        /// Picks only from the front half and then moves the pick to the end. Recently returned
        /// items stay out of reach until others pass them.
        /// </summary>
        public T GetRandomIsh()
        {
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

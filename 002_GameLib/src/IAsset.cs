using System;
using System.Collections.Generic;

namespace GameLib
{
    /// <summary>
    /// Base of every loadable asset. An asset is queued on an OLoad group, which calls _Load; it is
    /// loaded when _Load returns true or, if it returned false, once it calls CompleteLoad().
    /// </summary>
    public class IAsset
    {
        public delegate void AssetLoadedHandler(IAsset asset);
        public event AssetLoadedHandler evAssetLoaded;

        /// <summary>
        /// Relative to the content root; content files have no extension (e.g. "base/UI/check").
        /// </summary>
        public string Path;

        public bool IsLoaded { get; private set; }

        // set once a group has started loading it, so an asset queued to two groups loads once
        internal bool _started;

        List<Action> _whenLoaded = new List<Action>();

        public IAsset() { }

        public IAsset(string path)
        {
            Path = path;
        }

        public virtual bool _Load(OLoad load)
        {
            return true;
        }

        public virtual bool _Unload(OLoad load)
        {
            return true;
        }

        public virtual bool SafeForParallel { get { return false; } }

        // called by the loader
        internal void _BeginLoad(OLoad load)
        {
            _started = true;
            if (_Load(load))
                CompleteLoad();
        }

        /// <summary>
        /// Only the first call counts; later calls do nothing.
        /// </summary>
        protected void CompleteLoad()
        {
            if (IsLoaded)
                return;
            IsLoaded = true;
            evAssetLoaded?.Invoke(this);

            var acts = _whenLoaded;
            _whenLoaded = new List<Action>();
            foreach (var act in acts)
                act();
        }

        public void doRunNowOrWhenLoaded(Action act)
        {
            if (IsLoaded)
                act();
            else
                _whenLoaded.Add(act);
        }
    }
}

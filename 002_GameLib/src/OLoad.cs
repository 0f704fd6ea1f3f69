using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    /// <summary>
    /// A load group: assets queued together and loaded by load.Update once the group is requested
    /// (AsyncLoad or Preload). Also the context passed to IAsset._Load.
    /// </summary>
    public class OLoad
    {
        public ContentManager con { get { return Core.Content; } }

        HashSet<IAsset> _queued = new HashSet<IAsset>();
        List<IAsset> _all = new List<IAsset>();

        // waiting to be started, with their priority
        List<KeyValuePair<int, IAsset>> _pending = new List<KeyValuePair<int, IAsset>>();

        bool _requested;
        load.eThrottle _throttle = load.eThrottle.Background;
        List<TaskCompletionSource<bool>> _waiting = new List<TaskCompletionSource<bool>>();

        public void Queue(IAsset asset)
        {
            Queue(asset, 0);
        }

        /// <summary>
        /// A higher priority is started earlier; equal priorities keep their queue order.
        /// </summary>
        internal void Queue(IAsset asset, int priority)
        {
            if (!_queued.Add(asset))
                return;
            _all.Add(asset);
            _pending.Add(new KeyValuePair<int, IAsset>(priority, asset));
        }

        public Texture2D Texture(string path)
        {
            return con.Load<Texture2D>(path);
        }

        public bool IsLoaded { get { return _all.All(a => a.IsLoaded); } }

        /// <summary>
        /// Completes at once if everything queued is already loaded.
        /// </summary>
        public Task AsyncLoad(load.eThrottle throttle)
        {
            _Request(throttle);
            if (IsLoaded)
                return Task.CompletedTask;

            var tcs = new TaskCompletionSource<bool>();
            _waiting.Add(tcs);
            return tcs.Task;
        }

        public void Preload()
        {
            _Request(load.eThrottle.Background);
        }

        void _Request(load.eThrottle throttle)
        {
            _requested = true;
            if (throttle > _throttle)
                _throttle = throttle;
        }

        /// <summary>
        /// Starts pending assets: all of them (including ones queued meanwhile) unless the
        /// throttle is Background, which starts a few per call.
        /// </summary>
        internal void _Update(load.eThrottle globalThrottle)
        {
            if (!_requested)
                return;

            var throttle = globalThrottle > _throttle ? globalThrottle : _throttle;
            int budget = throttle == load.eThrottle.Background ? load.BackgroundPerUpdate : int.MaxValue;

            while (budget > 0 && _pending.Count > 0)
            {
                var next = 0;
                for (int i = 1; i < _pending.Count; i++)
                {
                    if (_pending[i].Key > _pending[next].Key)
                        next = i;
                }
                var asset = _pending[next].Value;
                _pending.RemoveAt(next);

                // already started by another group
                if (asset._started)
                    continue;

                budget--;
                try
                {
                    asset._BeginLoad(this);
                }
                catch (System.Exception e)
                {
                    // The asset stays unloaded, so the group does not complete.
                    Core.RaiseError(new System.Exception("could not load " + asset.GetType().Name + " " + asset.Path + ": " + e.Message, e));
                }
            }

            if (_waiting.Count > 0 && IsLoaded)
            {
                var waiting = _waiting;
                _waiting = new List<TaskCompletionSource<bool>>();
                foreach (var tcs in waiting)
                    tcs.TrySetResult(true);
            }
        }
    }
}

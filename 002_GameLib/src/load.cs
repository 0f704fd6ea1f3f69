using System.Collections.Generic;

namespace GameLib
{
    /// <summary>
    /// The load groups, and the loader that the engine runs once per update on the game thread.
    /// </summary>
    public static class load
    {
        /// <summary>
        /// How much loading each update may do: Background starts a few assets per update, the
        /// others everything pending.
        /// </summary>
        public enum eThrottle { Background, Prioritized, Fast }

        /// <summary>
        /// Applies to every requested group on top of the throttle it was requested with.
        /// </summary>
        public static eThrottle Throttling = eThrottle.Background;

        internal const int BackgroundPerUpdate = 3;

        static List<OLoad> _groups = new List<OLoad>();
        static Dictionary<string, OLoad> _keyed = new Dictionary<string, OLoad>();

        public static OLoad Launch = _Add(new OLoad());
        public static OLoad Menu = _Add(new OLoad());
        public static OLoad Game = _Add(new OLoad());

        static OLoad _Add(OLoad group)
        {
            _groups.Add(group);
            return group;
        }

        /// <summary>
        /// Created on first use.
        /// </summary>
        public static OLoad GetKeyedLoad(string key)
        {
            OLoad group;
            if (!_keyed.TryGetValue(key, out group))
            {
                group = _Add(new OLoad());
                _keyed.Add(key, group);
            }
            return group;
        }

        public static void Update()
        {
            // by index: loading may create keyed groups
            for (int i = 0; i < _groups.Count; i++)
            {
                _groups[i]._Update(Throttling);
            }
        }
    }
}

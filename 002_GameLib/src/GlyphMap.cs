using static GameLib.doc;
using static GameLib.meas;
using static GameLib.meas.classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
    /// <summary>
    /// Maps text tokens to images; lookups are cheap rejections first, then a linear scan of keys.
    /// </summary>
    public class GlyphMap
    {

        internal Dictionary<string, ImageAsset> _map = new Dictionary<string, ImageAsset>();
        private string _firstchars = ""; //just a collection of the initial chars of each key, to quickly throw away strings that don't start with an appropriate character.

        public void Add(string key, ImageAsset img)
        {
            _map.Add(key, img);
            // Throws on an empty key; a duplicate key makes the Add above throw before this runs.
            if (!_firstchars.Contains(key[0])) _firstchars += key[0];
        }

        public string MatchToken(string curr, int pos)
        {
            // Fast rejection: no key starts with this character. pos must be inside curr.
            if (!_firstchars.Contains(curr[pos])) return "";

            // Returns the first key found in dictionary order, not the longest, so overlapping
            // keys like "ab" and "abc" may match either.
            foreach (var kvp in _map)
            {
                var key = kvp.Key;
                if (pos + key.Length <= curr.Length && curr.Substring(pos,key.Length)==key) return key;
            }
            return "";
        }

        internal Glyph MakeGlyph(string key, ScaledFont sizer)
        {
            ImageAsset img = _map[key];
            return new Glyph(sizer, img, key);
        }

        

    }
}

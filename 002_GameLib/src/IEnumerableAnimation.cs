using System.Collections.Generic;

namespace GameLib
{
    /// <summary>
    /// An animation derived from IEnumerable. Useful for constructing small scripts and allowing
    /// persistant variables between animation frames.
    /// </summary>
    public class IEnumeratorAnimation : AEnumerableLoop
    {
        /// <summary>
        /// A fresh enumerator is made on every Initialize, so re-running restarts the script from
        /// the top.
        /// </summary>
        public override void Initialize(AnimationManager manager)
        {
            _iterator = _Animation().GetEnumerator();
        }

        /// <summary>
        /// Each yield lasts one frame. The yielded value is ignored because only MoveNext decides
        /// continuation. The default yields once, lasting one frame.
        /// </summary>
        public virtual IEnumerable<bool> _Animation()
        {
            yield return false;
        }
    }
    public class AEnumerableLoop : IAnimation
    {
        protected IEnumerator<bool> _iterator;
        /// <summary>
        /// Leaves _iterator null. A subclass must assign it in Initialize before Advance runs.
        /// </summary>
        internal AEnumerableLoop() { }
        public AEnumerableLoop(IEnumerable<bool> iter)
            : this(iter.GetEnumerator())
        { }
        public AEnumerableLoop(IEnumerator<bool> iter)
        {
            _iterator = iter;
        }
        public override bool Advance(int tick)
        {
            // The animation ends when the sequence runs out, whatever values it yielded.
            return _iterator.MoveNext();
        }
    }
}

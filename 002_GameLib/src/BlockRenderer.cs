/*
 * Declares an empty renderer class and a base block type holding position, size and an alignment,
 * whose maximum-width hint defaults to its minimum of zero.
 */
namespace GameLib{
    internal class BlockRenderer {
    }

    internal class IBlock {
        enum eAlign {
            Left,Right
        }

        internal int X,Y,W,H;

        eAlign Align;

        public virtual void OnScale(float scale) {

        }

        public virtual int SuggestedMinWidth() {
            return 0;
        }

        public virtual int SuggestedMaxWidth() {
            return SuggestedMinWidth();
        }
    }
}

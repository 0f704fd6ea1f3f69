/*
 * A string tree node that draws its text in clrText with the given scaled font at the row origin,
 * ignoring row height, width and selection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    public class StringTreeViewItem : TreeViewItem<string>
    {
        private ScaledFont _font;
        public Color clrText = Color.White;

        public StringTreeViewItem(ScaledFont font, string item)
            : base(item)
        {
            _font = font;
        }

        public override void Draw(int x, int y, int h, int remW, bool selected)
        {
            GScreen.DrawString(_font, Data, x, y, clrText);
        }
    }
}

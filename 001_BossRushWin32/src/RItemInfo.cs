/*
 * Builds the collapsed and expanded info panels for an item ability. The collapsed panel floats
 * the charge count, in the rarity colour, to the right and the ability name to the left. The
 * expanded panel embeds the collapsed one, then a line break and the centred grey description.
 * Both documents are laid out at construction.
 */
using GameLib;
using static GameLib.doc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace BossRushWin32
{
    class RItemInfo : RInfo
    {
        public RItemInfo(IMeasurement width, TAbility ability, int charges)
        {
            var color = TAbility.GetRarityColor(ability.Rarity);
            var styleClass = new TextStyleClass()
            {
                Font = g.font.Large,
                TextColor = color,
                TopMargin = -8,
                BottomMargin = -5
            };
            Collapsed = new FlowDocument(width);
            Expanded = new FlowDocument(width);

            // With 3 charges the count reads "3x ".
            Collapsed.Add(new Text(styleClass, charges + "x "), FlowDocument.eHFloat.Right);

            Collapsed.Add(new Text(titleStyle, ability.Name()), FlowDocument.eHFloat.Left);

            // Laid out before being embedded as a sub-document of the expanded panel.
            Collapsed.LayoutNow();
            
            Expanded.Add(new SubDoc(Collapsed), FlowDocument.eHFloat.Left);
            Expanded.Add(new LineBreak(5));
            Expanded.Add(new TextBlock(descStyle, ability.Description(), TextStyleClass.eAlign.Center), FlowDocument.eHFloat.Left);

            Expanded.LayoutNow();
        }

        protected static TextStyleClass countStyle = new TextStyleClass()
        {
            Font = g.font.SmallHeader,
            TextColor = Color.White,
            Bold = true
        };

        protected static TextStyleClass titleStyle = new TextStyleClass()
        {
            Font = g.font.SmallHeader,
            TextColor = Color.White
        };

        protected static TextStyleClass descStyle = new TextStyleClass()
        {
            Font = g.font.Text,
            TextColor = Color.Gray
        };
    }
}

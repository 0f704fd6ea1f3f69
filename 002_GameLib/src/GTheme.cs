/*
 * Defines three preset OTheme color sets and a shared Global theme that starts as BlueOrange.
 * SetDefaultTheme replaces Global. The grey shades declared first are read by the presets'
 * initializers, so their place in the file matters.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    [AutoInitialize(AutoInitialize.eLoadBy.Launch)]
    public static class GTheme
    {
        /// <summary>
        /// Assigns the given theme to Global. Nothing checks theme for null, and any later read of
        /// Global sees the new value.
        /// </summary>
        public static void SetDefaultTheme(OTheme theme)
        {
            Global = theme;
        }

        /// <summary>
        /// Grey ramp from 20 to 240 per channel, shared by the presets. These must stay above the
        /// presets because static initializers run in declaration order. A preset that read a field
        /// declared after it would get a zeroed color.
        /// </summary>
        private static Color cDarkest = new Color(20, 20, 20);
        private static Color cDarker = new Color(40, 40, 40);
        private static Color cDark = new Color(60, 60, 60);
        private static Color cLight = new Color(180, 180, 180);
        private static Color cLighter = new Color(210, 210, 210);
        private static Color cLightest = new Color(240, 240, 240);

        /// <summary>
        /// Dark fill with light text. MouseoverOverlay scales white by 0.5, and Color
        /// multiplication scales alpha too, which gives a half-strength overlay. ScrollBar is built
        /// from float channels, so its 0.5 alpha is half opacity. Inset and field backgrounds are
        /// transparent so the fill behind them shows through.
        /// </summary>
        public static OTheme LightOnDark = new OTheme()
        {
            ParagraphText = cLightest,
            FormText = cLightest,

            HeaderText = cLighter,
            SubHeaderText = cLighter,
            Fill = cDarkest,

            Label = cLighter,

            ButtonFill = Color.Black,
            ButtonBorder = cLight,
            ButtonText = cLightest,
            
            ControlElement = cLighter,
            ControlGuide = cLight,

            PopupBorder = cLighter,
            PopupFill = cDarker,

            DisabledFill = cDark,
            DisabledText = Color.Gray,

            MouseoverOverlay = Color.White * 0.5f,
            MouseoverText = new Color(247, 202, 61),
            MouseoverObject = new Color(247, 202, 61),

            SelectionOverlay = new Color(80, 80, 80),
            ScrollBar = new Color(1f, 1f, 1f, 0.5f),

            FocusBorder = new Color(255, 188, 61),
            FocusText = new Color(255, 188, 61),
            Cursor = Color.White,
            SelectedTextHighlight = new Color(0, 148, 255, 128),

            InsetFill = Color.Transparent,
            FieldBackground = Color.Transparent,
            FieldBorder = cLight
        };

        /// <summary>
        /// Black text and a black Cursor. Its MouseoverOverlay is a grey with alpha 40. Its
        /// mouseover, focus and selection colors match the other presets.
        /// </summary>
        public static OTheme Legacy = new OTheme()
        {
            ParagraphText = Color.Black,
            FormText = Color.Black,

            HeaderText = Color.DarkSlateGray,
            SubHeaderText = Color.DarkSlateGray,
            Fill = new Color(76, 46, 74),

            Label = Color.DarkSlateGray,

            ButtonFill = new Color(70, 110, 143),
            ButtonBorder = new Color(163, 183, 178),
            ButtonText = new Color(255, 255, 255),
            
            ControlElement = new Color(70, 110, 143),
            ControlGuide = cLight,

            PopupBorder = new Color(204, 165, 51),
            PopupFill = new Color(81, 16, 22),

            DisabledFill = Color.Gray,
            DisabledText = new Color(60, 60, 60),

            MouseoverOverlay = new Color(40, 40, 40,40),
            MouseoverText = new Color(247, 202, 61),
            MouseoverObject = new Color(247, 202, 61),

            SelectionOverlay = new Color(80, 80, 80),
            ScrollBar = new Color(80, 80, 80, 128),

            FocusBorder = new Color(255, 188, 61),
            FocusText = new Color(255, 188, 61),
            Cursor = Color.Black,
            SelectedTextHighlight = new Color(0, 148, 255, 128),

            InsetFill = new Color(54, 86, 112),
            FieldBackground = new Color(54, 86, 112),
            FieldBorder = new Color(163, 183, 178)
        };

        /// <summary>
        /// Differs from Legacy only in header text, popup border and fill, inset fill and field
        /// background. Every other entry has the same value.
        /// </summary>
        public static OTheme BlueOrange = new OTheme()
        {
            ParagraphText = Color.Black,
            FormText = Color.Black,

            HeaderText = new Color(221, 134, 62),
            SubHeaderText = new Color(193, 118, 56),
            Fill = new Color(76, 46, 74),

            Label = Color.DarkSlateGray,

            ButtonFill = new Color(70, 110, 143),
            ButtonBorder = new Color(163, 183, 178),
            ButtonText = new Color(255, 255, 255),
            
            ControlElement = new Color(70, 110, 143),
            ControlGuide = cLight,

            PopupBorder = new Color(163, 183, 178),
            PopupFill = new Color(70, 110, 143),

            DisabledFill = Color.Gray,
            DisabledText = new Color(60, 60, 60),

            MouseoverOverlay = new Color(40, 40, 40,40),
            MouseoverText = new Color(247, 202, 61),
            MouseoverObject = new Color(247, 202, 61),

            SelectionOverlay = new Color(80, 80, 80),
            ScrollBar = new Color(80, 80, 80, 128),

            FocusBorder = new Color(255, 188, 61),
            FocusText = new Color(255, 188, 61),
            Cursor = Color.Black,
            SelectedTextHighlight = new Color(0, 148, 255, 128),

            InsetFill = new Color(70, 110, 143),
            FieldBackground = new Color(70, 110, 143),
            FieldBorder = new Color(163, 183, 178)
        };

        /// <summary>
        /// Start-up theme. It must stay below BlueOrange, because a static initializer that read
        /// BlueOrange before BlueOrange was assigned would get null.
        /// </summary>
        public static OTheme Global = BlueOrange;



    }
}

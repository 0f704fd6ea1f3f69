/*
 * Shows a screen-centred popup with a title, wrapped text and a right-aligned row of buttons;
 * clicking any button reports its label through evChoiceMade and then requests closing through
 * evClose.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;

using static GameLib.meas;
using static GameLib.meas.classes;

namespace GameLib
{
    public class IPopupControl : IInteractiveControl
    {
        public IPopupControl(InterfaceManager iface) : base(iface)
        {
        }
        public virtual event RequestCloseDelegate evClose;
        /// <summary>
        /// Raises evClose without a null check, so a handler must be attached before any button is
        /// clicked.
        /// </summary>
        public void RequestClose()
        {
            evClose();
        }
    }
    public class COptionDialog : IPopupControl
    {
        public delegate void CloseButtonClickedHandler(string label);
        public event CloseButtonClickedHandler evChoiceMade;

        string _title;
        string _rawtext;
        string _text;

        List<CButton> _buttons = new List<CButton>();

        public int Padding = 6;
        static int PAD_BELOW_TEXT = 10;
        bool _dontBotherMeImBusy;

        public COptionDialog(InterfaceManager iface,string title, string text, List<string> buttons = null ) :base(iface)
        {

            _title = title;
            _rawtext = text;

            // A null or empty list becomes a single Ok button, so _buttons[0] always exists for
            // the height calculation in layout.
            if (buttons == null) buttons = new List<string>();
            if (buttons.Count == 0) buttons.Add("Ok");

            foreach (var buttonlabel in buttons)
            {
                CButton btn = new CButton(iface, buttonlabel);
                btn.evClick += () => { evChoiceMade?.Invoke(buttonlabel); RequestClose(); };
                _buttons.Add(btn);
            }
        }


        public override void onLayoutChildren()
        {
            // Guards against re-entry: a call that arrives while this layout is already running
            // returns at once.
            if (_dontBotherMeImBusy) return;
            _dontBotherMeImBusy = true;

            base.onLayoutChildren();

            // A width of 4 * Padding or less (24 px at the default) leaves no room for text, so
            // 150 is used instead.
            if(W <= Padding * 4 )
            {
                W = 150;
            }

            _text = util.WrapText((SpriteFont)font.normal, _rawtext, W - this.Padding * 4);

            H = (font.mediumBold.Measure(_title)).Y + font.normal.Measure(_text).Y + PAD_BELOW_TEXT + _buttons[0].H + Padding*4;
            X = (GScreen.width - W) / 2;
            Y = (GScreen.height - H) / 2;


            // Buttons are placed from last to first, right to left from the right edge and Padding
            // apart. Each is bottom-aligned Padding above the dialog's bottom edge.
            int cx = X + W - Padding;
            for (int i = _buttons.Count - 1; i >= 0; i--)
            {
                var bt = _buttons[i];
                
                bt.Y = Y + H - Padding - bt.H;
                bt.X = cx - bt.W;
                cx = bt.X - Padding;
            }

            _dontBotherMeImBusy = false;
        }


        public override void onDraw()
        {
            GScreen.DrawRect(X, Y, W, H, colors.popupBackground, colors.popupBorder);

            GScreen.DrawString((SpriteFont)font.mediumBold, _title, X + Padding, Y + Padding, colors.popupTitle);

            GScreen.DrawString((SpriteFont)font.normal, _text, X + Padding, Y + Padding * 2 + font.popupTitle.Measure(_title).Y, colors.popupFont);

        }

    }
}

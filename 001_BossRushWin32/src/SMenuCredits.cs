/*
 * Credits screen that builds a flow document of centered headings and lines, shows it in a
 * scrolling viewer, and returns to the high-scores screen on Back, Escape, Backspace, a click on
 * Back, or a controller B or Back press.
 */
using GameLib;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
    class SMenuCredits : SMenu
    {
        CButton btBack;

        public SMenuCredits(PlayerConfig config)
            : base(config)
        {
            btBack = new CTextOnlyButton(iface, "Back", g.font.Medium);
            // The Back button sits at the bottom-left corner of the screen-safe area.
            btBack.Left = meas.ScreenSafe.Left();
            btBack.Bottom = meas.ScreenSafe.Bottom();
            btBack.AddKeyHandler(Keys.Escape);
            btBack.AddKeyHandler(Keys.Back);
            btBack.evClick += Cancel;

            var doc = new FlowDocument();
            var titleStyle = new TextStyleClass() { Font = g.font.Medium, TextColor = new Color(125, 88, 142) };
            var style = new TextStyleClass() { Font = g.font.Text, TextColor = Color.White };

            // Attribution suffix appended to each music title. It starts with a space so it joins
            // the title, and it ends with a newline and a space, so a line containing one space
            // follows each track.
            var bit = " Kevin MacLeod (incompetech.com)\n" +
                      "Licensed under Creative Commons: By Attribution 3.0\n" +
                      @"http://creativecommons.org/licenses/by/3.0/" + "\n ";

            // The entries are joined with newlines and then split again, so the newlines inside
            // the attribution suffix also become separate lines, each turned into its own centered
            // block.
            foreach (var line in util.Split(util.Join(new[] {
                "*Programming",
                "Jordan Vale",
                " ",
                "*Art",
                "Jordan Vale",
                " ",
                "*Music",
                "8bit Dungeon Boss" + bit,
                "Exit the Premises" + bit,
                "Future Gladiator" + bit,
                "Harmful or Fatal" + bit,
                "In a Heartbeat" + bit,
                "Kick Shock" + bit,
                "Level Up" + bit,
                "Long Time Coming" + bit,
                "Misuse" + bit,
                "Rhinoceros" + bit,
                "Video Dungeon Boss" + bit,
                "Inspired" + bit,
                "Numinous Shine" + bit,
                " ",
                "*Special Thanks",
                "Madison Indies",
            }, "\n"), "\n"))
            {
                // A leading '*' marks a heading: the star is dropped and the title style is used,
                // so "*Art" is shown as "Art". The length check keeps empty lines off the index.
                if (line.Length > 0 && line[0] == '*')
                    doc.Add(new GameLib.doc.TextBlock(titleStyle, line.Substring(1, line.Length - 1), TextStyleClass.eAlign.Center), FlowDocument.eHFloat.Left);
                else
                    doc.Add(new GameLib.doc.TextBlock(style, line, TextStyleClass.eAlign.Center), FlowDocument.eHFloat.Left);
            }
            // All blocks are added and DoneAdding is called before the viewer is given the
            // document.
            doc.DoneAdding();
            var viewer = new GameLib.CFlowDocumentViewer(iface, doc);
            layout.PositionOnScreen(viewer, 0.3f, 0.1f, 0.7f, 0.9f);

            g.SetupScroller(viewer, _leader, true, true);

            if (_leader.UseController)
                g.AddControllerIcon(btBack, g.imgs.controller.B, IBaseControl.eDimension.Right, 1.0f);

            VisualOffset = new Vector2(1, 0);
        }

        public override Color clrBackground
        {
            get { return new Color(30, 30, 30); }
        }

        public override void Update()
        {
            // A controller B or Back press leaves the same way as the Back button.
            if (_leader.UseController && _leader.Controller.WasButtonPressed(eButton.B, eButton.Back))
                Cancel();

            base.Update();
        }

        /// <summary>
        /// Pans left back to the high scores, the reverse of the rightward pan that the high-scores
        /// screen uses to open credits.
        /// </summary>
        void Cancel()
        {
            StartSwitchTo(new SMenuHighScores(_leader), STPan.ePanDir.Left);
        }
    }
}

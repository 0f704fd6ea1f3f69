/*
 * Builds four menu scenes. CControls lays out a two-column input table, gamepad or keyboard
 * depending on whether the player has a controller, inside a scrolling document, and SControls
 * centres it with a Back button. SStatsPage turns counters kept by SGame into six letter grades
 * plus a total and reveals them one by one on a storyboard before Exit returns to the top menu.
 * SShapeConfig shows three ship lists where picking a ship in one list drops it from the others.
 */
using System.Collections.Generic;
using System.Linq;
using GameLib;
using static GameLib.IBaseControl;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace BossRushWin32 {
    class CControls : IMultiControl {
        TextStyleClass textStyle, labelStyle;
        ScaledFont _font;
        TableRenderer _table;
        CFlowDocumentViewer _ctlDoc;
        /// <summary>
        /// Inset between this control's edges and the document viewer placed inside it.
        /// </summary>
        IMeasurement _pad = 30;
        PlayerConfig _config;

        public CControls(IControlContainer iface, PlayerConfig config, ScaledFont font)
            : base(iface) {
            _config = config;
            _font = font;
            textStyle = new TextStyleClass() { Font = font, TextColor = Color.Gray };
            labelStyle = new TextStyleClass() { Font = font, TextColor = Color.White };
        }
        public override void Initialize() {
            base.Initialize();


            // The table is picked once here, so a controller assigned after Initialize leaves the
            // keyboard list on screen.
            if(_config.UseController) {
                // Two columns by ten rows: row 0 holds the header in the text column, rows 1 to 9
                // pair a button glyph in column 0 with its action in column 1.
                _table = new TableRenderer(2, 10);
                _table.SetColumnWidthPercent(0, 40);
                _table.SetColumnWidthPercent(1, 60);

                _table.Add(new doc.TextBlock(labelStyle, "CONTROLS:"), 1, 0);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.LStick), 0, 1);
                _table.Add(new doc.TextBlock(textStyle, "Move"), 1, 1);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.RStick), 0, 2);
                _table.Add(new doc.TextBlock(textStyle, "Aim"), 1, 2);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.RT), 0, 3);
                _table.Add(new doc.TextBlock(textStyle, "Primary Fire"), 1, 3);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.LT), 0, 4);
                _table.Add(new doc.TextBlock(textStyle, "Secondary Fire"), 1, 4);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.RB), 0, 5);
                _table.Add(new doc.TextBlock(textStyle, "Use ability"), 1, 5);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.LB), 0, 6);
                _table.Add(new doc.TextBlock(textStyle, "Use Item"), 1, 6);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.Start), 0, 7);
                _table.Add(new doc.TextBlock(textStyle, "Pause"), 1, 7);

                // Start serves both Pause and Next Level, so it fills two rows, where the keyboard
                // table merges them into one Enter row.
                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.Start), 0, 8);
                _table.Add(new doc.TextBlock(textStyle, "Next Level"), 1, 8);

                _table.Add(new doc.Glyph(textStyle.Font, g.imgs.controller.Y), 0, 9);
                _table.Add(new doc.TextBlock(textStyle, "Pickup / Swap Weapon"), 1, 9);
            } else {
                // Eight rows: the header plus seven keys, with no Aim row and one Enter row for
                // Pause and Next Level.
                _table = new TableRenderer(2, 8);
                _table.SetColumnWidthPercent(0, 40);
                _table.SetColumnWidthPercent(1, 60);
                _table.Add(new doc.TextBlock(labelStyle, "CONTROLS:"), 1, 0);

                _table.Add(new doc.TextBlock(labelStyle, "W/A/S/D"), 0, 1);
                _table.Add(new doc.TextBlock(textStyle, "Move"), 1, 1);

                _table.Add(new doc.TextBlock(labelStyle, "Left Click"), 0, 2);
                _table.Add(new doc.TextBlock(textStyle, "Primary Fire"), 1, 2);

                _table.Add(new doc.TextBlock(labelStyle, "Right Click"), 0, 3);
                _table.Add(new doc.TextBlock(textStyle, "Secondary Fire"), 1, 3);

                _table.Add(new doc.TextBlock(labelStyle, "Space"), 0, 4);
                _table.Add(new doc.TextBlock(textStyle, "Use ability"), 1, 4);

                _table.Add(new doc.TextBlock(labelStyle, "Ctrl"), 0, 5);
                _table.Add(new doc.TextBlock(textStyle, "Use Item"), 1, 5);

                _table.Add(new doc.TextBlock(labelStyle, "Enter"), 0, 6);
                _table.Add(new doc.TextBlock(textStyle, "Next Level / Pause"), 1, 6);

                _table.Add(new doc.TextBlock(labelStyle, "F"), 0, 7);
                _table.Add(new doc.TextBlock(textStyle, "Pickup / Swap Weapon"), 1, 7);
            }
            _table.Layout();

            var fDoc = new FlowDocument();
            fDoc.Add(new doc.Table(_table, true));


            _ctlDoc = new CFlowDocumentViewer(this, fDoc);
            g.SetupScroller(_ctlDoc, _config);

            layout.InsideControl(_ctlDoc, this, _pad);
        }

        public override bool onUpdate() {
            // The viewer is a separate control, so its visibility is copied from this one each
            // update; hiding the panel hides the document with it.
            _ctlDoc.Visible = Visible;
            return base.onUpdate();
        }
    }

    class SControls : IScene {
        PlayerConfig _config;


        public SControls(PlayerConfig config) {
            _config = config;
            // The panel is fixed at 600 by 600 and centred on the screen.
            layout.CenterOn(new CControls(iface, config, g.font.Medium) { Width = 600, Height = 600 }, meas.ScreenHorizCenter(), meas.ScreenVertMid());

            var btB = new CTextOnlyButton(iface, "Back", g.font.Medium);
            btB.AddKeyHandler(Keys.Escape);
            btB.Bottom = meas.ScreenBottom() - 20;
            btB.Left = meas.ScreenLeft() + 20;
            btB.evClick += Cancel;

            if(config.UseController) {
                g.AddControllerIcon(btB, g.imgs.controller.B);
            }
        }

        public override void Update() {
            base.Update();

            // UseController is tested first, so Controller is non-null before WasButtonPressed
            // runs; B backs out like Escape.
            if(_config.UseController && _config.Controller.WasButtonPressed(eButton.B)) {
                Cancel();
            }
        }
        void Cancel() {
            RequestClose();
        }
    }

    class SStatsPage : IScene {
        SGame _game;
        PlayerConfig _player;
        /// <summary>
        /// Declared lowest to highest, so the int values F=0 through S=5 let Total average grades
        /// as numbers.
        /// </summary>
        enum eGrade {
            F, D, C, B, A, S
        }

        public SStatsPage(SGame game, PlayerConfig player) {
            _game = game;
            _player = player;
        }

        public override void _OnInitialize() {
            new CShieldOfJustice(iface, true);

            var frame = new CFrame(iface);
            frame.Pad = 40;

            LStackPanel paneLeft = new LStackPanel(iface, eDimension.Top, eDimension.Width);
            LStackPanel paneRight = new LStackPanel(iface, eDimension.Top, eDimension.Width);
            // Both panes take the width of the sample text "DEX: AAA" and sit 40 either side of
            // the screen's centre line, 40% down the screen.
            var w = g.font.Medium.ScaledMeasureX("DEX: AAA");
            paneLeft.Width = w;
            paneLeft.Left = meas.ScreenHorizCenter() - w - 40;
            paneLeft.Top = meas.ScreenHeightPercent(0.4f);
            paneRight.Width = w;
            paneRight.Left = meas.ScreenHorizCenter() + 40;
            paneRight.Top = meas.ScreenHeightPercent(0.4f);



            eGrade gStr = GetStr();
            eGrade gCon = GetCon();
            eGrade gDex = GetDex();
            eGrade gInt = GetInt();
            eGrade gWis = GetWis();
            eGrade gChr = GetChr();
            eGrade gTotal = Total(gStr, gCon, gDex, gInt, gWis, gChr);

            // AddLine appends to _grades in call order, so the six stat labels come first and
            // Total last; the storyboard below relies on that order.
            AddLine(paneLeft, "STR", gStr, false);
            AddLine(paneLeft, "CON", gCon, false);
            AddLine(paneLeft, "DEX", gDex, false);

            AddLine(paneRight, "INT", gInt, false);
            AddLine(paneRight, "WIS", gWis, false);
            AddLine(paneRight, "CHR", gChr, false);
            AddLine(paneRight, "Total", gTotal, true);


            var btExit = new CButton(iface, "Exit", font.mediumBold);
            layout.RelativeToControl(btExit, paneRight, eDimension.Bottom, 20);
            layout.CenterHorizontally(btExit);
            btExit.evClick += Exit;
            btExit.AddKeyHandler(Keys.Escape);
            btExit.AddKeyHandler(Keys.Space);
            btExit.AddKeyHandler(Keys.Enter);


            IBaseControl target = btExit;
            if(_player.UseController) {
                // With a pad, the frame is sized around the Start icon under Exit rather than the
                // button alone.
                target = g.AddControllerIcon(btExit, g.imgs.controller.Start, eDimension.Bottom, 0.5f);
            }


            frame.PositionAround(paneLeft, paneRight, target);

            var story = new AStoryboard();
            // Every label but the last shows on its own beat: with seven labels, x runs 0 to 5 and
            // they appear at 20, 40, 60, 80, 100 and 120.
            for(int x = 0; x < _grades.Count-1; x++) {
                // A C# for loop shares one variable across iterations, so without this copy every
                // closure would read its final value.
                int idx = x;
                story.ActionAt(x * 20 + 20, () => {
                    _grades[idx].Visible = true;
                    GSound.Play(SMainMenu.sndBzzt);
                });
            }


            // Total appears after a gap: (7 + 3) * 20 + 20 = 220, a hundred past the last stat at
            // 120.
            story.ActionAt((_grades.Count+3) * 20 + 20, () => {
                _grades[_grades.Count-1].Visible = true;
                GSound.Play(SMainMenu.sndLaunch);
            });



            Animator.AddAnimation(story);

        }
        List<CLabel> _grades = new List<CLabel>();
        private void AddLine(LStackPanel pane, string label, eGrade grade, bool big) {

            var spSpace = new CSpacer(iface);
            pane.Add(spSpace);
            var font2 = big ? g.font.Large : g.font.Medium;
            // The spacer is one line tall in the grade's font, measured from a string with tall
            // and descending glyphs, so the Total row is taller.
            spSpace.Height = font2.ScaledMeasureY("W|gqp");

            var lA = new CLabel(iface, label, g.font.Medium);
            layout.InsideControl(lA, spSpace, eDimension.Left);
            layout.CenterOnControlVertically(lA, spSpace);


            var lB = new CLabel(iface, GradeName(grade), font2, GradeColor(grade));
            // Every grade starts the width of "Total:  " in from the row's left edge, so all
            // grades line up past the longest label.
            layout.InsideControl(lB, spSpace, eDimension.Left, eDimension.Top, g.font.Medium.ScaledMeasureX("Total:  "));
            lB.Visible = false;
            _grades.Add(lB);
        }

        public override void Update() {
            // The Start icon drawn under Exit is the pad's way out.
            if(_player.UseController && _player.Controller.WasButtonPressed(eButton.Start))
                Exit();
            base.Update();
        }

        private void Exit() {
            g.CleanupForReturnToMenu(_game._config);
            util.Defer(GSceneManager.Launch(new SMenuTop(_player),new STMenuFade()));
        }

        #region Options

        private eGrade GetStr() {
            // Fewer samples grade higher: 20 or fewer gives S, 150 or more gives F, and 85 sits
            // halfway and gives C.
            return CalcGradeLow(_game._statSampleCount, 20, 150);
        }
        private eGrade GetCon() {
            // Share of samples with the boss close, graded on 0 to 0.3; for example 0.15 gives p
            // 0.5 and so C.
            return CalcGradeHigh((float)_game._statBossClose/_game._statSampleCount, 0, 0.3f);
        }
        private eGrade GetDex() {
            return CalcGradeLow(_game._statPlayerDamageTaken, 0, 8);
        }
        private eGrade GetInt() {
            return CalcGradeHigh((float)_game._statAbilityUse/_game._statSampleCount, 0, 0.6f);
        }
        private eGrade GetWis() {
            return CalcGradeHigh((float)_game._statManaUse/_game._statSampleCount, 0, 0.5f);
        }
        private eGrade GetChr() {
            return CalcGradeHigh((float)_game._statInOpen/_game._statSampleCount, 0, 0.7f);
        }


        string GradeName(eGrade grade) {
            return grade.ToString();
        }
        /// <summary>
        /// Only the two extreme grades get a colour: F red, S gold.
        /// </summary>
        Color GradeColor(eGrade grade) {
            if(grade == eGrade.F) {
                return Color.Red;
            }
            if(grade == eGrade.S) {
                return Color.Gold;
            }
            return Color.White;
        }



        #endregion


        /// <summary>
        /// Below min gives F and at or above max gives S; between them p lies in [0, 1) and p * 4
        /// is rounded onto F to A, so S comes only through max. Example on 0 to 0.6: 0.3 gives 2,
        /// C; 0.55 gives 3.67, rounded to 4, A.
        /// </summary>
        eGrade CalcGradeHigh(float val, float min, float max) {
            if(val < min) {
                return eGrade.F;
            }
            if(val >= max) {
                return eGrade.S;
            }

            float p = (val-min)/(max-min);
            eGrade[] grades = new eGrade[] { eGrade.F, eGrade.D, eGrade.C, eGrade.B, eGrade.A };
            int gidx = math.Round(p * (grades.Length-1));
            return grades[gidx];
        }

        /// <summary>
        /// Negating all three values turns "lower is better" into the high form. The bounds swap so
        /// the new min stays below the new max. Example with min 0 and max 8: val 0 gives S, 1
        /// gives A, 2 gives B, and 8 or more gives F.
        /// </summary>
        eGrade CalcGradeLow(float val, float min, float max) {
            return CalcGradeHigh(-val, -max, -min);
        }

        /// <summary>
        /// Grades are averaged as numbers on a 0 to 4 scale, so a mean of A or better gives S.
        /// Example: S, S, A, B, C, F sum to 19, mean 3.17, p * 4 rounds to 3, B.
        /// </summary>
        eGrade Total(params eGrade[] grades) {
            int tot = grades.Sum(g => (int)g);
            return CalcGradeHigh(tot / (float)grades.Length, 0, 4);
        }
    }
    class SShapeConfig : IScene {
        PlayerConfig _config;
        CListView _liRight, _liQ, _liE;
        public SShapeConfig(PlayerConfig config) {
            _config = config;

            _liQ = new CListView(this.iface);
            // The Q list spans 20% to 90% of screen height, a third of the screen wide; E and
            // R-Click each sit 60 right of the previous list with matching height and width.
            layout.FillVerticalPortion(_liQ, 0.2f, 0.9f);
            _liQ.Width = GScreen.width / 3;
            _liQ.Left = 60;
            _liQ.clrBackground.Override = Color.Black;

            _liE = new CListView(this.iface);
            layout.RelativeToControl(_liE,_liQ,eDimension.Right,eDimension.Height,60);
            _liE.Width = meas.RelativeControl(_liQ, eDimension.Width);
            _liE.clrBackground.Override = Color.Black;

            _liRight = new CListView(this.iface);
            layout.RelativeToControl(_liRight, _liE, eDimension.Right, eDimension.Height, 60);
            _liRight.Width = meas.RelativeControl(_liQ, eDimension.Width);
            _liRight.clrBackground.Override = Color.Black;

            _liE.evSelectionChanged += liE_evSelectionChanged;
            _liQ.evSelectionChanged += liQ_evSelectionChanged;
            _liRight.evSelectionChanged += liRight_evSelectionChanged;

            // Compile closes the scene, as Escape does; nothing else runs on click.
            var btClose = new CButton(iface, "Compile", font.normal);
			btClose.clrButtonFill = Color.Black;
            btClose.Right = meas.ScreenRight() - 10;
            btClose.Bottom = meas.ScreenBottom() - 10;
            btClose.AddKeyHandler(Keys.Escape);
            btClose.evClick += btClose_evClick;

            layout.RelativeToControl(new CLabel(iface, "Q", g.font.Large), _liQ, eDimension.Top, eDimension.Left, -20);
            layout.RelativeToControl(new CLabel(iface, "E", g.font.Large), _liE, eDimension.Top, eDimension.Left, -20);
            layout.RelativeToControl(new CLabel(iface, "R-Click", g.font.Large), _liRight, eDimension.Top, eDimension.Left, -20);

        }

        void liRight_evSelectionChanged(IListItem prev, IListItem next) {
            UnselectOthers(_liRight, next);
        }

        void liQ_evSelectionChanged(IListItem prev, IListItem next) {
            UnselectOthers(_liQ, next);
        }

        void liE_evSelectionChanged(IListItem prev, IListItem next) {
            UnselectOthers(_liE, next);
        }

        /// <summary>
        /// Called from each list's selection handler with the list that changed; the other two
        /// lists are checked against the new item.
        /// </summary>
        void UnselectOthers(CListView lv, IListItem next) {
            helpUnselect(lv, _liRight, next);
            helpUnselect(lv, _liQ, next);
            helpUnselect(lv, _liE, next);
        }
        void helpUnselect(CListView lv, CListView selected, IListItem next) {
            // Clears another list's selection when it holds the same ship as the newly chosen
            // item, so a ship sits in at most one slot; a null next changes nothing, and the casts
            // expect ShipItem entries.
            if(lv != selected && next != null && selected.Selected != null && ((ShipItem)selected.Selected)._mode == ((ShipItem)next)._mode) {
                selected.ClearSelection();
            }
        }

        void btClose_evClick() {
            RequestClose();
        }

        class ShipItem : IListItem {
            public TShip _mode;
            const int pad = 5;

            public ShipItem(TShip mode) {
                _mode = mode;
                // Row height is the circle image height plus 5 padding above and below.
                H = TShip.imgCircle.Height + pad + pad;

                clrBackground = Color.Black;
                clrBorder = Color.Transparent;
            }

            public override void Draw(int x, int y, bool mouseover) {
                base.Draw(x, y, mouseover);

                // The icon centres on a point 16 in and 16 down from the padded corner, using
                // image width for both offsets; the name starts at x + 42, past a 32-wide icon
                // cell and a 10 gap.
                GScreen.Draw(_mode.Image, x + pad + 16 - _mode.Image.Width / 2, y + 16 - _mode.Image.Width / 2 + pad);
                GScreen.DrawString(font.normal, _mode.Name, x + 32 + 10, y + 4 + pad, Color.White);
            }
        }

    }
}

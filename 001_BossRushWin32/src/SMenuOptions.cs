/*
 * Provides the options screen in two hosts, a menu scene and a pause-time scene, which both hold
 * the same scrolling pane of settings. The pane builds label and control rows and writes each
 * change straight into the settings, music or sound volume as it happens. It also moves focus up
 * and down by itself. Leaving either host goes through the pane's ValidateAsync, which may ask the
 * player to confirm a change of input method. Settings are saved and the scene left, by switching
 * to the top menu or by closing, only when that validation succeeds.
 */
using GameLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BossRushWin32 {
    /// <summary>
    /// Menu host for the options pane; the Back button, Escape, Backspace and the controller's B or
    /// Back button all lead to BackOut.
    /// </summary>
    class SMenuOptions : SMenu {
        CButton btBack;
        COptionPane paneOptions;
        public SMenuOptions(PlayerConfig config) : base(config) {
            // Passing this scene lets the pane see that it is not in-game, so it adds the
            // input-method row and the Controls button.
            paneOptions = new COptionPane(iface, this, config);
            layout.PositionOnScreen(paneOptions, 0.1f, 0.1f, 0.9f, 0.9f);

            btBack = new CTextOnlyButton(iface, "Back", g.font.Medium);
            btBack.Left = meas.ScreenSafe.Left();
            btBack.Bottom = meas.ScreenSafe.Bottom();
            btBack.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Escape);
            btBack.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Back);
            btBack.evClick += BackOut;
            // The B icon is added only for controller players, matching the controller check in
            // Update.
            if (config.UseController) {
                g.AddControllerIcon(btBack, g.imgs.controller.B, IBaseControl.eDimension.Right);
            }
            VisualOffset = new Microsoft.Xna.Framework.Vector2(0, 2);
        }

        public override void Update() {
            // Controller back presses are polled here every frame, because the button's own
            // handlers cover only the Escape and Back keys.
            if ( _leader.UseController && _leader.Controller.WasButtonPressed( eButton.B, eButton.Back ) ) {
                BackOut();
            }
            base.Update();
        }


        public override Microsoft.Xna.Framework.Color clrBackground {
            get {
                return new Microsoft.Xna.Framework.Color(0, 26, 3);
            }
        }

        /// <summary>
        /// BackOut starts the async chain without waiting on it, so the click handler returns while
        /// a confirmation prompt may still be open.
        /// </summary>
        void BackOut() {
            BackoutAsync();
        }

        async Task BackoutAsync() {
            // Saving and the scene switch happen only when validation passes; a declined prompt
            // leaves the player on this screen with the input picker reset.
            if ( await paneOptions.ValidateAsync() ) {
                await g.Settings.SaveAsync();
                StartSwitchTo(new SMenuTop(_leader, this));
            }
        }
    }

    /// <summary>
    /// Pause-time host: it has the same pane and back handling, but it keeps its own config
    /// reference and closes itself instead of switching scenes.
    /// </summary>
    class SPauseOptions : IScene {

        PlayerConfig _config;
        CButton btBack;
        COptionPane paneOptions;

        public SPauseOptions(PlayerConfig config) {
            _config = config;
            // This scene is not an SMenuOptions, so the pane treats itself as in-game and leaves
            // out the input-method row and the Controls button.
            paneOptions = new COptionPane(iface,  this, config);
            layout.PositionOnScreen(paneOptions, 0.1f, 0.1f, 0.9f, 0.9f);

            btBack = new CTextOnlyButton(iface, "Back", g.font.Medium);
            btBack.Left = meas.ScreenSafe.Left();
            btBack.Bottom = meas.ScreenSafe.Bottom();
            btBack.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Escape);
            btBack.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Back);
            btBack.evClick += BackOut;
            if (config.UseController) {
                g.AddControllerIcon(btBack, g.imgs.controller.B, IBaseControl.eDimension.Right);
            }
        }

        public override void Update() {
            if ( _config.UseController && _config.Controller.WasButtonPressed( eButton.B, eButton.Back ) ) {
                BackOut();
            }
            base.Update();
        }

        void BackOut() {
            BackoutAsync();
        }

        async Task BackoutAsync() {
            if ( await paneOptions.ValidateAsync() ) {
                await g.Settings.SaveAsync();
                RequestClose();
            }
        }

    }

    /// <summary>
    /// Form of settings rows, each with a label on the left and a control starting right of the
    /// pane's centre, stacked downward with a gap of Button_Offset.
    /// </summary>
    class COptionPane : CScrollView {
        PlayerConfig _config;
        CSpinPicker pickInput;
        CTextOnlyButton btControls;
        bool _inGame;
        public COptionPane(IControlContainer iface, IScene state, PlayerConfig config ) : base(iface, new FormManager(state) ) {
            // _inGame is true for any hosting scene other than SMenuOptions, SPauseOptions
            // included.
            _inGame = !(state is SMenuOptions);
            _config = config;

            IMeasurement Button_Offset = 20;
            // Controls start at the pane's horizontal centre plus 20, labels start 20 in from the
            // pane's left edge, and every control's width is leftCol / 2.
            IMeasurement leftCol = meas.CenterOfControlX(this) + Button_Offset;
            IMeasurement LabelLeft = meas.RelativeControl(this, IBaseControl.eDimension.Left) + Button_Offset;
            IMeasurement Offset_Top = OffsetTop + Button_Offset;
            
            // firstRowTop records the top of whichever row comes first, so InnerHeight can be
            // measured from it at the end.
            IMeasurement firstRowTop = null;

            if (!_inGame) {
                CLabel lblInput = new CLabel(this, "Input Method", g.font.Medium);
                lblInput.Top = Offset_Top;
                lblInput.Left = LabelLeft;
                pickInput = new CSpinPicker(this, g.font.Medium );
                pickInput.Options = new List<string>() { "Keyboard", "Gamepad" };
                pickInput.Left = leftCol;
                pickInput.Width = leftCol / 2;
                pickInput.Top = meas.RelativeControl(lblInput, IBaseControl.eDimension.Top);
                // Index 1 is "Gamepad". Choosing an index only records a request, because the
                // switch is confirmed in ValidateAsync.
                if (_config.UseController)
                    pickInput.SelectedIndex = 1;
                AddHandlers(pickInput);

                btControls = new CTextOnlyButton(this, "Controls", g.font.Medium);
                layout.RelativeToControl(btControls, pickInput, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Width, Button_Offset);
                btControls.evClick += btControls_evClick;
                btControls.GamePad = _config.Controller;
                // The rows after this one stack beneath the Controls button instead of at the
                // pane's top offset.
                Offset_Top = meas.RelativeControl(btControls, IBaseControl.eDimension.Bottom);
                firstRowTop = meas.RelativeControl(pickInput, IBaseControl.eDimension.Top);
            }

            CLabel lblSlide = new CLabel(this, "Music Volume", g.font.Medium);
            lblSlide.Left = LabelLeft;
            lblSlide.Top = Offset_Top;
            // In-game, the music row is the first row, so its top becomes the starting point for
            // the height measurement.
            if (_inGame) firstRowTop = meas.RelativeControl(lblSlide, IBaseControl.eDimension.Top);
            CSlider slider = new CSlider(this);
            slider.Top = meas.RelativeControl(lblSlide, IBaseControl.eDimension.Top);
            layout.CenterOnControlVertically(slider, lblSlide);
            slider.Width = leftCol / 2;
            slider.Height = 20;
            slider.Left = leftCol;
            slider.Value = GMusic.TargetVolume;
            // The music volume is applied on every value change, not when the screen is left.
            slider.evValueChanged += (v) => { GMusic.TargetVolume = v; };
            AddHandlers(slider);

            CLabel lblSlideSound = new CLabel(this, "Sound Effect Volume", g.font.Medium);
            layout.RelativeToControl(lblSlideSound, lblSlide, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Left, Button_Offset);
            CSlider sliderSound = new CSlider(this);
            sliderSound.Top = meas.RelativeControl(lblSlideSound, IBaseControl.eDimension.Top);
            layout.CenterOnControlVertically(sliderSound, lblSlideSound);
            sliderSound.Width = leftCol / 2;
            sliderSound.Height = 20;
            sliderSound.Left = leftCol;
            sliderSound.Value = GSound.Volume;
            sliderSound.evValueChanged += (v) => { GSound.Volume = v; };
            // The default weapon sound plays once when the slider is released, not on every value
            // change.
            sliderSound.evSliderReleased += (v) => { GSound.Play(GSound.Weapon.Default); };
            AddHandlers(sliderSound);

            CLabel lblFullScreen = new CLabel(this, "Fullscreen", g.font.Medium);
            layout.RelativeToControl(lblFullScreen, lblSlideSound, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Left, Button_Offset);
            var pickFullScreen = new CSpinPicker(this, g.font.Medium);
            pickFullScreen.Options = new List<string>() { "Fullscreen", "Windowed" };
            pickFullScreen.Left = leftCol;
            pickFullScreen.Width = leftCol / 2;
            pickFullScreen.Top = meas.RelativeControl(lblFullScreen, IBaseControl.eDimension.Top);
            // Index 0 is "Fullscreen". The selection handler is attached only after this line, the
            // same order as the scale row below.
            pickFullScreen.SelectedIndex = g.Settings.FullScreen ? 0 : 1;
            AddHandlers(pickFullScreen);
            pickFullScreen.evSelectionChanged += PickFullScreen_evSelectionChanged;

            CLabel lblScale = new CLabel(this, "UI Scaling", g.font.Medium);
            layout.RelativeToControl(lblScale, lblFullScreen, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Left, Button_Offset);
            var pickScale = new CSpinPicker(this, g.font.Medium);
            pickScale.Options = new List<string>() { "Auto", "Small", "Medium", "Large" };
            pickScale.Left = leftCol;
            pickScale.Width = leftCol / 2;
            pickScale.Top = meas.RelativeControl(lblScale, IBaseControl.eDimension.Top);
            // This maps the stored enum to positions in Options, with Normal shown as "Medium";
            // any other value leaves the picker at its default index.
            switch (g.Settings.ScaleOverride) {
                case g.OSettings.eScale.Auto:
                    pickScale.SelectedIndex = 0;
                    break;
                case g.OSettings.eScale.Small:
                    pickScale.SelectedIndex = 1;
                    break;
                case g.OSettings.eScale.Normal:
                    pickScale.SelectedIndex = 2;
                    break;
                case g.OSettings.eScale.Large:
                    pickScale.SelectedIndex = 3;
                    break;
            }
            // The handler is attached after SelectedIndex is set, so setting the starting index does
            // not resize the screen here.
            pickScale.evSelectionChanged += pickScale_evSelectionChanged;
            AddHandlers(pickScale);

            CLabel lblShake = new CLabel(this, "Screen Shake / Flashing", g.font.Medium);
            layout.RelativeToControl(lblShake, lblScale, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Left, Button_Offset);
            var pickShake = new CSpinPicker(this, g.font.Medium);
            pickShake.Options = new List<string>() { "Enabled", "Disabled" };
            pickShake.Left = leftCol;
            pickShake.Width = leftCol / 2;
            pickShake.Top = meas.RelativeControl(lblShake, IBaseControl.eDimension.Top);
            // Index 1, "Disabled", corresponds to ComfortMode being true.
            pickShake.SelectedIndex = g.Settings.ComfortMode ? 1 : 0;
            pickShake.evSelectionChanged += delegate(int i) { g.Settings.ComfortMode = (i == 1); };
            AddHandlers(pickShake);

            CLabel lblQuality = new CLabel(this, "Graphics", g.font.Medium);
            layout.RelativeToControl(lblQuality, lblShake, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Left, Button_Offset);
            var pickQuality = new CSpinPicker(this, g.font.Medium);
            pickQuality.Options = new List<string>() { "Quality", "Performance" };
            pickQuality.Left = leftCol;
            pickQuality.Width = leftCol / 2;
            pickQuality.Top = meas.RelativeControl(lblQuality, IBaseControl.eDimension.Top);
            // Performance shows index 1 and Quality index 0; index 0 stores Quality.
            pickQuality.SelectedIndex = (g.Settings.Quality != g.OSettings.eQuality.Performance) ? 0 : 1;
            pickQuality.evSelectionChanged += delegate (int i) { g.Settings.Quality = (i == 1) ? g.OSettings.eQuality.Performance : g.OSettings.eQuality.Quality; };
            AddHandlers(pickQuality);

            // The scroll height runs from the first row's top to the Graphics row's bottom, plus
            // 40; for example, a top of 100 and a bottom of 460 give 400.
            InnerHeight = meas.RelativeControl(pickQuality, IBaseControl.eDimension.Bottom) - firstRowTop + 40;
            Form.TabSwitches = true;
            // Controls are registered with the form only after they all exist, then focus is
            // advanced forward once, the same call used for Down.
            Form.AddAll(this);
            Form.TryAdvanceFocus(false);
        }

        void btControls_evClick() {
            TryJumpToControls();
        }

        /// <summary>
        /// Validation runs first, so a pending input-method change is confirmed or undone before
        /// the controls screen opens. After that, the button's GamePad is read again from
        /// _config.Controller.
        /// </summary>
        async Task TryJumpToControls() {
            if (await ValidateAsync()) {
                btControls.GamePad = _config.Controller;
                SMenu.StartSwitchTo( new SMenuControls( _config ), STPan.ePanDir.Left);
            }
        }

        /// <summary>
        /// Index 0 means fullscreen; the choice is stored in the settings and applied to the screen
        /// at once.
        /// </summary>
        void PickFullScreen_evSelectionChanged(int idx) {
            g.Settings.FullScreen = idx == 0;
            GScreen.SetFullScreen( g.Settings.FullScreen );
        }

        /// <summary>
        /// A and D act as left and right for sliders and pickers, and a gamepad is attached only
        /// when the player uses a controller.
        /// </summary>
        void AddHandlers(CSlider slide ) {
            slide.AddKeyHandlerLeft(Microsoft.Xna.Framework.Input.Keys.A );
            slide.AddKeyHandlerRight(Microsoft.Xna.Framework.Input.Keys.D );
            if(_config.UseController)
                slide.GamePad = _config.Controller;
        }
        void AddHandlers( CSpinPicker pick ) {
            pick.AddKeyHandlerLeft(Microsoft.Xna.Framework.Input.Keys.A );
            pick.AddKeyHandlerRight(Microsoft.Xna.Framework.Input.Keys.D );
            if( _config.UseController)
                pick.GamePad = _config.Controller;
        }

        /// <summary>
        /// Indices follow the order of the Options list. An index outside 0 to 3 leaves
        /// ScaleOverride unchanged, but the scale from Main.Current.GetScale is still applied
        /// again.
        /// </summary>
        void pickScale_evSelectionChanged( int idx ) {
            switch ( idx ) {
                case 0: g.Settings.ScaleOverride = g.OSettings.eScale.Auto; break;
                case 1: g.Settings.ScaleOverride = g.OSettings.eScale.Small; break;
                case 2: g.Settings.ScaleOverride = g.OSettings.eScale.Normal; break;
                case 3: g.Settings.ScaleOverride = g.OSettings.eScale.Large; break;
            }
            GScreen.SetScale( Main.Current.GetScale() );
        }

        public override bool onUpdate() {
            // Up moves focus backward (true) and Down moves it forward (false). The controller is
            // checked first, so keyboard keys, including W and S, count only when UseController is
            // false.
            if ( _config.UseController ) {
                ePadMenuDirection dir = _config.Controller.CheckMenuMovement();
                if (dir == ePadMenuDirection.Up) {
                    Form.TryAdvanceFocus( true );
                } else if (dir == ePadMenuDirection.Down) {
                    Form.TryAdvanceFocus(false);
                }
            } else if ( _config.UseKeyboard ) {
                if (GKeyboard.PressRepeatAny(Microsoft.Xna.Framework.Input.Keys.Up, Microsoft.Xna.Framework.Input.Keys.W)) {
                    Form.TryAdvanceFocus( true );
                } else if (GKeyboard.PressRepeatAny(Microsoft.Xna.Framework.Input.Keys.Down, Microsoft.Xna.Framework.Input.Keys.S)) {
                    Form.TryAdvanceFocus(false);
                }
            }
            return base.onUpdate();
        }

        /// <summary>
        /// The picker is compared with the current input mode. A keyboard player who chose Gamepad
        /// gets the gamepad confirmation; if they decline, the picker goes back to Keyboard and the
        /// method returns false. A controller player who chose Keyboard gets the reverse. With no
        /// picker (in-game) or a matching choice, the method returns true without a prompt.
        /// </summary>
        public async Task<bool> ValidateAsync() {
            if (pickInput != null && _config.UseKeyboard && pickInput.SelectedIndex == 1) {
                if (await SConfirmGamepad.AsyncPrompt( _config )) {
                    return true;
                }
                pickInput.SelectedIndex = 0;
                return false;
            } else if (pickInput != null && _config.UseController && pickInput.SelectedIndex == 0) {
                if (await SConfirmKeyboard.AsyncPrompt( _config )) {
                    return true;
                }
                pickInput.SelectedIndex = 1;
                return false;
            }
            return true;
        }
    }
}

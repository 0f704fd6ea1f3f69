/*
 * Tracks the focusable, validating and keyboard-listening controls of one form and routes keyboard
 * input to whichever control has focus. Add sorts a control into one list for each interface it
 * implements, and Remove takes it out of each again. When the manager is built with a scene,
 * Update runs on every scene update and feeds UpdateKeyboard. Focus changes go through
 * TrySetFocus, which takes focus away at once but hands it to the new control later through
 * AnimationManager. Validate checks the inputs in the order they were added and folds their
 * statuses with CombineErrors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameLib {
    public class FormManager {


        /// <summary>
        /// The declared order is Valid, Error, Warning, so Warning has the higher number; severity
        /// is combined by CombineErrors, not by numeric comparison.
        /// </summary>
        public enum eValidStatus {
            Valid = 0,
            Error,
            Warning,
        }

        // Hook these up outside to do textbox copy and paste
        public static Func<string> hookPasteFromClipboard;
        public static Action<string> hookCopyToClipboard;

        public delegate void FocusChangeHandler(IFocusable focus);
        public delegate void PostValidationHandler(FormManager.eValidStatus status);
        public delegate void ValidationChangedHandler(IValidate ctl, eValidStatus status);

        /// <summary>
        /// The order of _controls sets the Tab order, and the order of _inputs sets the validation
        /// order.
        /// </summary>
        List<IFocusable> _controls = new List<IFocusable>();
        List<IValidate> _inputs = new List<IValidate>();
        List<IGetKeyboardEvents> _keyListeners = new List<IGetKeyboardEvents>();


        public bool TabSwitches = true;

        public Color FocusColor = Color.Orange;
        public Color InvalidColor = Color.Maroon;
        public Color WarningColor = Color.PaleGoldenrod;

        /// <summary>
        /// With a null scene nothing calls Update automatically, so the owner must call it each
        /// frame for keyboard handling to happen; GetManualManager builds such a manager.
        /// </summary>
        public FormManager(IScene scene) {
            if (scene != null)
                scene.evOnUpdate += Update;
        }

        private FormManager() : this((IScene)null) { }

        public static FormManager GetManualManager() {
            return new FormManager();
        }


        /// <summary>
        /// The Contains checks keep a control from being added or subscribed twice, so calling Add
        /// again, or after AddAll, has no further effect.
        /// </summary>
        public void Add(IBaseControl ctl) {
            IFocusable ifocus = ctl as IFocusable;
            if (ifocus != null) {
                if (!_controls.Contains(ifocus)) {
                    _controls.Add(ifocus);
                    ifocus.SetFormManager(this);
                }
            }
            IValidate input = ctl as IValidate;
            if (input != null) {
                if (!_inputs.Contains(input)) {
                    _inputs.Add(input);
                    input.SetFormManager(this);
                    // The handler only forwards the reported status back to the same control's
                    // SetValidStatus; Remove unsubscribes it.
                    input.evValidationChanged += input_evValidationChanged;
                }
            }
            IGetKeyboardEvents keys = ctl as IGetKeyboardEvents;
            if (keys != null) {
                if (!_keyListeners.Contains(keys)) {
                    _keyListeners.Add(keys);
                }
            }
        }
        /// <summary>
        /// Each control that IterateControlTree yields goes through Add, which decides for itself
        /// which lists the control joins.
        /// </summary>
        public void AddAll(IControlContainer iface) {
            foreach (var ctl in InterfaceManager.IterateControlTree(iface, c => c is IFocusable, true))
                Add(ctl);
        }

        public void Remove(IBaseControl ctl) {
            IFocusable ifocus = ctl as IFocusable;
            if (ifocus != null) {
                _controls.Remove(ifocus);
                ifocus.SetFormManager(null);
                // it was us!
                if (_currentFocus == ifocus) {
                    _currentFocus = null;
                }
            }
            IValidate input = ctl as IValidate;
            if (input != null) {
                _inputs.Remove(input);
                input.SetFormManager(null);
                input.evValidationChanged -= input_evValidationChanged;
            }
            IGetKeyboardEvents keys = ctl as IGetKeyboardEvents;
            if (keys != null) {
                _keyListeners.Remove(keys);
            }
        }



        public event FocusChangeHandler evFocused;     // triggered after a focus set
        public event FocusChangeHandler evFocusLost;   // triggere before a focus is deafocused

        private IFocusable _currentFocus;
        /// <summary>
        /// Returns null instead of the stored control when that control can no longer focus, is not
        /// an IBaseControl, or is hidden; _currentFocus itself is left unchanged.
        /// </summary>
        public IFocusable GetCurrentFocus() {
            if (_currentFocus != null && _currentFocus.CanFocus()) {
                // invisible controls cant share focus
                IBaseControl self = _currentFocus as IBaseControl;
                if (self != null)
                    if (self.Visible) return _currentFocus;
            }
            return null;
        }

        /// <summary>
        /// Returns false for null, for a control that cannot focus, or when the current control
        /// refuses CanLoseFocus. Example: with A focused, TrySetFocus(B) calls A.OnLostFocus and
        /// evFocusLost(A) and clears focus; only when the postponed action runs does B get
        /// OnSetFocus and evFocused(B).
        /// </summary>
        public bool TrySetFocus(IFocusable ctl) {

            if (ctl == _currentFocus) return true;  // nothing to do
            if (ctl == null || !ctl.CanFocus()) {
                return false;  // we cant focus that!
            }
            if (_currentFocus != null) {
                if (!_currentFocus.CanLoseFocus()) {
                    return false; // some appliances cannot be removed like this!
                }
                _currentFocus.OnLostFocus();
                if(evFocusLost != null)
                    evFocusLost(_currentFocus);
            }
            // viola.   We may fail to acquire it!
            _currentFocus = null;
            AnimationManager.Global.Postpone(1, () => {
                _currentFocus = ctl;
                if (ctl != null)
                    ctl.OnSetFocus();                
                if (evFocused != null)
                    evFocused(_currentFocus);
            });
            return true;
        }



        public void Update() {
            if (!GameEngine.Current.IsActive) return;
            UpdateKeyboard();
        }




        /// <summary>
        /// Passes keyboard input to the focused control, handling clipboard keys and tab switching.
        /// </summary>
        void UpdateKeyboard() {
                                    
            // Each pass handles at most one of these steps, in order: listener preemption, a
            // clipboard key, Tab, then text entry. Any listener that preempts stops the whole
            // pass.
            string text = GKeyboard.GetText();
            bool shift = GKeyboard.HoldingAny(Keys.LeftShift, Keys.RightShift);
            bool controll = GKeyboard.HoldingAny(Keys.LeftControl, Keys.RightControl);
            bool alt = GKeyboard.HoldingAny(Keys.LeftAlt, Keys.RightAlt);

            foreach (var listener in _keyListeners) {
                if (listener.PreemptTextInput()) return;
            }

            // handle clipboard operations if you have focus and hold down the right key
            if (_currentFocus is IHandleClipboard) {
                // Ctrl+C and Ctrl+X need the copy hook, and Ctrl+V needs the paste hook; when the
                // needed hook is null, the press falls through to the Tab and text steps.
                if (GKeyboard.HoldingAny(Keys.LeftControl, Keys.RightControl)) {
                    if (GKeyboard.press(Keys.C) && hookCopyToClipboard != null) {
                        hookCopyToClipboard(((IHandleClipboard)_currentFocus).CopyToClipboard());
                        return;
                    }
                    else if (GKeyboard.press(Keys.X) && hookCopyToClipboard != null) {
                        hookCopyToClipboard(((IHandleClipboard)_currentFocus).CutToClipboard());
                        return;
                    }
                    else if (GKeyboard.press(Keys.V) && hookPasteFromClipboard != null) {
                        ((IHandleClipboard)_currentFocus).PasteFromClipboard(hookPasteFromClipboard());
                        return;
                    }
                }
            }



            // handle a tab-switch
            if (TabSwitches && GKeyboard.press(Keys.Tab)) {
                var reverse = GKeyboard.held(Keys.LeftShift) || GKeyboard.held(Keys.RightShift);

                TryAdvanceFocus(reverse);
                return;
            }

            // if there is a TEXT entry, give it our input
            if (_currentFocus is IGetKeyboardEvents) {
                ((IGetKeyboardEvents)_currentFocus).TryHandleTextInput(text, controll, alt, shift);
                return;
            }

        }

        /// <summary>
        /// Steps through _controls from the current focus, wrapping the index with math.Mod, and
        /// focuses the first visible control that can take focus. At most Count steps are made, so
        /// the last try lands back on the current control, for which TrySetFocus returns true.
        /// Example: with three controls and nothing focused, a forward pass starts at -1 and tries
        /// indexes 0, 1 and 2. An empty list returns false.
        /// </summary>
        public bool TryAdvanceFocus(bool reverse = false) {
            int cIndex;
            if (_currentFocus != null)
                cIndex = _controls.IndexOf(_currentFocus);
            else
                cIndex = reverse ? 0 : -1;

            for (int tries = 0; tries < _controls.Count; tries++) {
                cIndex += reverse ? -1 : 1;
                cIndex = math.Mod(cIndex, _controls.Count);

                if (_controls[cIndex].CanFocus()) {
                    // INVISIBLE CONTROLS CANT GET FOCUS
                    var baseCtl = _controls[cIndex] as IBaseControl;
                    if (baseCtl != null && baseCtl.Visible)
                        return TrySetFocus(_controls[cIndex]);
                }
            }
            return false;
        }

        void input_evValidationChanged(IValidate ctl, eValidStatus status) {
            ctl.SetValidStatus(status);
        }

        /// <summary>
        /// Run validation on all inputs. Calls a function if something goes wrong.
        /// Colors show have default colors to show what's wrong.
        /// Function must re-color visuals if needed!
        /// </summary>
        public void Validate(PostValidationHandler onValid = null, PostValidationHandler onInvalid = null, PostValidationHandler afterValidate = null) {
            // Each input receives its own status through SetValidStatus before the next input is
            // checked.
            List<ValidationError> errs = new List<ValidationError>();
            eValidStatus combinedErrorLevel = eValidStatus.Valid;

            foreach (IValidate input in _inputs) {
                List<ValidationError> errList;
                var status = input.IsValid(out errList);
                if (errList != null)
                    errs.AddRange(errList);
                input.SetValidStatus(status);
                CombineErrors(ref combinedErrorLevel, status);
            }

            // Warning counts as not valid here, so a form with only warnings goes to onInvalid;
            // afterValidate runs in both cases, last.
            if (combinedErrorLevel == eValidStatus.Valid) {
                if (onValid != null)
                    onValid(combinedErrorLevel);
            }
            else {
                if (onInvalid != null)
                    onInvalid(combinedErrorLevel);
            }
            if (afterValidate != null)
                afterValidate(combinedErrorLevel);


        }

        /// <summary>
        /// Keeps the more severe status: Valid takes any next value, Warning rises only to Error,
        /// and Error never changes. Example: the sequence Valid, Warning, Error gives Warning and
        /// then Error, while Valid, Error, Warning stays Error.
        /// </summary>
        public static void CombineErrors(ref eValidStatus current, eValidStatus next) {
            if (current == eValidStatus.Valid) {
                current = next;
                return;
            }
            if (current == eValidStatus.Warning && next == eValidStatus.Error) {
                current = eValidStatus.Error;
                return;
            }
        }


        /// <summary>
        /// Run validation on all inputs. Await on task, get results.
        /// Function must re-color visuals if needed!
        /// </summary>
        public async Task<eValidStatus> ValidateAsync() {
            // Validate calls afterValidate synchronously, so on a normal return the task is
            // already complete. An exception thrown before afterValidate is reported through
            // Core.RaiseError and yields Error; TrySetResult does not throw if a result was
            // already set.
            TaskCompletionSource<eValidStatus> tcs = new TaskCompletionSource<eValidStatus>();
            try {
                Validate(afterValidate: (eValidStatus s) => { tcs.SetResult(s); });
            }
            catch (Exception ex) {
                Core.RaiseError(ex);
                tcs.TrySetResult(eValidStatus.Error);
            }

            return await tcs.Task;
        }

        /// <summary>
        /// Valid maps to Transparent, so no highlight shows; a value outside the three members
        /// throws.
        /// </summary>
        public Color GetValidationHighlightColor(eValidStatus status) {
            if (status == eValidStatus.Valid) return Color.Transparent;
            else if (status == eValidStatus.Error) return InvalidColor;
            else if (status == eValidStatus.Warning) return WarningColor;
            throw new ArgumentOutOfRangeException(nameof(status));
        }


        /// <summary>
        /// Runs IsValid again on each input in the order added and returns the first input whose
        /// status is Error or Warning, or null when every input is Valid or there are none.
        /// </summary>
        public IValidate GetFirstInvalidField() {
            foreach (IValidate iv in _inputs) {
                List<ValidationError> tmp;
                if (iv.IsValid(out tmp) != eValidStatus.Valid) {
                    return iv;
                }
            }
            return null;
        }
    }

    public class ValidationError {
        public string LongDescription;
        public string ShortDescirption;
        public FormManager.eValidStatus ValidationLevel;
        public List<IValidate> AffectedControls;

        /// <summary>
        /// An empty long description falls back to the short one; the error lists one affected
        /// control, and the warning flag chooses Warning instead of Error as its level.
        /// </summary>
        public ValidationError(IValidate control, string shortDescrip, string longDescrip = "", bool warning = false) {
            if (longDescrip == "") longDescrip = shortDescrip;
            ShortDescirption = shortDescrip;
            LongDescription = longDescrip;
            AffectedControls = new List<IValidate>() { control };
            if (warning)
                ValidationLevel = FormManager.eValidStatus.Warning;
            else
                ValidationLevel = FormManager.eValidStatus.Error;
        }
    }

}

/*
 * Wraps a FormManager in an interactive control so that the form itself receives clicks. Every
 * kind of click first passes null to the manager's TrySetFocus and then defers to the base
 * handler. Add, AddAll and TrySetFocus forward to the wrapped manager, and ValidateAsync can move
 * focus to the first failing input afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Threading.Tasks;

namespace GameLib {
    public class CFormManager : IInteractiveControl {

        FormManager _form;
        public FormManager Form => _form;


        public CFormManager(IControlContainer parent, FormManager form) : base(parent) {
            _form = form;
        }


        /// <summary>
        /// Builds a manager bound to the scene, so its Update runs on the scene's evOnUpdate, and
        /// parents this control to scene.iface.
        /// </summary>
        public CFormManager(IScene scene)
            : this(scene.iface, new FormManager(scene)) {
        }

        /// <summary>
        /// Lets a CFormManager be passed wherever a FormManager is expected.
        /// </summary>
        public static implicit operator FormManager(CFormManager cForm) => cForm.Form;

        public override bool PreventInteractionPassThrough(int mx, int my, InterfaceManager.Interaction action) {
            return false;
        }

        /// <summary>
        /// The TrySetFocus result is ignored, and the click's outcome comes from the base handler;
        /// the other click handlers below follow the same pattern.
        /// </summary>
        public override bool onLeftClick(int mx, int my) {
            _form.TrySetFocus(null);
            return base.onLeftClick(mx, my);
        }
        public override bool onRightClick(int mx, int my) {
            _form.TrySetFocus(null);
            return base.onRightClick(mx, my);
        }

        public override bool onDoubleClick(int mx, int my) {
            _form.TrySetFocus(null);
            return base.onDoubleClick(mx, my);
        }

        public override bool onOtherClick(int button, int state, int mx, int my) {
            _form.TrySetFocus(null);
            return base.onOtherClick(button, state, mx, my);
        }

        public void Add(IBaseControl ctl) {
            _form.Add(ctl);
        }

        public void AddAll(IControlContainer iface) {
            _form.AddAll(iface);
        }

        public bool TrySetFocus(IFocusable ctl) {
            return _form.TrySetFocus(ctl);
        }

       
        /// <summary>
        /// moves focus to the invalid control
        /// </summary>
        public async Task<FormManager.eValidStatus> ValidateAsync(bool focusOnFail = true) {
            var result = await this._form.ValidateAsync();
            if(focusOnFail && result != FormManager.eValidStatus.Valid) {
                // GetFirstInvalidField runs IsValid on the inputs again, and a Warning counts as
                // failing; an input that is not IFocusable leaves focus unchanged.
                var bad = this._form.GetFirstInvalidField() as IFocusable;
                if (bad != null) this._form.TrySetFocus(bad);
            }
            return result;
        }

        public override GMouse.eMouseIcon MouseIcon => GMouse.eMouseIcon.Default;
    }
}

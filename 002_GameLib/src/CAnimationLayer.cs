/*
 * Provides two controls that layer custom drawing into an interface. CAnimationLayer owns its own
 * AnimationManager and forwards update, render and draw to it before the base control handling.
 * CDrawLayer replaces drawing with a supplied callback.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    public class CAnimationLayer : IBaseControl
    {
        AnimationManager _manager;

        public CAnimationLayer(InterfaceManager iface) : base(iface)
        {
            _manager = new AnimationManager();
        }

        public void AddAnimation(IAnimation anim)
        {
            _manager.AddAnimation(anim);
        }

        public override bool onUpdate()
        {
            _manager.Update();
            return base.onUpdate();
        }

        public override void onRender()
        {
            _manager.Render();
            base.onRender();
        }

        public override void onDraw()
        {
            _manager.Draw();
            base.onDraw();
        }
    }

    public class CDrawLayer : IBaseControl
    {
        private Action hookDraw;
        public CDrawLayer(IControlContainer parent, Action hook) : base(parent)
        {
            hookDraw = hook;
        }

        public override void onDraw()
        {
            // Unlike the animation layer, this does not call base onDraw, so drawing is left
            // entirely to the hook.
            hookDraw();
        }
    }
}

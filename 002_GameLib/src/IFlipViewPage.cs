/*
 * Declares the notifications a page gets when switched to, when slid into view, and when switched
 * away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
	public interface IFlipViewPage {
		void OnSwitchedTo();
		void OnSlidIntoView();
		void OnSwitchedAway();
	}
}

/*
 * Declares only the callback type that receives the button which was clicked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
	public delegate void ButtonClickHandler(CButton button);
}

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	public interface IListenForMouseIconChange {
		/// <summary>
		/// Called when the mouse icon changes.
		/// </summary>
		void MouseIconChanged(GMouse.eMouseIcon icon);
	}

	public interface IHaveCustomMouseIcon {
		/// <summary>
		/// Lets a control supply its own mouse cursor texture.
		/// </summary>
		Texture2D ControlGetMouseIcon();
	}
}

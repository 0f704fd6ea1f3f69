/*
 * Declares the callback type that receives the previously selected list item and the newly
 * selected one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
	public delegate void SelectionChangedHandler(IListItem prev, IListItem next);
}

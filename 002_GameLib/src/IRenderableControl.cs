/*
 * Declares a control that supplies the ControlRenderer used to draw it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
	public interface IRenderableControl
	{
		ControlRenderer GetRenderer();
	}
}

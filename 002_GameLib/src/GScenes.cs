/*
 * Declares a parameterless close-request callback and the two results a scene run can end with,
 * completed or cancelled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace GameLib {
	public delegate void RequestCloseDelegate();

	public enum eSceneRunResult {
		Completed,
		Cancelled
	}
}

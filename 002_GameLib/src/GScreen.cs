using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
	public interface IListenForScaleEvents {
		/// <summary>
		/// Gives the previous and the new scale factor.
		/// </summary>
		void GScreen_OnScale(float prev, float next);
	}

	public interface IListenForWindowResize {
		/// <summary>
		/// The new size comes first, then the old size.
		/// </summary>
		void GScreen_OnResize(int width, int height, int oldW, int oldH);
	}

	public interface IListenForFullScreenToggle {
		void GScreen_OnFullScreenChanged(bool fullScreen);
	}
}

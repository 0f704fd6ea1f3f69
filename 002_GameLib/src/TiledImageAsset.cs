/*
 * Draws an image repeated across a rectangle and crops the tiles on the right and bottom edges so
 * nothing spills past it. Other methods scale each tile, scale only horizontally, or shift the
 * start of the pattern by an offset.
 */
using System;
using Microsoft.Xna.Framework;

namespace GameLib
{
	public class TiledImageAsset : ImageAsset
	{
		public TiledImageAsset(string filePath) : base(filePath)
		{
			
		}
		
		public void DrawTiled(int x, int y, int w, int h, Color? multiply = null)
		{
			Color mul = multiply ?? Color.White;
			int cur_x;
			int cur_y;
			cur_x = 0;
			cur_y = 0;

			// Tiles step by the image size, and each tile's crop and destination size are the
			// smaller of a full tile and the space left; for example, Width 32 and w 80 give
			// widths 32, 32 and 16.
			for (cur_x = 0; cur_x < w; cur_x += Width)
			{
				cur_y = 0;
				for (; cur_y < h; cur_y += Height)
				{
					int cur_w = Math.Min(Width, w-cur_x);
					int cur_h = Math.Min(Height, h-cur_y);
					GScreen.DrawCropped(this, 0, 0, cur_w, cur_h, x+cur_x, y+cur_y, cur_w, cur_h, mul);
				}
			}
		}
		
		public void DrawTiledScaled(int x, int y, int w, int h, int scale, Color? multiply = null)
		{
			Color mul = multiply ?? Color.White;
			int cur_x;
			int cur_y;
			cur_x = 0;
			cur_y = 0;
			
			for (cur_x = 0; cur_x < w; cur_x += Width)
			{
				cur_y = 0;
				for (; cur_y < h; cur_y += Height)
				{
					int cur_w = Math.Min(Width, w-cur_x);
					int cur_h = Math.Min(Height, h-cur_y);
					// Tiling is worked out in unscaled units and then positions and sizes are
					// multiplied, so w and h count source pixels and the drawn area is scale times
					// larger.
					int cur_scaled_x = (cur_x*scale);
					int cur_scaled_w = (cur_w*scale);
					int cur_scaled_y = (cur_y*scale);
					int cur_scaled_h = (cur_h*scale);
					GScreen.DrawCropped(this, 0, 0, cur_w, cur_h, x+cur_scaled_x, y+cur_scaled_y, cur_scaled_w, cur_scaled_h, mul);
				}
			}
		}
		
		public void DrawTiledScaledHoriz(int x, int y, int w, float scale, Color? multiply = null)
		{
			Color mul = multiply ?? Color.White;
			int cur_x;
			int cur_y;
			cur_x = 0;
			cur_y = 0;
			
			// The horizontal count comes from w/scale so that the scaled row spans about w pixels;
			// only one row of full Height is drawn, and cur_y stays 0.
			for (cur_x = 0; cur_x < (int)(w/scale); cur_x += Width)
			{
				int cur_w = Math.Min(Width, (int)(w/scale)-cur_x);
				int cur_h = Height;
				int cur_scaled_x = (int)(cur_x*scale);
				int cur_scaled_w = (int)(cur_w*scale);
				int cur_scaled_y = (int)(cur_y*scale);
				int cur_scaled_h = (int)(cur_h*scale);
				GScreen.DrawCropped(this, 0, 0, cur_w, cur_h, x+cur_scaled_x, y+cur_scaled_y, cur_scaled_w, cur_scaled_h, mul);
			}
		}
		
		public void DrawTiledOffset(int x, int y, int w, int h, int offx, int offy, Color? multiply = null)
		{
			offx = math.Mod(offx, Width);
			offy = math.Mod(offy, Height);

			Color mul = multiply ?? Color.White;
			int cur_x;
			int cur_y;
			cur_x = 0;
			cur_y = 0;

			// Drawing is split into four parts: the left column cropped from offx, the top row
			// cropped from offy, the corner cropped from both, and full tiles for the rest.
			cur_y = Height-offy;
			for (; cur_y < h; cur_y += Height)
			{
				int cur_h = Math.Min(Height, h-cur_y);
				int cur_w = Math.Min(Width-offx, w);
				GScreen.DrawCropped(this, offx, 0, cur_w, cur_h, x, y+cur_y, cur_w, cur_h, mul);
			}

			// With Width 32 and offx 10, the corner and left column are 22 pixels wide, so
			// full-width columns start at x+22.
			cur_x = Width-offx;
			for (; cur_x < w; cur_x += Width)
			{
				int cur_w = Math.Min(Width, w-cur_x);
				int cur_h = Math.Min(Height-offy, h);
				GScreen.DrawCropped(this, 0, offy, cur_w, cur_h, x+cur_x, y, cur_w, cur_h, mul);
			}

			int w2 = Math.Min(Width-offx, w);
			int h2 = Math.Min(Height-offy, h);
			GScreen.DrawCropped(this, offx, offy, w2, h2, x, y, w2, h2, mul);

			cur_x = Width-offx;
			for (; cur_x < w; cur_x += Width)
			{
				cur_y = Height-offy;
				for (; cur_y < h; cur_y += Height)
				{
					int cur_w = Math.Min(Width, w-cur_x);
					int cur_h = Math.Min(Height, h-cur_y);
					GScreen.DrawCropped(this, 0, 0, cur_w, cur_h, x+cur_x, y+cur_y, cur_w, cur_h, mul);
				}
			}
		}
	}
}

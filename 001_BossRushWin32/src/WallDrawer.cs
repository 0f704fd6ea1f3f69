/*
 * Keeps an ordered list of points and draws each consecutive pair as a filled rectangle projected
 * through the camera at height z, in the constructor's color scaled by a fade factor. With fewer
 * than two points nothing is drawn.
 */
using System.Collections.Generic;

using GameLib;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class WallDrawer
    {

        Color _color;
        List<Position> _list = new List<Position>();

        public WallDrawer(Color color)
        {
            _color = color;
        }

        public void AddPoint2D(Position pos)
        {
            _list.Add(pos);
        }

        public void DoneAdding()
        {
        }

        public void Draw(Camera cam, float z = 0, float fade = 1.0f)
        {

            for (int i = 0; i < _list.Count - 1; i++)
            {

                Position p1 = _list[i];
                Position p2 = _list[i + 1];

                // The swap puts the smaller corner first, so the size below isn't negative for
                // axis-aligned segments.
                if (p1.X > p2.X || p1.Y > p2.Y)
                    util.Swap(ref p1, ref p2);

                Vector2 f1 = cam.Fake3DVector(p1, z);
                Vector2 f2 = cam.Fake3DVector(p2, z);

                // Adding 1 on each axis gives the segment a thickness of one unit, so a horizontal
                // run from x 10 to 20 becomes an 11 by 1 rectangle.
                f2 = f2 - f1 + new Vector2(1, 1);

                GScreen.DrawRect(f1, f2, _color * fade, -0.2f);

            }

        }

    }
}

/*
 * Draws a single-colored line strip in screen pixels. Points are collected with AddPoint2D, copied
 * into a vertex array by DoneAdding, and drawn by Draw through a BasicEffect whose projection
 * follows the screen size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;

namespace GameLib {
    public class LineDrawer : IListenForWindowResize {
        VertexPositionColor[] _points;
        List<Vector3> _list = new List<Vector3>();
        Color _color;
        BasicEffect _effect;

        public LineDrawer(Color color) {
            this._color = color;

            _effect = new BasicEffect(GScreen.device);
            _effect.VertexColorEnabled = true;
            // Left 0, right width, bottom height and top 0 put the origin at the top-left with y
            // growing downward, matching pixel coordinates; GScreen_OnResize rebuilds this
            // projection.
            _effect.Projection = Matrix.CreateOrthographicOffCenter(0, GScreen.width, GScreen.height, 0, 0f, 1f);

            GScreen.evResize.Subscribe(this);
        }

        public void GScreen_OnResize(int width, int height, int oldW, int oldH) {
            _effect.Projection = Matrix.CreateOrthographicOffCenter(0, width, height, 0, 0f, 1f);
        }


        public void AddPoint2D(Vector2 pos) {
            _list.Add(new Vector3(pos, 0f));
        }
        public void AddPoint2D(float x, float y) {
            _list.Add(new Vector3(x, y, 0f));
        }

        /// <summary>
        /// Draw uses only this copied array, so points added or cleared afterwards show up only
        /// after the next DoneAdding.
        /// </summary>
        public void DoneAdding() {
            this._points = new VertexPositionColor[_list.Count];
            for (int i = 0; i < _points.Length; i++) {
                _points[i].Color = _color;
                _points[i].Position = _list[i];
            }
        }

        public void Clear() {
            _list.Clear();
        }

        public void Draw() {    // must be called with a effect.BeginDraw() call already, or at least a render target up.

            _effect.CurrentTechnique.Passes[0].Apply();
            // A strip of N points draws N - 1 segments; for example, four points give three
            // segments.
            GScreen.device.DrawUserPrimitives(PrimitiveType.LineStrip, _points, 0, _points.Length - 1);
        }

        public static void DrawOneLine() {
        }
    }
}

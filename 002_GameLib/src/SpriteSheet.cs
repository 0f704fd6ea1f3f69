/*
 * Loads an image as a grid of equal-size frames and draws single frames from it. After the texture
 * loads, the sheet either computes its frame count and finishes loading at once, or, with
 * RenderIndividualPieces, is added to GRenderQueue. In that case PreRender copies each frame into
 * its own RenderTarget2D, which GetFrame, the indexer and Pixels return. The Draw methods crop
 * straight from the source texture and do not need those copies. CycleAnimation steps through a
 * list of frame indices and hold counts on top of a sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace GameLib
{
    public class SpriteSheet : IAsset, IRenderable
    {
        public delegate void SpriteSheetAfterRender(SpriteSheet asset);
        public event SpriteSheetAfterRender evAfterRender;
        /// <summary>
        /// Subscribing here also calls the handler immediately if the sheet has already rendered,
        /// so a late subscriber still gets the notification.
        /// </summary>
        public event SpriteSheetAfterRender trigAfterRender
        {
            add
            {
                evAfterRender += value;
                if (_rendered) value(this);
            }
            remove
            {
                evAfterRender -= value;
            }
        }
        bool _rendered;

        internal _IImageAsset Texture;
        List<RenderTarget2D> _crops;
        
        int _frameWidth;
        int _frameHeight;
        
        public int Frames;

        public bool RenderIndividualPieces = true;

        static List<SpriteSheet> _toRender = new List<SpriteSheet>();

        public SpriteSheet(string path, int frameWidth, int frameHeight, bool renderIndividualPieces = true, bool loadFromContentFolder = true) :base(path)
        {
            _frameHeight = frameHeight;
            _frameWidth = frameWidth;
            RenderIndividualPieces = renderIndividualPieces;
            if (loadFromContentFolder)
            {
                Texture = new ImageAsset(path);
            }
            else
            {
                Texture = new ImageData(path, "png");
            }
        }

        /// <summary>
        /// Returns false; the load is finished later by CompleteLoad inside the callback that runs
        /// once the texture has loaded.
        /// </summary>
        public override bool _Load(OLoad load)
        {
            load.Queue(Texture);
            if (RenderIndividualPieces)
            {
                Texture.doRunNowOrWhenLoaded(() => { GRenderQueue.Add(this); });
            }
            else
            {
                Texture.doRunNowOrWhenLoaded(() =>
                {
                    CalcFrames();

                    _rendered = true;
                    evAfterRender?.Invoke(this);

                    CompleteLoad();
                });

            }
            return false;
        }

        private void CalcFrames()
        {
            // Partial frames at the right and bottom edges are dropped; e.g. a 100x64 texture with
            // 32x32 frames gives 3 x 2 = 6 frames. A dimension smaller than one frame still counts
            // as one row or column.
            int rowframes = Texture.Width / _frameWidth;
            int colframes = Texture.Height / _frameHeight;
            if (rowframes == 0) rowframes = 1;
            if (colframes == 0) colframes = 1;
            Frames = colframes * rowframes;
        }

        public int FrameWidth { get { return _frameWidth; } }
        public int FrameHeight { get { return _frameHeight; } }

        public void PreRender()
        {
            CalcFrames();

            // Each frame is drawn from the source texture into its own transparent render target
            // at the origin, giving one texture per frame in GetCrop order.
            _crops = new List<RenderTarget2D>();
            for (int i = 0; i < Frames; i++)
            {
                RenderTarget2D rt = new RenderTarget2D(GScreen.device, _frameWidth, _frameHeight);

                using (GScreen.RenderTargetBlock(rt))
                {
                    GScreen.Clear(Color.Transparent);
                    using (GScreen.DrawBlock())
                    {
                        Draw(i, 0, 0);
                    }
                }
                _crops.Add(rt);
            }

            evAfterRender?.Invoke(this);
            _rendered = true;
            CompleteLoad();
        }
        
        Rectangle GetCrop(int idx)
        {
            var rowframes = Texture.Width / FrameWidth;
            var x = idx % rowframes;
            // Indices wrap past Frames; e.g. with 3 frames per row and 6 frames, idx 7 gives
            // column 7 % 3 = 1 and row (7 % 6) / 3 = 0, which is frame 1.
            var y = ((idx % Frames) / rowframes);
            return new Rectangle(x * _frameWidth, y * _frameHeight, _frameWidth, _frameHeight);
        }

        /// <summary>
        /// Reads the per-frame textures made by PreRender; with RenderIndividualPieces false,
        /// _crops is never filled.
        /// </summary>
        public Texture2D GetFrame(int id)
        {
            return _crops[id];
        }

        public Texture2D GetLinearFrame(int i, int dur)
        {
            var frame = math.Slide(0, Frames - 1, i, dur);
            return GetFrame(frame);
        }

        public int SwayFrameIdx(int i)
        {
            // Maps i onto a back-and-forth sequence; with 4 frames the cycle has 6 steps, giving
            // 0,1,2,3,2,1. Frames must be at least 2, since a count of 0 makes the modulo divide
            // by zero.
            i = i % SwayFramesCount;
            if (i >= Frames)
            {
                return Frames - (i - Frames) - 2;
            }
            return i;
        }

        public int SwayFramesCount { get { return Frames + Frames - 2; } }

        public Texture2D this[int i] {
            get
            {
                return GetFrame(i);
            }
        }

        public void Draw(int frame, int x, int y)
        {
            GScreen.DrawCropped(Texture, GetCrop(frame), new Rectangle(x, y, FrameWidth, FrameHeight));
        }

        public void Draw(int frame, int x, int y, Color clr)
        {
            GScreen.DrawCropped(Texture, GetCrop(frame), new Rectangle(x, y, FrameWidth, FrameHeight), clr);
        }

        public void Draw(int frame, int x, int y, float scale)
        {
            GScreen.DrawCropped(Texture, GetCrop(frame), new Rectangle(x, y, (int)(FrameWidth * scale), (int)(FrameHeight * scale)), Color.White);
        }
        public void Draw(int frame, int x, int y, float scale, Color clr)
        {
            GScreen.DrawCropped(Texture, GetCrop(frame), new Rectangle(x, y, (int)(FrameWidth * scale), (int)(FrameHeight * scale)), clr);
        }
        public void Draw(int frame, Vector2 pos, float scale, Color clr)
        {
            GScreen.DrawCropped(Texture, GetCrop(frame), pos,scale, clr);
        }
        public void Draw(int frame, Point pos, float scale, Color clr)
        {
            GScreen.DrawCropped(Texture, GetCrop(frame), pos.ToVector2(), scale, clr);
        }

        public void DrawCentered(int frame, int x, int y, float scale = 1f, bool flip = false)
        {
            DrawCentered(frame,x,y,scale,flip, Color.White);
        }
        public void DrawCentered(int frame, Point pt, float scale = 1f, bool flip = false)
        {
            DrawCentered(frame,pt.X,pt.Y,scale,flip,Color.White);
        }
        public void DrawCentered(int frame, int x, int y,float scale, bool flip, Color clr)
        {
            var crop = GetCrop(frame);
            if (flip)
            {
                // The flipped branch mirrors the frame horizontally. Both branches place the
                // scaled frame so that its centre lands on x, y.
                GScreen.DrawCropped(Texture, crop.X,crop.Y,crop.Width,crop.Height, x - (int)((FrameWidth * scale) / 2f), y - (int)((FrameHeight* scale) / 2f), (int)(FrameWidth * scale), (int)(FrameHeight * scale), SpriteEffects.FlipHorizontally, clr);
            }
            else
            {
                GScreen.DrawCropped(Texture, crop, new Rectangle(x - (int)((FrameWidth * scale) / 2f), y - (int)((FrameHeight * scale) / 2f), (int)(FrameWidth * scale), (int)(FrameHeight * scale)), clr);
            }
        }

        public IEnumerable<KeyValuePair<Position, Color>> Pixels(int i)
        {
            return _IImageAsset.Pixels(GetFrame(i));
        }

        public override bool _Unload(OLoad load)
        {
            // Only PreRender creates render targets, so _crops is null when the sheet was loaded
            // by the other path.
            if (_crops != null)
            {
                foreach(var rt in _crops)
                {
                    rt.Dispose();
                }
                _crops.Clear();
            }
            return base._Unload(load);
        }



        //a simple animation for cycling through sprites
        public class CycleAnimation
        {
            /// <summary>
            /// Each entry pairs a sprite frame index with the number of extra Update calls for
            /// which it is held.
            /// </summary>
            List<KeyValuePair<int, int>> _anim = new List<KeyValuePair<int, int>>();
            bool _loop;
            bool _done;
            /// <summary>
            /// -1 means no entry has been entered yet; while in that state, each Add method calls
            /// Update once to enter the first entry.
            /// </summary>
            int _cycleidx =-1;
            int _countdown = -1;
            SpriteSheet _sheet;

            public CycleAnimation(SpriteSheet sheet, bool loop = true)
            {
                _loop = loop;
                _sheet = sheet;
            }
            public CycleAnimation(SpriteSheet sheet, int eachDuration) : this(sheet, true)
            {
                AddAllFrames(eachDuration);
            }

            public void AddAllFrames(int eachDuration)
            {
                // Uses the sheet's current Frames, which stays 0 until CalcFrames runs during
                // load; in that case nothing is added.
                for(int i=0;i < _sheet.Frames;i++)
                {
                    _anim.Add(new KeyValuePair<int, int>(i, eachDuration));
                }
                if (_cycleidx < 0) Update();
            }
            public void AddAllFramesReverse(int eachDuration)
            {
                for (int i = _sheet.Frames-1; i >=0 ; i--)
                {
                    _anim.Add(new KeyValuePair<int, int>(i, eachDuration));
                }
                if (_cycleidx < 0) Update();
            }

            public void AddFrames(int frameIdx, int count)
            {
                _anim.Add(new KeyValuePair<int, int>(frameIdx, count));
                if (_cycleidx < 0) Update();
            }
            public void ChangeFrameHold(int frameIdx, int count)
            {
                // frameIdx is a position in the entry list, not a sprite frame number.
                _anim[frameIdx] = new KeyValuePair<int, int>(_anim[frameIdx].Key, count);
                if (_cycleidx < 0) Update();
            }

            public void Update()
            {
                if (_done) return;

                // An entry with hold 3 stays current through three decrementing calls and is left
                // on the fourth.
                if(_countdown > 0)
                {
                    _countdown--;
                    return;
                }
                _cycleidx++;
                if (_cycleidx >= _anim.Count)
                {
                    // When a non-looping animation ends, _cycleidx is left equal to the entry
                    // count, Done is true, and every later Update returns at once.
                    if (_loop)
                    {
                        _cycleidx = 0;
                    }else
                    {
                        _done = true;
                    }
                }

                if(_cycleidx < _anim.Count) _countdown = _anim[_cycleidx].Value;
            }
            public void Reset()
            {
                _cycleidx = 0;
                // Throws if no frames were added; also clears Done.
                _countdown = _anim[_cycleidx].Value;
                _done = false;
            }

            public bool Done { get { return _done;} }

            public Texture2D GetCurrentTexture()
            {
                // Returns null before the first entry has been entered.
                if (_cycleidx < 0) return null;
                return _sheet.GetFrame(CurrentFrame);
            }

            public int CurrentFrame {
                get
                {
                    return _anim[_cycleidx].Key;
                }
            }

            public CycleAnimation Clone()
            {
                // The copy shares the sheet and the loop flag and starts at its first entry, not
                // at this animation's current position.
                CycleAnimation n = new CycleAnimation(_sheet,_loop);

                foreach(var kvp in _anim)
                {
                    n.AddFrames(kvp.Key, kvp.Value);
                }

                return n;
            }
        }
    }
}

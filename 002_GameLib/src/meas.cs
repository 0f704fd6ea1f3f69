/*
 * Builds layout values in pixels that stay current as the things they depend on change. Each class
 * in classes derives from IMeasurement, computes its PixelValue in its constructor, and subscribes
 * to a source: screen resize, scale change, another measurement's evMeasureChanged, or a control's
 * move and resize. On each notification it recomputes, so measurements chain into a tree that
 * recalculates when its inputs change. The static methods of meas are factories over these
 * classes, plus compositions that use IMeasurement arithmetic operators.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;

namespace GameLib
{
    public static class meas
    {

        #region Screen

        public static IMeasurement ScreenLeft()
        {
            return ScreenWidthPercent(0);
        }
        public static IMeasurement ScreenRight()
        {
            return ScreenWidthPercent(1f);
        }
        public static IMeasurement ScreenHorizCenter()
        {
            return ScreenWidthPercent(.5f);
        }
        public static IMeasurement ScreenTop()
        {
            return ScreenHeightPercent(0);
        }
        public static IMeasurement ScreenBottom()
        {
            return ScreenHeightPercent(1f);
        }
        public static IMeasurement ScreenVertMid()
        {
            return ScreenHeightPercent(.5f);
        }
        public static IMeasurement ScreenHeightPercent(float percent)
        {
            return new classes.ScreenHeightPercent(percent);
        }
        public static IMeasurement ScreenWidthPercent(float percent)
        {
            return new classes.ScreenWidthPercent(percent);
        }

        /// <summary>
        /// Maps a control dimension to the matching screen value. Width and Height give the full
        /// screen size, and any other enum value throws.
        /// </summary>
        public static IMeasurement ScreenDimension(IBaseControl.eDimension dim)
        {
            if(dim == IBaseControl.eDimension.Bottom)
                return ScreenBottom();
            if (dim == IBaseControl.eDimension.Top)
                return ScreenTop();
            if (dim == IBaseControl.eDimension.Left)
                return ScreenLeft();
            if (dim == IBaseControl.eDimension.Right)
                return ScreenRight();
            if (dim == IBaseControl.eDimension.Width)
                return ScreenWidthPercent(1);
            if (dim == IBaseControl.eDimension.Height)
                return ScreenHeightPercent(1f);
            throw new ArgumentOutOfRangeException("dim");
        }
        #endregion

        #region Static
        /// <summary>
        /// Returns the concrete Pixel type rather than IMeasurement so that callers can change the
        /// value later through Update.
        /// </summary>
        public static classes.Pixel Pixel(int value)
        {
            return new classes.Pixel(value);
        }
        /// <summary>
        /// The value is multiplied by the current screen scale and follows later scale changes.
        /// </summary>
        public static IMeasurement PixelScaled(int value)
        {
            return new classes.PixelScaled(value);
        }
        public static IMeasurement Zero
        {
            // Builds a new Pixel on every read, so no two callers share a Zero.
            get { return Pixel(0); }
        }
        public static IMeasurement Negative(IMeasurement measure)
        {
            return new classes.Negative(measure);
        }
        #endregion


        #region abstract generators
        /// <summary>
        /// Bounds inset by 5% from each screen edge. On a 1920-wide screen, Left is 96 and Right is
        /// 1824.
        /// </summary>
        public static class ScreenSafe
        {
            public static IMeasurement Left()
            {
                return meas.ScreenWidthPercent(.05f);
            }
            public static IMeasurement Right()
            {
                return meas.ScreenWidthPercent(.95f);
            }
            public static IMeasurement Top()
            {
                return meas.ScreenHeightPercent(.05f);
            }
            public static IMeasurement Bottom()
            {
                return meas.ScreenHeightPercent(.95f);
            }
        }
        #endregion

        #region IMeasurement measurements

        /// <summary>
        /// A null max leaves the value unbounded above; min is subscribed to without a null check,
        /// so it must not be null.
        /// </summary>
        public static IMeasurement Constrained(IMeasurement meas, IMeasurement min, IMeasurement max = null)
        {
            return new classes.Constrained(meas, min, max);
        }
        public static IMeasurement Midpoint(IMeasurement a, IMeasurement b)
        {
            return new classes.Midpoint(a, b);
        }
        /// <summary>
        /// Left edge plus a fraction of the width. A control at X 100 with W 200 and percent 0.25
        /// gives 150. Both parts track the control's moves and resizes.
        /// </summary>
        public static IMeasurement InsideControlX(IBaseControl ctl, float percent)
        {
            var start = meas.RelativeControl(ctl, IBaseControl.eDimension.Left);
            var width = meas.RelativeControl(ctl, IBaseControl.eDimension.Width) * percent;
            return start + width;
        }
        public static IMeasurement InsideControlY(IBaseControl ctl, float percent)
        {
            var start = meas.RelativeControl(ctl, IBaseControl.eDimension.Top);
            var height = meas.RelativeControl(ctl, IBaseControl.eDimension.Height) * percent;
            return start + height;
        }
        public static IMeasurement CenterOfControlX(IBaseControl ctl)
        {
            return InsideControlX(ctl, .5f);
        }
        public static IMeasurement CenterOfControlY(IBaseControl ctl)
        {
            return InsideControlY(ctl, .5f);
        }
        /// <summary>
        /// Gives the start coordinate that centres an item of size offset between a and b. For a 0,
        /// b 100 and offset 20, this is 50 - 10 = 40.
        /// </summary>
        public static IMeasurement CenterOn(IMeasurement a, IMeasurement b, IMeasurement offset)
        {
            return ((a + b) / 2f) - (offset / 2f);
        }
        /// <summary>
        /// Start coordinate that centres an item of size offset on the point around.
        /// </summary>
        public static IMeasurement CenterOn(IMeasurement around, IMeasurement offset)
        {
            return around - (offset/2f);
        }
        public static IMeasurement Proportional(IMeasurement meas, float multiplier)
        {
            return new classes.Proportional(meas, multiplier);
        }
        public static IMeasurement Combined(params IMeasurement[] measures)
        {
            return new classes.Combined(measures);
        }
        public static IMeasurement RelativeControl(IBaseControl relative, IBaseControl.eDimension edge)
        {
            return new classes.RelativeControl(relative, edge);
        }
        public static IMeasurement Maximum(params IMeasurement[] measures)
        {
            return new classes.Maximum(measures);
        }
        public static IMeasurement Minimum(params IMeasurement[] measures)
        {
            return new classes.Minimum(measures);
        }
        /// <summary>
        /// Max is applied first and then Min, so when min exceeds max the result is max. For value
        /// 5, min 10 and max 8, Maximum gives 10 and Minimum gives 8.
        /// </summary>
        public static IMeasurement Clamped(IMeasurement value, IMeasurement min, IMeasurement max)
        {
            return meas.Minimum(meas.Maximum(value, min), max);
        }


        /// <summary>
        /// Moving inward from the bottom or right edge means a smaller coordinate, so the delta is
        /// negated there. For example, 10 in from Right becomes -10. Top, Left, Width and Height
        /// keep the sign.
        /// </summary>
        public static IMeasurement DeltaInFromControlEdge(IBaseControl.eDimension dim, IMeasurement meas)
        {
            if(dim == IBaseControl.eDimension.Bottom ||
                dim == IBaseControl.eDimension.Right)
            {
                return -meas;
            }
            return meas;
        }
        /// <summary>
        /// The mirror of DeltaInFromControlEdge: moving outward from the top or left edge decreases
        /// the coordinate, so those edges negate.
        /// </summary>
        public static IMeasurement DeltaOutFromControlEdge(IBaseControl.eDimension dim, IMeasurement meas)
        {
            if (dim == IBaseControl.eDimension.Top ||
                dim == IBaseControl.eDimension.Left)
            {
                return -meas;
            }
            return meas;
        }
        public static IMeasurement Distance(IMeasurement a, IMeasurement b)
        {
            return new classes.Distance(a, b);
        }
        #endregion



        /// <summary>
        /// Creates a measurement that can be replaced later.
        /// </summary>
        /// <returns>A placeholder measurement.</returns>
        public static classes.Placeholder PlaceHolder()
        {
            // Lets a layout refer to a value before it can be built, for example a value that
            // depends on a control created later. Replace fills it in.
            return new classes.Placeholder();
        }


        /// <summary>
        /// Keeps the base aspect ratio. With base 1920x1080 and H at 540, the width is 540 * 1920 /
        /// 1080 = 960.
        /// </summary>
        public static IMeasurement WidthForHeightProportional(int baseW, int baseH, IMeasurement H)
        {
            return H * (float)baseW / (float)baseH;
        }
        public static IMeasurement HeightForWidthProportional(int baseW, int baseH, IMeasurement W)
        {
            return W * (float)baseH / (float)baseW;
        }


        #region Classes
        public static class classes
        {
            #region Screen
            /// <summary>
            /// Follows the screen height. The value is truncated by the int cast, so 1080 * 0.05
            /// gives 54.
            /// </summary>
            public class ScreenHeightPercent : IMeasurement, IListenForWindowResize
            {
                float _percent;
                public ScreenHeightPercent(float percent)
                {
                    _percent = percent;
                    GScreen.evResize.Subscribe(this);
                    Update(GScreen.height);
                }
                void Update(int height)
                {
                    PixelValue = (int)(height * _percent);
                }
                public void GScreen_OnResize(int width, int height, int oldW, int oldH)
                {
                    Update(height);
                }
            }
            public class ScreenWidthPercent : IMeasurement, IListenForWindowResize
            {
                float _percent;
                public ScreenWidthPercent(float percent)
                {
                    _percent = percent;
                    GScreen.evResize.Subscribe(this);
                    Update(GScreen.width);
                }
                void Update(int width)
                {
                    PixelValue = (int)(width * _percent);
                }
                public void GScreen_OnResize(int width, int height, int oldW, int oldH)
                {
                    Update(width);
                }
            }
            #endregion

            #region statics
            public class Pixel : IMeasurement
            {
                public Pixel(int value)
                {
                    Update(value);
                }
                /// <summary>
                /// Setting PixelValue directly is the only recalculation. Nothing else updates a
                /// Pixel.
                /// </summary>
                public void Update(int value)
                {
                    this.PixelValue = value;
                }
            }
            public class PixelScaled : IMeasurement, IListenForScaleEvents
            {
                int _value;
                public PixelScaled(int value)
                {
                    _value = value;
                    GScreen.evScale.Subscribe(this);
                    Update(GScreen.Scale);
                }

                public void GScreen_OnScale(float prev, float next)
                {
                    Update(next);
                }
                public void Update(float scale)
                {
                    // Truncated by the int cast, so 5 at scale 1.5 gives 7.
                    PixelValue = (int)(_value * scale);
                }
            }
            #endregion

            #region IMeasurement measurements
            public class Constrained : IMeasurement, IListenForMeasChange
            {
                IMeasurement _meas, _min, _max;

                /// <summary>
                /// Subscribes to every source before the first computation. The argument 0 is
                /// ignored because the handler reads all sources itself.
                /// </summary>
                public Constrained(IMeasurement meas, IMeasurement min, IMeasurement max = null)
                {
                    this._meas = meas;
                    _meas.evMeasureChanged.Subscribe(this);
                    this._min = min;
                    _min.evMeasureChanged.Subscribe(this);
                    this._max = max;
                    if(_max != null)
                        _max.evMeasureChanged.Subscribe(this);
                    meas_evMeasureChanged(0);

                }

                /// <summary>
                /// Ignores the argument and rereads all three sources, because the event may come
                /// from the value, min or max. A missing bound is replaced by the value itself, so
                /// it does not restrict the result.
                /// </summary>
                public void meas_evMeasureChanged(int pixelValue)
                {
                    int min, max;
                    var orig = _meas.PixelValue;
                    if(_min != null)
                        min = _min.PixelValue;
                    else
                        min = orig;
                    if(_max != null)
                        max = this._max.PixelValue;
                    else
                        max = orig;

                    this.PixelValue = math.Clamp(orig, min, max);
                }
            }

            public class Negative : IMeasurement, IListenForMeasChange
            {
                IMeasurement _opp;

                public Negative(IMeasurement measure)
                {
                    _opp = measure;
                    measure.evMeasureChanged.Subscribe(this);
                    PixelValue = -measure.PixelValue;
                }
                /// <summary>
                /// Only one source feeds this, so the event's value can be used directly instead of
                /// rereading _opp.
                /// </summary>
                public void meas_evMeasureChanged(int pixelValue)
                {
                    PixelValue = -pixelValue;
                }
            }

            public class Midpoint : IMeasurement, IListenForMeasChange
            {
                IMeasurement _a, _b;
                public Midpoint(IMeasurement a, IMeasurement b)
                {
                    _a = a;
                    _b = b;
                    a.evMeasureChanged.Subscribe(this);
                    b.evMeasureChanged.Subscribe(this);
                    meas_evMeasureChanged(0);
                }
                public void meas_evMeasureChanged(int pixelValue)
                {
                    // Integer division truncates toward zero: 3 and 6 give 4, and -3 and 0 give
                    // -1.
                    PixelValue = (_a.PixelValue + _b.PixelValue) / 2;
                }
            }
            public class Proportional : IMeasurement, IListenForMeasChange
            {
                float _multiplier;
                IMeasurement _meas;
                public Proportional(IMeasurement meas, float multiplier)
                {
                    _multiplier = multiplier;
                    _meas = meas;
                    meas.evMeasureChanged.Subscribe(this);
                    meas_evMeasureChanged(meas.PixelValue);
                }
                /// <summary>
                /// Changes the multiplier and recomputes at once from the source's current value,
                /// without waiting for a source event.
                /// </summary>
                public void Update(float multiplier)
                {
                    _multiplier = multiplier;
                    meas_evMeasureChanged(_meas.PixelValue);
                }

                public void meas_evMeasureChanged(int pixelValue)
                {
                    // Truncated by the int cast: 99 at multiplier 0.5 gives 49.
                    PixelValue = (int)(pixelValue * _multiplier);
                }

            }
            public class Placeholder : IMeasurement, IListenForMeasChange
            {
                IMeasurement _meas;
                /// <summary>
                /// Unsubscribes from the previous source first, so a replaced measurement no longer
                /// drives this one. Passing null throws when subscribing.
                /// </summary>
                public void Replace(IMeasurement meas)
                {
                    if (_meas != null)
                    {
                        _meas.evMeasureChanged.Unsubscribe(this);
                    }
                    _meas = meas;
                    _meas.evMeasureChanged.Subscribe(this);
                    meas_evMeasureChanged(meas.PixelValue);
                }
                /// <summary>
                /// False until the first Replace. Until then PixelValue has not been set by this
                /// class.
                /// </summary>
                public bool HasBeenSet { get { return _meas != null; } }

                public void meas_evMeasureChanged(int pixelValue)
                {
                    PixelValue = pixelValue;
                }
            }
            public class Combined : IMeasurement, IListenForMeasChange
            {
                IMeasurement[] _list;
                public Combined(params IMeasurement[] measures)
                {
                    foreach (var measure in measures)
                    {
                        measure.evMeasureChanged.Subscribe(this);
                    }
                    // ToArray copies the array, so later changes to the caller's array do not
                    // affect the sum.
                    _list = measures.ToArray();
                    meas_evMeasureChanged(0);
                }
                public void meas_evMeasureChanged(int pixelValue)
                {
                    // The sum of all sources, recomputed in full on any single change. With no
                    // sources it is 0.
                    int sum = 0;
                    foreach (var measure in _list)
                    {
                        sum += measure.PixelValue;
                    }
                    PixelValue = sum;
                }
            }
            public class Maximum : IMeasurement, IListenForMeasChange
            {
                IMeasurement[] _list;
                public Maximum(params IMeasurement[] measures)
                {
                    foreach (var measure in measures)
                    {
                        measure.evMeasureChanged.Subscribe(this);
                    }
                    _list = measures.ToArray();
                    meas_evMeasureChanged(0);
                }
                public void meas_evMeasureChanged(int pixelValue)
                {
                    // Starting at int.MinValue means an empty list yields int.MinValue.
                    int largest = int.MinValue;
                    foreach (var measure in _list)
                    {
                        if (measure.PixelValue > largest)
                        {
                            largest = measure.PixelValue;
                        }
                    }
                    PixelValue = largest;
                }
            }
            public class Minimum : IMeasurement, IListenForMeasChange
            {
                IMeasurement[] _list;
                public Minimum(params IMeasurement[] measures)
                {
                    foreach (var measure in measures)
                    {
                        measure.evMeasureChanged.Subscribe(this);
                    }
                    _list = measures.ToArray();
                    meas_evMeasureChanged(0);
                }
                public void meas_evMeasureChanged(int pixelValue)
                {
                    // Starting at int.MaxValue means an empty list yields int.MaxValue.
                    int smallest = int.MaxValue;
                    foreach (var measure in _list)
                    {
                        if (measure.PixelValue < smallest)
                        {
                            smallest = measure.PixelValue;
                        }
                    }
                    PixelValue = smallest;
                }
            }
            public class Distance : IMeasurement, IListenForMeasChange
            {
                IMeasurement _a, _b;
                public Distance(IMeasurement a, IMeasurement b)
                {
                    _a = a;
                    _b = b;
                    a.evMeasureChanged.Subscribe(this);
                    b.evMeasureChanged.Subscribe(this);
                    meas_evMeasureChanged(0);
                }
                public void meas_evMeasureChanged(int pixelValue)
                {
                    // Order-independent: a at 30 and b at 70 give 40, and so do b at 30 and a at
                    // 70.
                    PixelValue = Math.Abs(_a.PixelValue - _b.PixelValue);
                }
            }
            #endregion

            #region IBaseControl

            public class RelativeControl : IMeasurement
            {
                IBaseControl.eDimension _edge;
                IBaseControl _relative;
                /// <summary>
                /// The handler delegates are kept in fields so the same instances can be passed to
                /// an unsubscribe call.
                /// </summary>
                ResizeHandler __relative_evResize;
                MoveHandler __relative_evMove;
                public RelativeControl(IBaseControl relative, IBaseControl.eDimension edge)
                {
                    _relative = relative;
                    _edge = edge;

                    // Save the delegates so that we can unsubscribe if necessary
                    __relative_evMove = new MoveHandler(relative_evMove);
                    _relative.evMove.Subscribe(__relative_evMove);
                    __relative_evResize = new ResizeHandler(relative_evResize);
                    _relative.evResize.Subscribe(__relative_evResize);

                    // Computed once here because the move and resize events only fire on later
                    // changes.
                    Update();
                }
                void relative_evResize(IBaseControl control, int originalW, int originalH, int w, int h)
                {
                    Update();
                }
                void relative_evMove(IBaseControl control, int originalX, int originalY, int x, int y)
                {
                    Update();
                }
                void Update()
                {
                    // Edges are absolute coordinates and Width and Height are sizes. For X 10 and
                    // W 30, Right is 40 and Width is 30. An unmatched enum value leaves PixelValue
                    // unchanged.
                    if (_edge == IBaseControl.eDimension.Bottom)
                    {
                        PixelValue = _relative.Y + _relative.H;
                    }
                    else if (_edge == IBaseControl.eDimension.Left)
                    {
                        PixelValue = _relative.X;
                    }
                    else if (_edge == IBaseControl.eDimension.Right)
                    {
                        PixelValue = _relative.X + _relative.W;
                    }
                    else if (_edge == IBaseControl.eDimension.Top)
                    {
                        PixelValue = _relative.Y;
                    }
                    else if (_edge == IBaseControl.eDimension.Width)
                    {
                        PixelValue = _relative.W;
                    }
                    else if (_edge == IBaseControl.eDimension.Height)
                    {
                        PixelValue = _relative.H;
                    }
                }
            }
            #endregion

            #region Layouts
            public class RelativeLayout : IMeasurement
            {
                IBaseControl.eDimension _edge;
                OLayout _relative;
                public RelativeLayout(OLayout relative, IBaseControl.eDimension edge)
                {
                    _relative = relative;
                    _edge = edge;
                    // The lambda is not stored, so this subscription has no handle for removing it
                    // later.
                    _relative.evRelayout.Subscribe(() =>
                    {
                        Update();
                    });
                    Update();
                }
                void Update()
                {
                    // Same edge mapping as RelativeControl, but it is read from the layout and
                    // refreshed on each relayout rather than on moves and resizes.
                    if(_edge == IBaseControl.eDimension.Bottom)
                    {
                        PixelValue = _relative.Y + _relative.H;
                    }
                    else if (_edge == IBaseControl.eDimension.Left)
                    {
                        PixelValue = _relative.X;
                    }
                    else if (_edge == IBaseControl.eDimension.Right)
                    {
                        PixelValue = _relative.X + _relative.W;
                    }
                    else if (_edge == IBaseControl.eDimension.Top)
                    {
                        PixelValue = _relative.Y;
                    }
                    else if (_edge == IBaseControl.eDimension.Width)
                    {
                        PixelValue = _relative.W;
                    }
                    else if (_edge == IBaseControl.eDimension.Height)
                    {
                        PixelValue = _relative.H;
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}

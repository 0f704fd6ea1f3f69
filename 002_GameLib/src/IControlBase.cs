/*
 * Defines the base of a UI control tree. Each control holds a pixel rectangle (X, Y, W, H) and up
 * to six layout bindings that keep its edges and sizes in step with measurements. Bindings push
 * their pixel values into the rectangle through change handlers, which do nothing until
 * _initialized is set. Every rectangle change raises move or resize events, re-applies all
 * bindings and, once initialized, asks the control to lay out its children. IInteractiveControl
 * adds input hooks that return false by default, and IMultiControl is a container that keeps
 * children in a Z-ordered list and passes a theme down to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameLib
{
	public class IBaseControl
    {
		/// <summary>
		/// Until true, the six binding handlers ignore measurement changes, Visible raises no
		/// event, PositionAt raises no evMove and rectangle changes skip onLayoutChildren.
		/// </summary>
		public bool _initialized = false;
		/// <summary>
		/// The container this control registered with in the constructor; GetBaseIFace, MoveToFront
		/// and MoveToBack all go through it.
		/// </summary>
		public IControlContainer _parent;
		public event Action<bool> evVisibilityChanged;
		public event Action<bool> evEnableChanged;
		public IAnimation AttachedAnimation;
		
		public enum eDimension
		{
			Left,
			Top,
			Right,
			Bottom,
			Width,
			Height,
			Center
		}

		/// <summary>
		/// Listeners receive the control, the previous width and height, then the new width and
		/// height.
		/// </summary>
		WeakEventManager<ResizeHandler> _evResize = new WeakEventManager<ResizeHandler>();
		public WeakEventManager<ResizeHandler> evResize => _evResize;

		WeakEventManager<MoveHandler> _evMove = new WeakEventManager<MoveHandler>();
		public WeakEventManager<MoveHandler> evMove => _evMove;

		int _x, _y;
		/// <summary>
		/// Only a real change fires evMove and re-runs AfterDimensionChange. Once initialized, a
		/// bound horizontal edge then pulls X back, e.g. X = 50 with Left bound at 10 ends at 10.
		/// </summary>
		public int X { 
			get => _x; 
			set{
				if(_x != value)
				{
					int prev = _x;
					_x = value;
					_evMove?.Trigger(i=>i.Invoke(this, prev, Y, value, Y));
					AfterDimensionChange(); 
				}
			} }
		public int Y { 
			get => _y; 
			set {
				if(_y != value)
				{
					int prev = _y;
					_y = value;
					_evMove?.Trigger(i=>i.Invoke(this, X, prev, X, Y));
					AfterDimensionChange(); 
				}
			} }

		int _w, _h;
		public int W { 
			get => _w; 
			set {
				if(_w != value)
				{
					int prev = _w;
					_w = value;
					_evResize?.Trigger(i=>i.Invoke(this, prev, H, W, H));
					AfterDimensionChange(); 
				}
			} }
		public int H { 
			get => _h; 
			set {
				if(_h != value)
				{
					int prev = _h;
					_h = value;
					_evResize?.Trigger(i=>i.Invoke(this, W, prev, W, H));
					AfterDimensionChange(); 
				}
			} }

        /// <summary>
        /// Each setter wraps the assigned measurement in an IDimension through its implicit
        /// conversion; null stays null.
        /// </summary>
        IDimension _top, _left, _right, _bottom, _width, _height;

		/// <summary>
		/// Center has no binding slot and is ignored. Each assignment goes through its property
		/// setter, so it can drop a conflicting binding on the same axis.
		/// </summary>
		public void SetDimension(eDimension dim, IMeasurement meas)
		{
			switch(dim)
			{
				case eDimension.Left: Left = meas; break;
				case eDimension.Top: Top = meas; break;
				case eDimension.Right: Right = meas; break;
				case eDimension.Bottom: Bottom = meas; break;
				case eDimension.Width: Width = meas; break;
				case eDimension.Height: Height = meas; break;
			}
		}

		/// <summary>
		/// Returns null for Center or for a slot with no binding.
		/// </summary>
		public IMeasurement GetDimension(eDimension dim)
		{
			switch(dim)
			{
				case eDimension.Left: return Left;
				case eDimension.Top: return Top;
				case eDimension.Right: return Right;
				case eDimension.Bottom: return Bottom;
				case eDimension.Width: return Width;
				case eDimension.Height: return Height;
			}
			return null;
		}

		public void ClearLayoutBindings()
		{
			Left = null;
			Right = null;
			Top = null;
			Bottom = null;
			Width = null;
			Height = null;
		}

		/// <summary>
		/// Assigns other's measurement references, so both controls follow the same measurements.
		/// The rectangle is copied after the bindings, so a control whose handlers are still gated
		/// by _initialized still gets other's position and size.
		/// </summary>
		public void CopyLayoutBindingsFrom(IBaseControl other)
		{
			Left = other.Left;
			Right = other.Right;
			Top = other.Top;
			Bottom = other.Bottom;
			Width = other.Width;
			Height = other.Height;
			X = other.X;
			Y = other.Y;
			W = other.W;
			H = other.H;
		}

		/// <summary>
		/// Edges come from the current rectangle, e.g. X 10 and W 100 give Right 110; Center gives
		/// 0.
		/// </summary>
		public int GetPixelDimension(eDimension dim)
		{
			switch(dim)
			{
				case eDimension.Left: return X;
				case eDimension.Top: return Y;
				case eDimension.Right: return X + W;
				case eDimension.Bottom: return Y + H;
				case eDimension.Width: return W;
				case eDimension.Height: return H;
			}
			return 0;
		}

        public delegate void ControlChangeZHandler(IBaseControl ctl, int prev, int next);

		/// <summary>
		/// Only the four edges have an opposite; Width, Height and Center throw.
		/// </summary>
		public static eDimension OppositeDimension(eDimension dim)
		{
			switch(dim)
			{
				case eDimension.Left: return eDimension.Right;
				case eDimension.Top: return eDimension.Bottom;
				case eDimension.Right: return eDimension.Left;
				case eDimension.Bottom: return eDimension.Top;
			}
			throw new Exception("Cannot find oposite dimension of "+dim);
		}

		/// <summary>
		/// Maps each edge to the size on its own axis (Left and Right to Width, Top and Bottom to
		/// Height) and swaps the two sizes; Center throws.
		/// </summary>
		public static eDimension PerpendicularSize(eDimension dim)
		{
			switch(dim)
			{
				case eDimension.Left: return eDimension.Width;
				case eDimension.Top: return eDimension.Height;
				case eDimension.Right: return eDimension.Width;
				case eDimension.Bottom: return eDimension.Height;
				case eDimension.Width: return eDimension.Height;
				case eDimension.Height: return eDimension.Width;
			}
			throw new Exception("Cannot find oposite dimension of "+dim);
		}

		/// <summary>
		/// Width gives Left, or Right when high is set; every other value, Height included, gives
		/// Top or Bottom.
		/// </summary>
		public static eDimension PerpendicularEdge(eDimension dim, bool high = false)
		{
			if(dim == eDimension.Width)
			{
				return high ? eDimension.Right : eDimension.Left;
			}
			return high ? eDimension.Bottom : eDimension.Top;
		}

		public static bool IsDimensionSize(eDimension dim)
		{
			return dim == eDimension.Width || dim == eDimension.Height;
		}

		//--x, y is relative to another element. x = 10-100, x = 0.1~0.5, x = left or right, etc
		public void BindRelativeToControl(IBaseControl relative, eDimension primary, eDimension secondary, IMeasurement primaryPad=null, IMeasurement secondaryPad=null)
		{
			// Places this control beside relative: this control's edge opposite primary is bound
			// to relative's primary edge, e.g. primary Right puts Left at relative's right edge
			// plus primaryPad. primary must be an edge or OppositeDimension throws. Any secondary
			// other than Center is aligned with relative's same-named dimension.
			eDimension oppPrimary = OppositeDimension(primary);
			BindRelative(relative, primary, oppPrimary, primaryPad);
			// Center centres the control on the relative along the axis the primary edge does not set.
			if(secondary == eDimension.Center)
			{
				if(primary == eDimension.Left || primary == eDimension.Right)
					layout.CenterOnControlVertically(this, relative);
				else
					layout.CenterOnControlHorizontally(this, relative);
				return;
			}
			BindRelative(relative, secondary, secondary, secondaryPad);
		}

		/// <summary>
		/// Binds both dimensions to relative's same-named ones, so the pads inset the control
		/// inside relative.
		/// </summary>
		public void BindInsideControl(IBaseControl relative, eDimension primary, eDimension secondary, IMeasurement primaryPad=null, IMeasurement secondaryPad=null)
		{
			BindRelative(relative, primary, primary, primaryPad);
			BindRelative(relative, secondary, secondary, secondaryPad);
		}

		/// <summary>
		/// Reads relative's thisDim and stores it in this control's targetDim. A size binding first
		/// binds the matching leading edge with the same pad. With Width and pad 10, Left becomes
		/// relative's left plus 10 and the width becomes relative's width minus 20.
		/// </summary>
		internal void BindRelative(IBaseControl relative, eDimension thisDim, eDimension targetDim, IMeasurement pad=null)
		{
			if(thisDim == eDimension.Width)
			{
				BindRelative(relative, eDimension.Left, eDimension.Left, pad);
			}
			else if(thisDim == eDimension.Height)
			{
				BindRelative(relative, eDimension.Top, eDimension.Top, pad);
			}

			IMeasurement measurement = meas.RelativeControl(relative, thisDim);
			if(pad != null)
			{
				if(!IsDimensionSize(thisDim))
				{
					measurement += pad;
				}
				else
				{
					measurement -= (pad * 2f); //A - - - | - - - B  this controls left is at B and we're showing 2 pads
				}
			}

			SetDimension(targetDim, measurement);
		}


		/// <summary>
		/// Re-applies each bound measurement's current pixel value. The order Left, Width, Right
		/// lets Right derive only what Left and Width leave open, and Top, Height, Bottom follow
		/// the same order. Setters return early on unchanged values, so once the measurements
		/// settle the recursion through AfterDimensionChange stops.
		/// </summary>
		internal void UpdateBounds()
		{
			if(_left != null)
				left_evMeasureChanged(_left.PixelValue);
			if(_width != null)
				width_evMeasureChanged(_width.PixelValue);
			if(_right != null)
				right_evMeasureChanged(_right.PixelValue);
			if(_top != null)
				top_evMeasureChanged(_top.PixelValue);
			if(_height != null)
				height_evMeasureChanged(_height.PixelValue);
			if(_bottom != null)
				bottom_evMeasureChanged(_bottom.PixelValue);
		}
		/// <summary>
		/// Unhooks the previous measurement before replacing it. If Bottom and Height are already
		/// bound, Bottom is dropped so no more than two vertical bindings remain. Y is written
		/// directly, so this moves the control even before initialization.
		/// </summary>
		public IMeasurement Top
		{
			get => (IMeasurement)_top;
			set
			{
				if(_top != null) _top.evMeasureChanged -= top_evMeasureChanged;
				_top = (IDimension)value;
				if(value != null) 
				{ 
					if(Bottom != null && Height != null) 
						Bottom = null;

					_top.evMeasureChanged += top_evMeasureChanged;
					Y = _top.PixelValue; 
				}
			}
		}

		void top_evMeasureChanged(int pixelValue)
		{
			if(!_initialized)
				return;

			Y = pixelValue;
		}

		/// <summary>
		/// Follows the pattern of Top horizontally: with Width and Right both bound, Right is
		/// dropped, and X is written directly even before initialization.
		/// </summary>
		public IMeasurement Left
		{
			get => (IMeasurement)_left;
			set
			{
				if(_left != null) _left.evMeasureChanged -= left_evMeasureChanged;
				_left = (IDimension)value;
				if(value != null) 
				{ 
					if(Width != null && Right != null) 
						Right = null;

					_left.evMeasureChanged += left_evMeasureChanged;
					X = _left.PixelValue; 
				}
			}
		}

		void left_evMeasureChanged(int pixelValue)
		{
			if(!_initialized)
				return;
			
			X = pixelValue;
		}
		/// <summary>
		/// With Left and Width bound, Width is dropped so Right can stretch the control. The value
		/// is applied through right_evMeasureChanged, so nothing moves before initialization.
		/// </summary>
		public IMeasurement Right
		{
			get => (IMeasurement)_right;
			set
			{
				if(_right != null) _right.evMeasureChanged -= right_evMeasureChanged;
				_right = (IDimension)value;
				if(value != null)  
				{
					if(Left != null && Width != null) 
						Width = null;

					_right.evMeasureChanged += right_evMeasureChanged;
					right_evMeasureChanged(value.PixelValue);
				}
			}
		}

		/// <summary>
		/// Without Left, Right positions the control: X = right − width, e.g. right 300 and width
		/// 100 give X 200. With Left bound and no Width, Right sizes it: W = right − left. With
		/// Left and Width both bound it changes nothing.
		/// </summary>
		void right_evMeasureChanged(int pixelValue)
		{
			if(!_initialized)
				return;

			if(_left == null)
			{
				if(_width != null) X = pixelValue-_width.PixelValue;
				else X = pixelValue-W;
			}
			else 
			{
				if(_width == null){
					if(_left != null) W = pixelValue - _left.PixelValue;
					else W = pixelValue-X;
				}
			}
		}

		/// <summary>
		/// Mirrors Right vertically: with Top and Height bound, Height is dropped.
		/// </summary>
		public IMeasurement Bottom
		{
			get => (IMeasurement)_bottom;
			set
			{
				if(_bottom != null) _bottom.evMeasureChanged -= bottom_evMeasureChanged;
				_bottom = (IDimension)value;
				if(value != null)  
				{
					if(Top != null && Height != null) 
						Height = null;

					_bottom.evMeasureChanged += bottom_evMeasureChanged;
					bottom_evMeasureChanged(value.PixelValue);
				}
			}
		}

		/// <summary>
		/// Same rules as right_evMeasureChanged on the vertical axis, e.g. bottom 500 with no Top
		/// or Height binding and H 50 gives Y 450.
		/// </summary>
		void bottom_evMeasureChanged(int pixelValue)
		{
			if(!_initialized)
				return;

			if(_top == null)
			{
				if(_height != null) Y = pixelValue-_height.PixelValue;
				else Y = pixelValue-H;
			}
			else 
			{
				if(_height == null) {
					if(_top != null) H = pixelValue - _top.PixelValue;
					else H = pixelValue-Y;
				}
			}
		}
		
		/// <summary>
		/// Drops Right when Left and Right are both bound, which keeps Left as the anchor.
		/// </summary>
		public IMeasurement Width
		{
			get => (IMeasurement)_width;
			set
			{
				if(_width != null) _width.evMeasureChanged -= width_evMeasureChanged;
				_width = (IDimension)value;
				if(value != null)  
				{
					if(Left != null && Right != null) 
						Right = null;

					_width.evMeasureChanged += width_evMeasureChanged;
					width_evMeasureChanged(value.PixelValue);
				}
			}
		}

		/// <summary>
		/// When Right is bound, X shifts first so the right edge stays put, e.g. right 300 and
		/// width 120 give X 180; then W is set.
		/// </summary>
		void width_evMeasureChanged(int pixelValue)
		{
			if(!_initialized)
				return;

			if(_right != null)
				X = _right.PixelValue-pixelValue;
			W = pixelValue;
		}

		/// <summary>
		/// Drops Bottom when Top and Bottom are both bound, which keeps Top as the anchor.
		/// </summary>
		public IMeasurement Height
		{
			get => (IMeasurement)_height;
			set
			{
				if(_height != null) _height.evMeasureChanged -= height_evMeasureChanged;
				_height = (IDimension)value;
				if(value != null)  
				{
					if(Top != null && Bottom != null) 
						Bottom = null;

					_height.evMeasureChanged += height_evMeasureChanged;
					height_evMeasureChanged(value.PixelValue);
				}
			}
		}

		void height_evMeasureChanged(int pixelValue)
		{
			if(!_initialized)
				return;

			if(_bottom != null)
				Y = _bottom.PixelValue-pixelValue;
			H = pixelValue;
		}

		/// Base control extensions that are safe to disply on layout editor
		public virtual void Initialize()
		{

		}

		public virtual void PositionAt(Position pos)
		{
			PositionAt(pos.X, pos.Y);
		}

		/// <summary>
		/// Writes the fields directly, so a move raises one evMove covering both axes, and only
		/// when initialized and the position really changed. AfterDimensionChange runs even when
		/// nothing changed, and bound edges then pull the control back once initialized.
		/// </summary>
		public virtual void PositionAt(int newx, int newy)
		{
			if(_initialized)
			{
				if(newx != _x || newy != _y)
				{
					evMove.Trigger(i=>i.Invoke(this, X, Y, newx,newy));
				}
			}
			_x = newx;
			_y = newy;
			AfterDimensionChange();
		}

		/// <summary>
		/// Raises evResize on every call, even for an unchanged size and before initialization,
		/// then runs AfterDimensionChange once for both sides.
		/// </summary>
		public void Resize(int w, int h)
		{
			int oldw = W;
			int oldh = H;
			_w = w;
			_h = h;
			evResize.Trigger(i=>i.Invoke(this, oldw, oldh, W, H));
			AfterDimensionChange();
		}

		/// <summary>
		/// Bindings are re-applied before onLayoutChildren, so children are laid out against the
		/// final rectangle.
		/// </summary>
		void AfterDimensionChange()
		{
			UpdateBounds();
			if(_initialized) //triggering after initialization, so should do child layout also
			{
				onLayoutChildren();
			}
		}

		/// <summary>
		/// Takes absolute coordinates and keeps the top-left corner, e.g. X 10, Y 20 and a point of
		/// (110, 70) give W 100 and H 50.
		/// </summary>
		public void SetBottomRight(int x, int y)
		{
			Resize(x-X, y-Y);
		}

		public virtual bool IsUnderCursor()
		{
			return IsUnderCursor(GMouse.x, GMouse.y);
		}
		public virtual bool IsUnderCursor(int mx, int my)
		{
			return Intersects(mx, my);
		}
		/// <summary>
		/// The strict comparisons leave the border out: with X 10 and W 100, only mx from 11 to 109
		/// counts.
		/// </summary>
		public bool Intersects(int mx, int my)
		{
			return mx > X && mx < X+W && my > Y && my < Y+H;
		}
		public bool Intersects(IBaseControl ctl)
		{
			return ControlsOverlap(this, ctl);
		}
        /// <summary>
        /// Walks up the parent chain until a container supplies the InterfaceManager.
        /// </summary>
        public virtual InterfaceManager GetBaseIFace()
		{
			return _parent.GetBaseIFace();
		}

		public AnimationManager BaseAnimator => GetBaseIFace().AnimManager;

		public virtual void onHibernate()
		{ }

		public virtual void onUnhibernate()
		{ }

		public virtual void onSwitchInterface(IControlContainer old, IControlContainer curr)
		{ }

		public virtual void onScaleChange(float prevScale, float newScale)
		{ }

		public virtual void onLayoutChildren()
		{ }

		public virtual bool onUpdate()
		{ return false; }

		bool _visible;
		/// <summary>
		/// The event fires only after initialization, so the constructor's Visible = true and
		/// ILayoutControl's Visible = false stay silent.
		/// </summary>
		public bool Visible { 
			get => _visible; 
			set {
				if(_visible == value)
					return;

				_visible = value;
				if(_initialized)
					evVisibilityChanged?.Invoke(value);
			}
		}

		bool _enabled = true;
		public bool _mouseover = false;
		/// <summary>
		/// Unlike Visible, this event can fire before initialization. The constructor's Enabled =
		/// true matches the field default and raises nothing.
		/// </summary>
		public bool Enabled { 
			get => _enabled; 
			set {
				if(_enabled == value)
					return;

				_enabled = value;
				evEnableChanged?.Invoke(value);
			}
		}
		public virtual GMouse.eMouseIcon MouseIcon { 
			get { 
				return GMouse.eMouseIcon.Default;
			}
		}

		public event ControlChangeZHandler evControlChangeZ;

		int _z;
		/// <summary>
		/// Listeners hear only real changes. Setting Z does not reorder the parent's list;
		/// MoveChildToFront and MoveChildToBack sort after they set it.
		/// </summary>
		public int Z { 
			get => _z; 
			set{ 
				int prev = _z;
				_z = value; 
				if(evControlChangeZ != null && _z != prev)
					evControlChangeZ(this, prev, value);
			}
		}

		public void MoveToFront()
		{
			_parent.MoveChildToFront(this);
		}

		public void MoveToBack()
		{
			_parent.MoveChildToBack(this);
		}

		/// <summary>
		/// Registers with parent at once, so parent must not be null. When parent is an
		/// IMultiControl, its Add hands a themed control the theme here, before the derived
		/// constructor body has run.
		/// </summary>
		public IBaseControl(IControlContainer parent)
		{
			Enabled = true;
            Visible = true;
			_parent = parent;
			parent.Add(this);
		}

		public string Tooltip = "";


		public virtual void onRender(){}
		public virtual void onPreDraw(){}
		public virtual void onDraw(){}
		public virtual bool DrawChildren()
		{
			return true;
		}

		public bool IsAnimating => AttachedAnimation != null && !AttachedAnimation.Complete;

		public void CancelAnimations()
		{
			if(IsAnimating) AttachedAnimation.Cancel();
		}

		public virtual bool PreventAffordancePassThrough(int mx, int my)
		{
			return false;
		}

		public virtual IAssetBundle _OnLoadData()
		{
			return null;
		}

		public virtual IAssetBundle _OnLoadDynamicData()
		{
			return null;
		}
		public virtual void _OnUnload()
		{}

		public static bool ControlsOverlap(IBaseControl a, IBaseControl b)
		{
			var recta = new Rectangle(a.X, a.Y, a.W,a.H);
			var rectb = new Rectangle(b.X, b.Y, b.W, b.H);
			return recta.Intersects(rectb);		
		}
    }

	public class ILayoutControl : IBaseControl
    {
		public ILayoutControl(IControlContainer iface) : base(iface)
        {
            Visible = false;
		}
    }

	public class IInteractiveControl : IBaseControl
	{
		public IInteractiveControl(IControlContainer parent) : base(parent){}
		/// <summary>
		/// A hidden control never counts as under the cursor.
		/// </summary>
		public override bool IsUnderCursor(int mx, int my){
			return Visible && base.IsUnderCursor(mx, my);
		}

		/// <summary>
		/// By default, a visible control blocks the interaction from reaching controls beneath it.
		/// </summary>
		public virtual bool PreventInteractionPassThrough(int mx, int my, InterfaceManager.Interaction action)
		{
			return Visible;
		}

		public override bool PreventAffordancePassThrough(int mx, int my)
		{
			return true;
		}

		public virtual bool onLeftClick(int mx, int my){
			return false;
		}
		public virtual bool onTap(Position pos)
		{
			return false;
		}
		public virtual bool onDragBegin(FingerDrag drag)
		{
			return false;
		}
		public virtual bool onFingerDragOver(FingerDrag drag)
		{
			return false;
		}
		public virtual bool onPinchZoom(int cx, int cy, float zoom, Vector2 translation)
		{
			return false;
		}
		public virtual bool onDoubleClick(int mx, int my){
			return false;
		}
		public virtual bool onRightClick(int mx, int my){
			return false;
		}
		public virtual bool onLeftHeld(int mx, int my){
			return false;
		}
		public virtual bool onLeftReleased(int mx, int my){
			return false;
		}
		public virtual bool onScrollY(int diff){
			return false;
		}
		public virtual bool onRightHeld(int mx, int my){
			return false;
		}
		public virtual bool onHover(int mx, int my){
			return false;
		}
		public virtual bool onMouseScroll(int mx, int my, int scroll){
			return false;
		}
		public virtual bool onOtherClick(int button, int state, int mx, int my){
			return false;
		}
		public virtual bool onGotFocus(){
			return false;
		}
		public virtual bool onLostFocus(){
			return false;
		}


		public override GMouse.eMouseIcon MouseIcon { 
			get { 
				if(!Enabled) return GMouse.eMouseIcon.Disabled;
				return GMouse.eMouseIcon.Interactive;
			}
		}
	}

	public class IFrameControl : IMultiControl
	{
		public bool showBorder = true;
		public Color clBackground = Color.DarkSlateBlue;
		public Color clBorder = Color.Goldenrod;
		public IFrameControl(IControlContainer parent) : base(parent){}

		public override bool PreventAffordancePassThrough(int mx, int my)
		{
			return true;
		}
		public override void onDraw()
		{
			if(showBorder)
				GScreen.DrawRect(X,Y,W,H,clBackground,clBorder);
			else
				GScreen.DrawRect(X,Y,W,H,clBackground);
		}
	}
	
	public class IMultiControl : IInteractiveControl, IControlContainer, IThemed
	{

		public IMultiControl(IControlContainer parent) : base(parent){}
		public List<IBaseControl> Children = new List<IBaseControl>();
		public override GMouse.eMouseIcon MouseIcon { 
			get { 
				return GMouse.eMouseIcon.Default;
			}
		}

		/// <summary>
		/// Appends without sorting, so the list stays in insertion order until SortZ or a front or
		/// back move. A themed child gets this control's effective Theme, which is the override
		/// when one is set.
		/// </summary>
		public void Add(IBaseControl ctl)
		{
			Children.Add(ctl);
			if(ctl is IThemed)
			{
				var theme = Theme;
				((IThemed)ctl).ApplyTheme(ref theme);
			}
		}

		public void ChangeParent(IControlContainer parent)
		{
			_parent = parent;
		}

		public IControlContainer GetParent()
		{
			return _parent;
		}

		public void Remove(IBaseControl ctl)
		{
			Children.Remove(ctl);
		}

		/// <summary>
		/// Iterates over a snapshot, so children may be added or removed during the loop.
		/// highZFirst reverses the list, which gives descending Z once it has been sorted.
		/// </summary>
		IEnumerable<IBaseControl> IControlContainer.Children(bool highZFirst)
		{
			var ct = Children.ToArray();
			if(highZFirst)
				Array.Reverse(ct);
			foreach(var c in ct)
			{
				yield return c;
			}
		}

		/// <summary>
		/// The maximum includes ctl itself, e.g. Z values 0, 2 and 5 give ctl 6; the list is then
		/// re-sorted ascending.
		/// </summary>
		public void MoveChildToFront(IBaseControl ctl)
		{
			int maxZ = int.MinValue;
			foreach(IBaseControl c in Children)
				if(c.Z > maxZ) maxZ = c.Z;
			ctl.Z = maxZ+1;
			SortChildren();
		}

		public void MoveChildToBack(IBaseControl ctl)
		{
			// Z values 0, 2 and 5 give ctl −1.
			int minZ = int.MaxValue;
			foreach(IBaseControl c in Children)
				if(c.Z < minZ) minZ = c.Z;
			ctl.Z = minZ-1;
			SortChildren();
		}

		void SortChildren()
		{
			// List.Sort is not stable, so children with equal Z may swap places.
			Children.Sort( (IBaseControl one, IBaseControl two) => one.Z.CompareTo(two.Z));
		}

		public void SortZ()
		{
			SortChildren();
		}

		OTheme? _ovdTheme = null;
		OTheme _theme;

		public OTheme Theme => _ovdTheme ?? _theme;
		public virtual void ApplyTheme(ref OTheme theme)
		{
			// The inherited theme is always stored; with an override set, it is not passed down.
			_theme = theme;
			if(_ovdTheme.HasValue)
				return;

			foreach(var c in Children.ToArray())
				if(c is IThemed)
					((IThemed)c).ApplyTheme(ref theme);
		}

		/// <summary>
		/// The old override is cleared first so ApplyTheme passes the new theme to the children.
		/// The override is stored afterwards so later inherited themes stop here, and _theme also
		/// ends up holding it.
		/// </summary>
		public void OverrideTheme(OTheme theme)
		{
			_ovdTheme = null;
			ApplyTheme(ref theme);
			_ovdTheme = theme;
		}
	}
}

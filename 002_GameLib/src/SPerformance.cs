/*
 * Collects per-frame profiling data from static calls made anywhere in the game and shows it as a
 * scene with a frame strip, stacked timing bars, a zoomable flame graph and a text panel. Static
 * entry points check Enabled and forward to the single shared instance, which appends timestamped
 * begin/end events, text, key-frame notes, counters and async logs to the current FrameInfo. Each
 * update-type BeginBlock closes the current frame, compiles its phase lengths and pushes it into a
 * 360-entry history. Picking a frame through SelectAFrame pushes the selection to all three
 * controls and rebuilds the text document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
public class SPerformance : IScene {
	/// <summary>
	/// Number of frames kept in history; also the number of horizontal slots the picker and bar
	/// controls divide their width into.
	/// </summary>
	private const int STORAGE=360;

	private CFramePicker ctlPicker;

	private CFrameBars ctlFrameBars;

	private CFlameGraph ctlFlames;

	private CFlowDocumentViewer ctlText;

	private HistoryList<FrameInfo> _recentFrames=new HistoryList<FrameInfo>(STORAGE);

	private FrameInfo _current=new FrameInfo();

	private FrameInfo _detailed;

	internal static SPerformance _state;

	private static bool _enabled;

	/// <summary>
	/// Task.CurrentId at construction; every recording method ignores calls made under any other
	/// task id, including null when outside a task.
	/// </summary>
	private int? _taskID;


	/// <summary>
	/// Picker and bars share Top=40 with the picker hidden. The flame graph sits 20 pixels under
	/// the bars and fills 40% of screen height. The text viewer fills the space below it down to
	/// 90% of the screen.
	/// </summary>
	public SPerformance() {
		ctlPicker=new CFramePicker(iface,this);
		layout.FillHorizontalPortion(ctlPicker,0.05f,0.95f);
		ctlPicker.Height=20;
		ctlPicker.Top=40;
		ctlPicker.Visible=false;

		// Prepare frame info bars
		ctlFrameBars=new CFrameBars(iface,this);
		layout.FillHorizontalPortion(ctlFrameBars,0.05f,0.95f);
		ctlFrameBars.Height=60;
		ctlFrameBars.Top=40;

		ctlFlames=new CFlameGraph(iface,this);
		layout.FillHorizontalPortion(ctlFlames,0.15f,0.85f);
		ctlFlames.Top=meas.RelativeControl(ctlFrameBars,IBaseControl.eDimension.Bottom)+20;
		ctlFlames.Height=meas.ScreenHeightPercent(0.4f);

		ctlText=new CFlowDocumentViewer(iface,new FlowDocument());
		layout.RelativeToControl(ctlText,ctlFlames,IBaseControl.eDimension.Bottom,IBaseControl.eDimension.Width,10,null);
		ctlText.Bottom=meas.ScreenHeightPercent(0.9f);

		_taskID=Task.CurrentId;
	}

	/// <summary>
	/// While this scene updates, recording is switched off and the selection cleared on the first
	/// update; Escape closes the scene and switches recording back on.
	/// </summary>
	public override void Update() {
		base.Update();
		if(Enabled) {
			_enabled=false;
			SelectAFrame(null);
		}
		if(GKeyboard.PressAny(Keys.Escape)) {
			RequestClose();
			_enabled=true;
		}
	}

	/// <summary>
	/// Passes the same index to the picker and bars; the flame graph gets the resolved frame.
	/// Out-of-range or null indexes clear all three and leave the text panel unchanged.
	/// </summary>
	public void SelectAFrame(int? idx) {
		_detailed=GetFrameAt(idx);
		ctlPicker.SetSelected(idx);
		ctlFlames.SetSelected(_detailed);
		ctlFrameBars.SetSelected(idx);

		if(_detailed==null) { return; }

		FlowDocument document=new FlowDocument();

		// Plot all async jobs as blocks of text
		if(_detailed.AsyncJobs!=null) {
			foreach(var job in _detailed.AsyncJobs) {
				document.Add(new doc.DivBlock(doc.styles.HeaderWhite,
						job.Name+" ["+job.TotalDuration+", "+job.TotalFrames+"]",
						TextStyleClass.eAlign.Left),
					FlowDocument.eHFloat.None);
				foreach(var msg in job.GetPrintable()) {
					document.Add(new doc.DivBlock(doc.styles.NormalWhite, "    "+msg,
							TextStyleClass.eAlign.Left),
						FlowDocument.eHFloat.None);
				}
			}
		}

		// Plot every event counter
		foreach(var key in _detailed.EventCounter.Keys) {
			document.Add(new doc.DivBlock(doc.styles.NormalWhite,
					key+": "+_detailed.EventCounter[key],
					TextStyleClass.eAlign.Left),
				FlowDocument.eHFloat.None);
		}

		// Plot all text blocks
		foreach(var msg in _detailed.Text) {
			document.Add(new doc.DivBlock(doc.styles.NormalWhite, msg, TextStyleClass.eAlign.Left), FlowDocument.eHFloat.None);
		}
		ctlText.SetDocument(document);
	}

	/// <summary>
	/// Returns null for null, negative or too-large indexes, so callers can pass raw mouse-derived
	/// values.
	/// </summary>
	private FrameInfo GetFrameAt(int? idx) {
		if(idx!=null && idx>=0 && idx<_recentFrames.Count) {
			return _recentFrames.Get(idx.Value);
		}
		return null;
	}

	public static string TraceCrash() {
		if(!Enabled) { return ":("; }
		return _state._TraceCrash();
	}

	/// <summary>
	/// Builds a crash summary from the frame still being recorded: its key-frame notes, then one
	/// line per event (type, key, phase), then async job names.
	/// </summary>
	public string _TraceCrash() {
		var result=_current.KeyFrame;
		foreach(var ev in _current.Events) {
			result=result.AppendLine(ev.MajorType+" "+ev.Key+" "+ev.Phase);
		}
		if(_current.AsyncJobs!=null) {
			foreach(var job in _current.AsyncJobs) {
				result=result.AppendLine(job.Name);
			}
		}
		return result;
	}

	public static bool Enabled {
		get { return _enabled;
		}set {
			if(value && _state==null) {
				_state=new SPerformance();
			}
			_enabled=value;
		}
	}

	internal static void BeginBlock(eMajorTraceType ev) {
		if(Enabled) {
			_state._BeginBlock(ev);
		}
	}
	internal static void EndBlock(eMajorTraceType ev) {
		if(Enabled) {
			_state._EndBlock(ev);
		}
	}
	public static void BeginBlock(string key) {
		if(Enabled) {
			_state._BeginBlock(key);
		}
	}
	/// <summary>
	/// Closes the innermost named block and opens a sibling at the same depth, so consecutive
	/// sections need no separate EndBlock calls.
	/// </summary>
	public static void SplitBlock(string key) {
		if(Enabled) {
			_state._EndBlock();
			_state._BeginBlock(key);
		}
	}
	public static void EndBlock() {
		if(Enabled) {
			_state._EndBlock();
		}
	}
	/// <summary>
	/// Wraps BeginBlock and EndBlock as the two actions of an ODisposable so a using statement can
	/// bracket a named block.
	/// </summary>
	public static IDisposable UseBlock(string key) {
		return new ODisposable(()=>BeginBlock(key), ()=>EndBlock());
	}
	public static void LogText(string text) {
		if(Enabled) {
			_state._LogText(text);
		}
	}
	public static void MarkKeyFrame(string text) {
		if(Enabled) {
			_state._MarkKeyFrame(text);
		}
	}
	public static void LogCountedEvent(string key) {
		if(Enabled) {
			_state._LogCountedEvent(key);
		}
	}

	/// <summary>
	/// An update begin marks a frame boundary: the finished frame is compiled and kept only if
	/// render, update and draw together are under five seconds of Stopwatch ticks, then a fresh
	/// frame starts. The begin event is then logged into the new frame.
	/// </summary>
	private void _BeginBlock(eMajorTraceType ev) {
		if(Task.CurrentId!=_taskID) { return; }
		if(ev==eMajorTraceType.update) {
			if(_current!=null) {
				_current.Compile();
				if(_current.RenderLength+_current.UpdateLength+_current.DrawLength<Stopwatch.Frequency*5) {
					_recentFrames.Push(_current);
				}
			}
			_current=new FrameInfo();
		}

		_current.Log(ev.ToString(), ev, eEventPhase.begin);
	}
	private void _EndBlock(eMajorTraceType type) {
		if(Task.CurrentId!=_taskID) { return; }
		_current.Log(type.ToString(), type, eEventPhase.end);
	}
	private void _BeginBlock(string key) {
		if(Task.CurrentId!=_taskID) { return; }
		_current.Log(key,eEventPhase.begin);
	}
	private void _EndBlock() {
		if(Task.CurrentId!=_taskID) { return; }
		_current.Log(eEventPhase.end);
	}

	private void _LogText(string text) {
		if(Task.CurrentId!=_taskID) { return; }
		_current.Text.Add(text);
	}
	private void _MarkKeyFrame(string text) {
		if(Task.CurrentId!=_taskID) { return; }
		// Notes accumulate line by line; any non-empty KeyFrame makes the frame show a yellow
		// marker.
		_current.KeyFrame=_current.KeyFrame.AppendLine(text);
	}
	private void _LogCountedEvent(string key) {
		if(Task.CurrentId!=_taskID) { return; }
		_current.LogTrigger(key);
	}

	public static AsyncLog GetAsyncLogger(string key) {
		if(!Enabled) { return null; }
		return _state._GetAsyncLogger(key);
	}
	/// <summary>
	/// The log is attached to the frame being recorded, so it is listed in that frame's text panel
	/// and marks it with an aqua square in the bars.
	/// </summary>
	public AsyncLog _GetAsyncLogger(string key) {
		var result=new AsyncLog(key);
		if(Enabled) {
			if(_current.AsyncJobs==null) {
				_current.AsyncJobs=new List<AsyncLog>();
			}
			_current.AsyncJobs.Add(result);
		}
		return result;
	}
	public static void LogAsync(AsyncLog log, string key) {
		if(!Enabled) { return; }
		if(log==null) { return; }
		log.Log(key);
	}

	/// <summary>
	/// Each history slot is w/STORAGE pixels wide by integer division; with w=720 a slot is 2
	/// pixels and slot i starts at x+2i. Only abnormal frames are filled; a highlighted slot gets a
	/// yellow border one pixel larger on every side.
	/// </summary>
	public void DrawStatusOverlay(int x, int y, int w, int h, int? highlight=null, bool keyFrames=false) {
		GScreen.DrawBorder(x,y,w,h,Color.White,1);
		int i=0;
		foreach(var frame in _recentFrames.LoopBackwards()) {
			if(highlight!=null && highlight==i) {
				GScreen.DrawBorder(i*w/STORAGE-1+x,y-1,w/STORAGE+2,h+2,Color.Yellow,1);
			}
			if(frame.Abnormal!=FrameInfo.eProblemLevel.Normal) {
				GScreen.DrawRect(i*w/STORAGE+x,y,w/STORAGE,h,frame.GetColor());
			}
			if(keyFrames && frame.KeyFrame!="") {
				GScreen.DrawRect(i*w/STORAGE+x,y-w/STORAGE,w/STORAGE,w/STORAGE,Color.Yellow);
			}
			++i;
		}
	}

	/// <summary>
	/// Colors used by the flame graph for the top-level phases; other events inherit their parent's
	/// color.
	/// </summary>
	private static Color GetColorForType(eMajorTraceType type) {
		switch(type) {
		case eMajorTraceType.update:
			return Color.DarkGreen;
		case eMajorTraceType.sync:
			return Color.Gold;
		case eMajorTraceType.render:
			return Color.Purple;
		case eMajorTraceType.draw:
			return Color.CornflowerBlue;
		default:
			return Color.White;
		}
	}

	internal enum eMajorTraceType {
		update,
				sync,
				render,
				draw,
				other
	}

	private class FrameInfo {

		public enum eProblemLevel {
			Normal,
			Warn,
			High,
			Extreme
		}

		public int Tick;

		public string KeyFrame="";

		public List<AsyncLog> AsyncJobs;

		public eProblemLevel Abnormal=eProblemLevel.Normal;

		/// <summary>
		/// Total amount of time spent inside the update phase. 
		/// </summary>
		public long UpdateLength;
		/// <summary>
		/// Total amount of time spent inside the render phase. 
		/// </summary>
		public long RenderLength;
		/// <summary>
		/// Total amount of time spent inside the draw phase. 
		/// </summary>
		public long DrawLength;

		public List<TraceEvent> Events=new List<TraceEvent>();

		public List<string> Text=new List<string>();

		/// <summary>
		/// Per-frame counts by key, iterated in sorted key order when listed.
		/// </summary>
		public SortedDictionary<string,int> EventCounter=new SortedDictionary<string, int>();

		public FrameInfo() {
			Tick=GameEngine.Tick;
		}

		/// <summary>
		/// Each phase length is the sum of its end timestamps minus its begin timestamps; a begin
		/// at 1000 and end at 4000 yields 3000 ticks. Only update plus draw time sets the level: 12
		/// ms gives Warn, 20 ms High, 30 ms Extreme, 10 ms or less stays Normal.
		/// </summary>
		public void Compile() {
			lock(Events) {
				foreach(var ev in Events) {
					if(ev.MajorType==eMajorTraceType.update) {
						if(ev.Phase==eEventPhase.begin) {
							UpdateLength-=ev.TimeStamp;
						}else if(ev.Phase==eEventPhase.end) {
							UpdateLength+=ev.TimeStamp;
						}
					} else if(ev.MajorType==eMajorTraceType.render) {
						if(ev.Phase==eEventPhase.begin) {
							RenderLength-=ev.TimeStamp;
						}else if(ev.Phase==eEventPhase.end) {
							RenderLength+=ev.TimeStamp;
						}
					} else if(ev.MajorType==eMajorTraceType.draw) {
						if(ev.Phase==eEventPhase.begin) {
							DrawLength-=ev.TimeStamp;
						}else if(ev.Phase==eEventPhase.end) {
							DrawLength+=ev.TimeStamp;
						}
					}
				}
			}
			long freqms=Stopwatch.Frequency/1000;
			long lms=(UpdateLength+DrawLength)/freqms;
			if(lms>25) {
				Abnormal=eProblemLevel.Extreme;
			}else if(lms>14) {
				Abnormal=eProblemLevel.High;
			}else if(lms>10) {
				Abnormal=eProblemLevel.Warn;
			}
		}

		/// <summary>
		/// Events is locked in every Log overload and in Compile.
		/// </summary>
		public void Log(string key, eMajorTraceType majorType, eEventPhase phase) {
			lock(Events) {
				Events.Add(new TraceEvent(key, majorType, phase));
			}
		}
		public void Log(string key, eEventPhase phase) {
			lock(Events) {
				Events.Add(new TraceEvent(key, eMajorTraceType.other, phase));
			}
		}
		public void Log(eEventPhase phase) {
			lock(Events) {
				Events.Add(new TraceEvent("", eMajorTraceType.other, phase));
			}
		}
		/// <summary>
		/// First sight of a key starts it at 0 before incrementing, so a key logged three times in
		/// a frame shows 3.
		/// </summary>
		public void LogTrigger(string key) {
			if(!EventCounter.ContainsKey(key)) {
				EventCounter[key]=0;
			}
			EventCounter[key]+=1;
		}

		public Color GetColor() {
			switch(Abnormal) {
			case eProblemLevel.Warn:
				return Color.Orange;
			case eProblemLevel.High:
				return Color.DeepPink;
			case eProblemLevel.Extreme:
				return Color.Red;
			default:
				return Color.White;
			}
		}

		/// <summary>
		/// Hover text for a frame: key-frame notes followed by the names of its async jobs.
		/// </summary>
		public string GetToolTip() {
			var text=KeyFrame;
			if(AsyncJobs!=null) {
				foreach(var job in AsyncJobs) {
					text=text.AppendLine(job.Name);
				}
			}
			return text;
		}
	}

	private struct TraceEvent {

		public string Key;

		public long TimeStamp;
		public eMajorTraceType MajorType;

		public eEventPhase Phase;

		public TraceEvent(string key, eMajorTraceType majorType, eEventPhase phase) {
			// Timestamp is taken when the event is created, in Stopwatch ticks.
			TimeStamp=Stopwatch.GetTimestamp();
			Key=key;
			Phase=phase;
			MajorType=majorType;
		}
	}

	internal enum eEventPhase {
		begin,
				end,
				split
	}

	public class AsyncLog {

		public string Name;

		public List<Tuple<long, string, int>> Events=new List<Tuple<long, string, int>>();

		/// <summary>
		/// The key is recorded as the first entry while recording is enabled, giving the baseline
		/// for GetPrintable and the totals.
		/// </summary>
		public AsyncLog(string key) {
			Name=key;
			Log(key);
		}

		internal void Log(string key) {
			if(Enabled) {
				Events.Add(new Tuple<long, string, int>(Stopwatch.GetTimestamp(), key, GameEngine.Tick));
			}
		}

		/// <summary>
		/// Each line shows the time and frame gap since the previous entry, so the first line
		/// always reads 0ms, 0 frames.
		/// </summary>
		internal List<string> GetPrintable() {
			var result=new List<string>();
			long now=Events[0].Item1;
			int tick=Events[0].Item3;
			foreach(var item in Events) {
				double timems=DurationMs(now, item.Item1);
				int dticks=item.Item3-tick;
				result.Add(item.Item2+": "+timems+"ms, "+dticks+" frames");
				now=item.Item1;
				tick=item.Item3;
			}
			return result;
		}

		public int TotalFrames {
			get { return Events.Last().Item3-Events.First().Item3;
			}
		}
		public double TotalDuration {
			get { return DurationMs(Events.First().Item1, Events.Last().Item1);
			}
		}
	}

	private class CFramePicker : IInteractiveControl {

		private SPerformance _perf;

		private int? _selected;

		public CFramePicker(IControlContainer iface, SPerformance perf) : base(iface) {
			_perf=perf;
		}

		public void SetSelected(int? idx) {
			_selected=idx;
		}

		public override bool onLeftClick(int mx, int my) {
			// Maps the click x to a slot: with W=720 a click 100 pixels from the left edge picks
			// index 50.
			_perf.SelectAFrame((int)((mx-X)/(1f*W/STORAGE)));
			return base.onLeftClick(mx,my);
		}

		public override bool onHover(int mx, int my) {
			int requested=(int)((mx-X)/(1f*W/STORAGE));
			var frame=_perf.GetFrameAt(requested);
			Tooltip="";
			if(frame!=null) {
				Tooltip=frame.GetToolTip();
			}
			// Scrolling while hovering steps the selection one frame up or down from the current
			// selection.
			if(_selected!=null && GMouse.scroll()!=0) {
				_perf.SelectAFrame(_selected.Value+(GMouse.scroll()>0 ? 1 : -1));
			}
			return base.onHover(mx,my);
		}

		/// <summary>
		/// Draws the history strip with key-frame markers and a half-transparent white column over
		/// the slot under the mouse.
		/// </summary>
		public override void onDraw() {
			_perf.DrawStatusOverlay(X,Y,W,H,_selected,true);
			if(_mouseover) {
				int point=(int)((GMouse.x-X)/(1f*W/STORAGE));
				GScreen.DrawRect(X+point*W/STORAGE,Y,W/STORAGE,H,Color.White*0.5f);
			}
		}
	}

	private class CFrameBars : IInteractiveControl, IRenderableControl {

		private SPerformance _perf;

		private HistoryList<FrameInfo> _recentFrames;

		private int? _selected;

		private ControlRenderer _render;

		public CFrameBars(IControlContainer iface, SPerformance perf) : base (iface) {
			_perf=perf;
			_recentFrames=perf._recentFrames;
			_render=new ControlRenderer(this);
			_render.onDrawInteractive=DrawDynamic;
		}

		public void SetSelected(int? idx) {
			_selected=idx;
			_render.Dirty=true;
		}

		public override bool onLeftClick(int mx, int my) {
			_perf.SelectAFrame((int)((mx-X)/(1f*W/STORAGE)));
			return base.onLeftClick(mx,my);
		}

		public override bool onHover(int mx, int my) {
			int requested=(int)((mx-X)/(1f*W/STORAGE));
			var frame=_perf.GetFrameAt(requested);
			Tooltip="";
			if(frame!=null) {
				Tooltip=frame.GetToolTip();
			}
			if(_selected!=null && GMouse.scroll()!=0) {
				_perf.SelectAFrame(_selected.Value+(GMouse.scroll()>0 ? 1 : -1));
			}
			return base.onHover(mx,my);
		}

		/// <summary>
		/// Full bar height equals one thirtieth of a second, so the red midline marks one sixtieth.
		/// Update (green) is capped at full height and draw (blue) is cut so both together fit;
		/// segments under 3% of the height are skipped.
		/// </summary>
		public override void onDraw() {
			int i=0;
			long fraction=Stopwatch.Frequency/30;
			float width=1f*W/STORAGE;
			int iwidth=(int)width;
			int height=H-iwidth-2;

			GScreen.DrawBorder(X,Y+iwidth,W,height,Color.White,1);
			GScreen.DrawRect(X,Y+iwidth+height/2,W,1,Color.Red);

			foreach(var frameInfo in _recentFrames.LoopBackwards()) {
				int x1=(int)(i*width-1+X);
				if(_selected!=null && _selected==i) {
					GScreen.DrawBorder(x1,Y,(int)width+2,H,Color.Yellow,1);
				}

				float fupdate=frameInfo.UpdateLength*1f/fraction;
				float frender=frameInfo.DrawLength*1f/fraction;
				if(fupdate>1) { fupdate=1; }
				if(fupdate+frender>1) { frender=1-fupdate; }
				if(fupdate>0.03f) {
					GScreen.DrawRect(x1,Y+H-(int)(height*fupdate)-1,(int)width,(int)(height*fupdate),Color.DarkGreen);
				}
				if(frender>0.03f) {
					GScreen.DrawRect(x1,Y+H-(int)(height*fupdate)-(int)(height*frender)-1,(int)width,(int)(height*frender),Color.CornflowerBlue);
				}
				// Aqua square above the bar marks frames with async jobs; the yellow half-square
				// marks key frames.
				if(frameInfo.AsyncJobs!=null) {
					GScreen.DrawRect(x1+1,Y,(int)width,(int)width,Color.Aqua);
				}
				if(frameInfo.KeyFrame!="") {
					GScreen.DrawRect(x1+1,Y+(int)width/2,(int)width,(int)width/2,Color.Yellow);
				}
				++i;
			}
		}

		/// <summary>
		/// Hover highlight drawn by the renderer's interactive pass, so it can move while the bars
		/// stay cached until SetSelected marks them dirty.
		/// </summary>
		private void DrawDynamic() {
			if(_mouseover) {
				int point=(int)((GMouse.x-X)/(1f*W/STORAGE));
				GScreen.DrawRect(X+point*W/STORAGE,Y,W/STORAGE,H,Color.White*0.5f);
			}
		}

		public ControlRenderer GetRenderer() {
			return _render;
		}
	}

	private class CFlameGraph : IInteractiveControl {

		private SPerformance _perf;

		private FrameInfo _selected;

		private List<Bar> _bars;

		private int _depth;

		private int _barH;

		private long _early;

		private long _late;

		private long _target;

		private long _min;

		private long _max;

		private IAnimation _zoom;

		private ORenderTarget _render;

		public CFlameGraph(IControlContainer iface, SPerformance perf) : base(iface) {
			_perf=perf;
			_render=new ORenderTarget(iface);
		}

		/// <summary>
		/// Replays the frame's events with a stack: each begin becomes a bar at depth equal to the
		/// stack size, each end pops and closes the innermost open bar. Color fades toward white by
		/// 10% per level, so depth 3 is 30% white.
		/// </summary>
		public void SetSelected(FrameInfo frame) {
			_selected=frame;
			if(_selected==null) { return; }

			_bars=new List<Bar>();
			Stack<Bar> stack=new Stack<Bar>();
			foreach(var item in _selected.Events) {
				if(item.Phase==eEventPhase.begin) {
					Color color;
					if(item.MajorType!=eMajorTraceType.other) {
						color=GetColorForType(item.MajorType);
					} else if(stack.Count>0) {
						color=stack.Peek().color;
					} else {
						color=Color.Turquoise;
					}
					color=Color.Lerp(color,Color.White,1f*stack.Count/10f);
					Bar bar=new Bar(item,color,stack.Count);
					_bars.Add(bar);
					stack.Push(bar);
				} else if(item.Phase==eEventPhase.end) {
					stack.Pop().end=item.TimeStamp;
				}
			}
			// Max throws on an empty list, so a frame without any begin event is shown as no selection.
			if(_bars.Count==0) { _selected=null; return; }
			_depth=_bars.Max(b => b.depth);

			// Also need to calculate camera-relative positioning and bar sizes
			FrameRelativeDimensions(out _min,out _max,out _target,out _barH);
			_early=_min;
			_late=_max;
		}

		/// <summary>
		/// Scrolling resizes the visible span by one fifth while keeping the time under the cursor
		/// at the same pixel. With early=0, late=1000, W=100 and the cursor at 50, scrolling up
		/// gives span 800, early 100, late 900.
		/// </summary>
		public override bool onHover(int mx, int my) {
			if(_selected!=null) {
				Tooltip="";
				var bar=GetBarUnder(mx,my);
				if(bar!=null) {
					Tooltip=bar.key+" "+bar.Duration+"ms";
				}

				// Zoom in/out based on mouse scroll
				long scroll=GMouse.scroll();
				if(scroll!=0) {
					// Scrolling down maps to +1 to widen the span, scrolling up to -1 to narrow
					// it.
					scroll=(scroll<0) ? 1 : -1;
					long span=_late-_early;
					span+=span*scroll/5;
					long pointed=((mx-X)*(_late-_early))/W+_early;
					_early=pointed-((mx-X)*span)/W;
					if(_early<_min) { _early=_min; }
					_late=_early+span;
					// Keeps the span at least 10 ticks after clamping to the frame bounds.
					if(_late<=_early) { _late=_early+10; }
					if(_late>_max) { _late=_max; }
				}
			}
			return base.onHover(mx,my);
		}

		public override bool onLeftClick(int mx, int my) {
			if(_selected!=null) {
				var bar=GetBarUnder(mx,my);
				if(bar!=null) {
					ZoomTo(bar.start,bar.end);
				}
			}
			return base.onLeftClick(mx,my);
		}

		/// <summary>
		/// Animates the visible window from its current bounds to the target over 30 steps with
		/// quadratic easing, replacing any zoom still running. A target of one tick or less is
		/// widened by 10 ticks.
		/// </summary>
		private void ZoomTo(long early, long late) {
			long oldEarly=_early;
			long oldLate=_late;
			int dur=30;
			if(late<=early+1) {
				late+=10;
			}
			_zoom=GetBaseIFace().AnimManager.ReplaceAnimation(_zoom,
					new AFor(dur, (i) => {
				_early=oldEarly+(long)ease.InOutQuad(0, early-oldEarly, i, dur);
				_late=oldLate+(long)ease.InOutQuad(0, late-oldLate, i, dur);
			}));
		}

		/// <summary>
		/// Right click animates back to the full frame range.
		/// </summary>
		public override bool onRightClick(int mx, int my) {
			if(_selected!=null) {
				ZoomTo(_min,_max);
			}
			return base.onRightClick(mx,my);
		}

		/// <summary>
		/// Reads the position from GMouse, converts x to a timestamp in the visible window and y to
		/// a depth row, and returns the first bar on that row that strictly contains the time.
		/// </summary>
		private Bar GetBarUnder(int mx, int my) {
			long point=((GMouse.x-X)*(_late-_early))/W+_early;
			int level=(GMouse.y-Y)/_barH;
			foreach(var bar in _bars) {
				if(bar.depth==level && bar.start<point && bar.end>point) {
					return bar;
				}
			}
			return null;
		}

		/// <summary>
		/// The view spans from the first to the last event. A frame shorter than 15 ms is stretched
		/// to one sixtieth of a second, so quick frames are drawn against a common 60 fps width.
		/// Row height shares H among depth levels, capped at 40 pixels.
		/// </summary>
		private void FrameRelativeDimensions(out long early, out long late, out long target, out int barH) {
			early=_selected.Events[0].TimeStamp;
			late=_selected.Events[_selected.Events.Count-1].TimeStamp;
			long freqms=Stopwatch.Frequency/1000;
			long lms=(late-early)/freqms;
			target=early+Stopwatch.Frequency/60;
			if(lms<15) {
				late=target;
			}
			barH=H/(_depth+1);
			if(barH>40) { barH=40; }
		}

		/// <summary>
		/// Draws into an off-screen target sized to the control; onDraw only blits it. The red line
		/// marks the one-sixtieth-second point when it lies inside the visible window.
		/// </summary>
		public override void onRender() {
			if(_selected==null) { return; }

			_render.AssertSize(W,H);
			using(_render.DrawBlock()) {
				GScreen.DrawRect(0,0,W,H,Color.White*0.2f);
				if(_late>_target && _target>_early) {
					GScreen.DrawRect((int)(W*(_target-_early)/(_late-_early)),0,1,H,Color.Red);
				}
				foreach(var bar in _bars) {
					// Bars outside the window or narrower than a pixel are skipped; each is drawn
					// at 90% of row height to leave a gap between levels.
					if(bar.end>=_early && bar.start<=_late) {
						Vector2 pos=new Vector2(W*(bar.start-_early)/(_late-_early),bar.depth*_barH);
						Vector2 size=new Vector2(W*(bar.end-bar.start)/(_late-_early),_barH*9/10);
						if(size.X<1) { continue; }
						GScreen.DrawRect(pos,size,bar.color);
					}
				}
			}
		}

		public override void onDraw() {
			GScreen.Draw(_render, X, Y);
		}

		private class Bar {

			public int depth;

			public long start, end;

			public string key;

			public Color color;

			public Bar(TraceEvent start, Color color, int depth) {
				this.start=start.TimeStamp;
				key=start.Key;
				this.depth=depth;
				this.color=color;
			}

			public double Duration {
				get { return DurationMs(start,end);
				}
			}
		}
	}

	/// <summary>
	/// Converts a Stopwatch tick difference to milliseconds; with a frequency of 10,000,000, a
	/// difference of 25,000 ticks gives 2.5 ms.
	/// </summary>
	public static double DurationMs(long start, long end) {
		return 1000.0*(end-start)/Stopwatch.Frequency;
	}

	/// <summary>
	/// Inverse of DurationMs: with the same frequency, 3 ms gives 30,000 ticks.
	/// </summary>
	public static long MsToTicks(long ms) {
		return ms*Stopwatch.Frequency/1000;
	}

	public static long Now() {
		return Stopwatch.GetTimestamp();
	}
}
}

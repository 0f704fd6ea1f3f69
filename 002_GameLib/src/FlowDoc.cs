/*
 * Lays out a list of flow elements into positioned blocks within a pixel width. Inline blocks run
 * left to right and wrap, while left and right floats hold a column edge across several lines. Add
 * queues elements and marks the layout dirty. Rebuild feeds each element's sub-pieces through
 * Advance, which sizes, splits, wraps and positions each block and records anchor regions; CleanUp
 * then closes the final line and publishes the total height. The width comes either from a fixed
 * value given to Resize or from a measurement whose change event triggers a rebuild, and screen
 * scale events also rebuild; drawing and the hit-test queries lay out first if the layout is
 * dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GameLib
{
public class FlowDocument : IListenForScaleEvents
{
/// <summary>
/// When set, Draw and DrawIncremental outline every laid-out block, with line breaks in dark green,
/// sub-documents in yellow and everything else in purple.
/// </summary>
public static bool Debug = false;
/// <summary>
/// None flows inline, Left and Right stack the block at that edge with later inline content beside
/// it, and Clear closes the current line and any floats before the block.
/// </summary>
public enum eHFloat { None, Left, Right, Clear };
float _scale = 1.0f;
private int _w = 0;
private int _h = 0;
/// <summary>
/// Updated by CleanUp, so anyone holding the Height measurement sees the laid-out height without
/// polling.
/// </summary>
meas.classes.Pixel _heightMeas = new meas.classes.Pixel(0);
/// <summary>
/// Non-null only while the width follows a measurement; when null, _w stays as set by a constructor
/// or Resize.
/// </summary>
IDimension _widthMeas = null;
struct LayoutElements
{
public IFlowElement Elem;
public eHFloat Float;
public LayoutElements(IFlowElement elem, eHFloat flo = eHFloat.None)
{
    Float = flo;
    Elem = elem;
}
}
List<LayoutElements> _elements = new List<LayoutElements>();
/// <summary>
/// Renderable blocks in layout order with X/Y relative to the document origin; replaced on every
/// Rebuild and never contains spacers.
/// </summary>
List<IFlowBlock> _toRender;
public event Action evResized;
bool _dirty = true;
/// <summary>
/// Maps each placed block to the anchor that was open when it was placed; GetAnchorUnder searches
/// it.
/// </summary>
Dictionary<GameLib.IFlowBlock, GameLib.doc.Anchor> _anchors = new Dictionary<GameLib.IFlowBlock, GameLib.doc.Anchor>();

public FlowDocument() { }

public FlowDocument(int w, float scale) 
{
    _w = w;
    _scale = scale;
}

/// <summary>
/// Subscribing to both the measurement and screen scale events keeps the layout in step; the
/// argument must implement IDimension or the cast throws.
/// </summary>
public FlowDocument(IMeasurement width)
{
    _widthMeas = (IDimension)width;
    _w = width.PixelValue;
    _widthMeas.evMeasureChanged += Width_evMeasureChanged;
    GScreen.evScale.Subscribe(this);
    _scale = GScreen.Scale;
    
}

public void GScreen_OnScale(float prev, float next)
{
    _scale = next;
    Rebuild();
}

/// <summary>
/// Ignores notifications that leave the pixel width unchanged, so no redundant layout runs.
/// </summary>
void Width_evMeasureChanged(int pixelValue)
{
    if (_widthMeas.PixelValue == _w) return;
    _w = _widthMeas.PixelValue;
    Rebuild();
}

/// <summary>
/// Widths under 5 pixels and an unchanged width and scale are ignored. Detaching the measurement
/// matters because Rebuild otherwise reloads _w from Width and would discard the fixed width.
/// </summary>
public void Resize(int w, float scale) 
{
    if (w < 5) return;
    if (w == _w && _scale == scale) return;
    if (_widthMeas != null)
    {
        _widthMeas.evMeasureChanged -= Width_evMeasureChanged;
        _widthMeas = null;
    }
    _w = w;
    _scale = scale;
    Rebuild();
}

public int H
{
    get
    {
        return _h;
    }
    
}

public int W 
{
    get
    {
        return _w;
    }
}

/// <summary>
/// The value must not be null. The old measurement is unsubscribed first, so it can no longer
/// trigger layouts after being replaced.
/// </summary>
public IMeasurement Width
{
    get { return _widthMeas; }
    set
    {
        if (_widthMeas != null) _widthMeas.evMeasureChanged -= Width_evMeasureChanged;
        _widthMeas = (IDimension)value;
        _widthMeas.evMeasureChanged += Width_evMeasureChanged;
        if (_w != _widthMeas.PixelValue)
        {
            _w = _widthMeas.PixelValue;
            Rebuild();
        }
    }
}

public IMeasurement Height
{
    get { return _heightMeas; }
}

/// <summary>
/// Initialize runs at add time so the element can bind to this document; layout waits for the next
/// dirty check.
/// </summary>
public void Add(IFlowElement elem, eHFloat flo = eHFloat.None) 
{
    _elements.Add(new LayoutElements(elem, flo));
    elem.Initialize(this);
    _dirty = true;
}

public void DoneAdding()
{
    _dirty = true;
    // Clearing the cached step count makes IncrementalDrawSteps recount from the render list on
    // its next call.
    _incrementalDrawSteps = null;
}

public void FlagDirty()
{
    _dirty = true;
    _incrementalDrawSteps = null;
}

public void LayoutNow()
{
    Rebuild();
}

public void LayoutIfDirty() 
{
    if (_dirty)
    {
        Rebuild();
    }
}

public void Empty()
{
    _elements.Clear();
    FlagDirty();
}

public bool Dirty
{
    get { return _dirty; }
}

/// <summary>
/// Rebuild: anchors are markers that open or close the anchor applied to the following blocks and
/// produce no blocks themselves. x is the pen position on the current line, y the top of that line,
/// and lineheight the tallest inline block on it.
/// </summary>
void Rebuild()
{
    int x = 0, y = 0, lineheight = 0;
    if (Width != null) _w = Width.PixelValue;
    
    _toRender = new List<IFlowBlock>();
    _anchors.Clear();

    List<IFlowBlock> line = new List<IFlowBlock>();
    FloatBlock left = new FloatBlock(), right = new FloatBlock();
    GameLib.doc.Anchor CurrAnchor = null;

    // Go through each element and compute layout
    foreach (var elem in _elements)
    {
        if (elem.Elem is GameLib.doc.Anchor)
        {
            var anchor = elem.Elem as GameLib.doc.Anchor;
            if (anchor is GameLib.doc.EndAnchor)
                CurrAnchor = null;
            else
                CurrAnchor = anchor;
            continue;
        }

        // Every path through Advance returns true, so this loop places each block in one call.
        foreach (var block in elem.Elem.SubPieces())
        {
            while (!Advance(ref x, ref y, ref lineheight, block, elem.Float, line, left, right, CurrAnchor));
        }
    }


    // Clean up final lines
    CleanUp(ref y, ref lineheight, line, left, right);


    _dirty = false;
    // Raised after every layout, so subscribers read the new W and H.
    if (evResized != null) evResized();
}

/// <summary>
/// Places one block and returns true. Example: with _w 100 and x 70 there are 30 pixels of space; a
/// 40-pixel block is split if its first piece fits in 30, and otherwise it wraps to a new line.
/// </summary>
private bool Advance(ref int x, ref int y, ref int lineheight, IFlowBlock block, eHFloat flo, List<IFlowBlock> line, FloatBlock left, FloatBlock right, GameLib.doc.Anchor currAnchor)
{
    // A right float with height still carried over narrows the line; once the carryover runs out,
    // the float is cleared.
    int space = _w - x;
    if (right.CarryoverH > 0)
        space -= right.W;
    else
        right.Clear();


    //Calculate the size of the block with the space remaining.
    block.Size(_w, space, _scale);

    // If it doesn't fit on this line and we can split it, try that.
    if (block.W > space && block.CanSplit(_w))
    {
        // The first piece is re-sized against the remaining space. If it fits, every piece is
        // advanced on its own, so later pieces can wrap or split again.
        var pieces = block.Split(_w).ToList();     
        pieces[0].Size(_w, space, _scale);

        //Only if the split piece fits at all on the line, otherwise go on to normal line wrapping.
        if (pieces[0].W <= space)
        {
            foreach (var piece in pieces)
                Advance(ref x, ref y, ref lineheight, piece, flo, line, left, right, currAnchor);
            return true;
        }
    }

    // Update the anchors.
    if (currAnchor != null)
    {
        // Placing the same block again just overwrites its entry.
        _anchors[block] = currAnchor;
    }

    // If it doesn't fit like this, start a new line.  (As long as we've already advanced beyond one element).
    if (block.W >= space && x > 0)
    {
        left.Lock();
        right.Lock();
        line.Clear();

        y += lineheight;
        // Floats lose the finished line's height from their carryover. Example: a 50-tall left
        // float after a 20-tall line has 30 left, so the next line starts at x = left.W.
        left.CarryoverH -= lineheight;
        right.CarryoverH -= lineheight;
        if (left.CarryoverH > 0)
        {
            x = left.W;
            // A non-spacer that cannot fit beside the left float drops below the whole float, and
            // the float is cleared.
            if (_w - x <= block.W && !block.IsSpacer)
            {
                x = 0;
                y += left.CarryoverH;
                left.Clear();
            }
        }
        else
        {
            x = 0;
            left.Clear();
        }
            
        lineheight = 0;
        // A spacer that forces a wrap is consumed, so spaces and line breaks never open a new
        // line.
        if (block.IsSpacer)
            return true;
        return Advance(ref x, ref y, ref lineheight, block, flo, line, left, right, currAnchor);
    }

    // Regular paragraph, advance normally.
    if (flo == eHFloat.None)
    {
        // Inline content locks both floats, so a later float on a locked side triggers the
        // clearing branch below and starts a new band.
        left.Lock();
        right.Lock();
        block.X = x;
        block.Y = y;
        if (block.H > lineheight) lineheight = block.H;
        line.Add(block);
        x += block.W;
    }
    else
    {
        // Clearing
        if (flo == eHFloat.Clear || (flo == eHFloat.Left && left.Locked) || (flo == eHFloat.Right && right.Locked))
        {
            // CleanUp moves y below the line and any floats, so the new float starts on a fresh
            // band at x 0.
            CleanUp(ref y, ref lineheight, line, left, right);
            x = 0;
        }

        // Go-left floater
        if (flo == eHFloat.Left)
        {
            block.X = left.W;
            block.Y = y;
            foreach (var b in line)
            {
                // Inline blocks already on this line shift right to make room for the new left
                // float.
                b.X += block.W;
            }
            left.Add(block);
            x += block.W;
        }
        // Right floater
        else if (flo == eHFloat.Right)
        {
            block.Y = y;
            // Right floats stack leftward from the right edge; right.W holds the width of the
            // floats already there.
            block.X = _w - right.W - block.W;
            right.Add(block);
        }
    }

    if (!block.IsSpacer)
        _toRender.Add(block);
    return true;
}

void CleanUp(ref int y, ref int lineheight, List<IFlowBlock> line, FloatBlock left, FloatBlock right)
{
    left.Lock();
    right.Lock();
    // y moves past the tallest of the line and both float carryovers. Clearing floats call this
    // mid-layout, so _h is set several times and the final call decides it.
    y += Math.Max(lineheight, Math.Max(left.CarryoverH, right.CarryoverH));

    // Figure out actual height
    _h = y;
    _heightMeas.Update(_h);


    lineheight = 0;
    left.Clear();
    right.Clear();
    line.Clear();
}

/// <summary>
/// W is the summed width of the floats and H the tallest of them; CarryoverH is the height still to
/// skip on later lines and is clamped at zero.
/// </summary>
class FloatBlock
{
    public List<IFlowBlock> Blocks = new List<IFlowBlock>();
    public int W, H;
    int _carryoverH;
    public int CarryoverH
    {
        get
        {
            return _carryoverH;
        }
        set
        {
            _carryoverH = Math.Max(0, value);
        }
    }
    public bool Locked;

    public void Add(IFlowBlock block)
    {
        Blocks.Add(block);
        W += block.W;
        if (block.H > H) H = block.H;
    }

    public void Clear()
    {
        Blocks.Clear();
        W = 0;
        H = 0;
        Locked = false;
        CarryoverH = 0;
    }

    /// <summary>
    /// Only the first Lock after a Clear copies H into CarryoverH, so later locks don't undo the
    /// reductions made as lines finish.
    /// </summary>
    public void Lock()
    {
        if (Locked) return;
        Locked = true;
        CarryoverH = H;
    }


}

public void Draw(int x, int y) 
{
    if (_dirty)
        Rebuild();

    foreach (var elem in _toRender)
    {
        if (Debug)
        {
            Color clr = Color.Purple;
            if (elem is IFlowBlock.LineBreak)
                clr = Color.DarkGreen;
            else if (elem is IFlowBlock.SubDoc)
                clr = Color.Yellow;
            GScreen.DrawBorder(x + elem.X, y + elem.Y, elem.W, elem.H, clr, 1);
                
        }
        elem.Draw(x, y);
    }
        
    
}

/// <summary>
/// Reveals the first idx characters across blocks in order. Example: blocks of 5 and 3 characters
/// with idx 6 draw the first in full and 1 character of the second, then stop.
/// </summary>
public void DrawIncremental(int x, int y, int idx)
{
    if (_dirty)
        Rebuild();
    int drawn = 0;
    // Draw each layout element according to what index we're at.
    for (int i = 0; i < _toRender.Count; i++)
    {
        var elem = _toRender[i];

        if (Debug)
        {
            Color clr = Color.Purple;
            if (elem is IFlowBlock.LineBreak)
                clr = Color.DarkGreen;
            else if (elem is IFlowBlock.SubDoc)
                clr = Color.Yellow;
            GScreen.DrawBorder(x + elem.X, y + elem.Y, elem.W, elem.H, clr, 1);

        }


        int elemSize = elem.CharacterCount();
        int drawChars = Math.Min(idx - drawn, elemSize);
        elem.DrawIncremental(x, y, drawChars);
        drawn += elemSize;
        if (drawn >= idx)
            break;
    }
}

/// <summary>
/// Cached total of CharacterCount over the render list; null means it will be recounted. Rebuild
/// does not reset it, but DoneAdding, FlagDirty and Empty do.
/// </summary>
int? _incrementalDrawSteps;
public int IncrementalDrawSteps()
{
    if (_incrementalDrawSteps != null)
        return (int)_incrementalDrawSteps;

    int count = 0;
    foreach (var elem in _toRender)
    {
        count += elem.CharacterCount();
    }
    _incrementalDrawSteps = count;
    return (int)_incrementalDrawSteps;
}



public GameLib.doc.Anchor GetAnchorUnder(int relx, int rely)
{
    LayoutIfDirty();
    foreach (var anchor in _anchors)
    {
        var block = anchor.Key;
        // Strict comparisons make a point on a block's border miss it; the first match in
        // dictionary enumeration wins.
        if (relx > block.X && relx < block.X + block.W && rely > block.Y && rely < block.Y + block.H)
        {
            return anchor.Value;
        }
    }
    return null;
}

public string GetTooltipUnder(int relx, int rely)
{
    var anc = GetAnchorUnder(relx, rely);
    if (anc is GameLib.doc.TooltipAnchor)
    {
        return ((GameLib.doc.TooltipAnchor)anc).Tooltip;
    }

    // Returns an empty string when no anchor lies under the point or the anchor is not a
    // TooltipAnchor.
    return "";
}

    public IEnumerable<Tuple<Rectangle, string>> IterGlyphLocations(int x = 0, int y = 0)
{
    LayoutIfDirty();
    foreach (var elem in _toRender)
    {
        if (elem is GameLib.IFlowBlock.Glyph)
        {
            // Each glyph rectangle is offset by x, y and paired with the glyph's symbol.
            yield return new Tuple<Rectangle, string>(new Rectangle(elem.X + x, elem.Y + y, elem.W, elem.H), ((IFlowBlock.Glyph)elem)._symbol);
                
        }
    }
}

public string GetGlyphUnder(int relX, int relY)
{
    foreach (var t in IterGlyphLocations())
    {
        // Uses document-origin coordinates; Rectangle.Contains includes the left and top edges but
        // not the right and bottom ones.
        if (t.Item1.Contains(relX, relY))
        {
            return t.Item2;
        }
    }
    return "";
}


}
}

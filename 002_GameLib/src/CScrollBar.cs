/*
 * A fading scroll thumb on a track W or H pixels long that stands for content ScrollMax pixels
 * long. CurrentScroll runs from 0 to ScrollMax minus the track length, and evScroll reports the
 * new and previous value on each change. GetScroller gives the thumb's size and offset, and
 * drawing, hit-testing and dragging all use it. A drag starts when the mouse goes down over the
 * thumb, moves the thumb by the mouse delta and converts the thumb offset back into a scroll
 * value. Opacity slides toward a goal set by FadeIn and FadeOut, and the bar hides itself once
 * fully faded.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameLib {
    public class CScrollBar : IInteractiveControl, IThemed {
        private bool _isHorizontal;
        private int _scrollMax;
        private int _currentScroll;
        public event ScrollEvent evScroll;

        public delegate void ScrollEvent(CScrollBar scrollbar, int scroll, int prevScroll);

        public Color SliderColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Color HoverColor = new Color(1f, 1f, 1f, 0.5f);

        private const int PAD = 1;

        private bool _mouseOverBar;
        private bool _dragging;
        float Opacity;
        float _opacityGoal;

        public CScrollBar(IControlContainer iface, bool IsHorizontal = false) :
            base(iface) {
            _isHorizontal = IsHorizontal;
        }

        public override void onLayoutChildren() {
            // Re-clamps the scroll position to the new track size after layout; evScroll fires
            // only if the value changes.
            ScrollRelative(0);
        }

        public int CurrentScroll {
            get { return _currentScroll; }
            set {
                // No clamping happens here; ScrollTo and ScrollRelative apply the
                // 0..(ScrollMax-track) range.
                if (_currentScroll != value) {
                    var prevscroll = _currentScroll;
                    _currentScroll = value;
                    if (evScroll != null)
                        evScroll(this, _currentScroll, prevscroll);
                }
            }
        }

        public int ScrollMax {
            get { return _scrollMax; }
            set {
                _scrollMax = value;
                // Re-clamps the current scroll to the new content length.
                ScrollRelative(0);
            }
        }

        public override bool onUpdate() {
            _mouseOverBar = IsMouseOverScroller();
            // A drag can begin only while the bar is visible.
            if (!_dragging && Visible) {
                if (_mouseOverBar && GMouse.down()) {
                    _dragging = true;
                }
            }
            else if (_dragging) {
                if (!GMouse.pressed()) {
                    _dragging = false;
                }
                else {
                    FadeIn();
                    int top, maxdim;
                    GetScroller(out top, out maxdim);
                    // A thumb filling the whole track means there is nothing to scroll, so the
                    // drag is ignored.
                    if (maxdim != MaxParDim) {
                        int position = top;
                        if (_isHorizontal) position += GMouse.dx;
                        else position += GMouse.dy;

                        if (position < 0)
                            position = 0;
                        if (position + maxdim > MaxParDim)
                            position = MaxParDim - maxdim;

                        // Inverse of the thumb placement: with ScrollMax 1000, track 200, thumb 40
                        // and position 80, the scroll is 800*80/160=400.
                        int newscroll = (int)Math.Round((1f * (ScrollMax - MaxParDim) * position / (MaxParDim - maxdim)));
                        CurrentScroll = newscroll;
                    }
                }
            }

            if (_mouseover) {
                FadeIn();
            }
            // Snaps to the goal within 0.01 so the fade ends exactly at 0 or 1.
            if (Math.Abs(Opacity - _opacityGoal) < .01)
                Opacity = _opacityGoal;
            else
                Opacity = math.Slide(Opacity, _opacityGoal, 1, 20);

            // Hiding at zero opacity also stops new drags from starting until FadeIn shows the bar
            // again.
            if (Opacity == 0)
                Visible = false;

            return base.onUpdate();
        }

        private int MaxParDim
        {
            get {
                if (_isHorizontal)
                    return W;
                return H;
            }
        }

        public bool IsDragging { get { return _dragging; } }

        public void ScrollRelative(int amount) {
            ScrollTo(CurrentScroll + amount);
        }

        public void ScrollTo(int val) {
            // Upper bound never drops below zero, so content shorter than the track always yields
            // scroll 0.
            this.CurrentScroll = math.Clamp(val, 0, Math.Max(ScrollMax - MaxParDim, 0));
        }

        public void FadeIn() {
            int top, maxdim;
            GetScroller(out top, out maxdim);
            if (maxdim != MaxParDim) {
                Visible = true;
                _opacityGoal = 1;
            }
        }

        public void FadeOut() {
            // Fading is skipped while dragging or hovered, and when already fading out.
            if (_dragging || _mouseover || _opacityGoal == 0) return;
            _opacityGoal = 0;
        }

        private bool IsMouseOverScroller() {
            var mx = GMouse.x - X;
            var my = GMouse.y - Y;
            int top, maxdim;
            GetScroller(out top, out maxdim);
            if (_isHorizontal)
                return mx > top && mx < (top + maxdim) && my > PAD && my < H-PAD;
            return mx > PAD && mx < W - PAD && my > top && my < (top + maxdim);
        }

        private void GetScroller(out int top, out int maxDim) {
            // No content gives a thumb as long as the track, and negative content gives zero,
            // which the minimum below raises to 6.
            if (ScrollMax == 0) {
                maxDim = MaxParDim;
            }
            else if (ScrollMax < 0) {
                maxDim = 0;
            }
            else {
                // Thumb length is proportional to the visible share: a 200-pixel track over 1000
                // pixels of content gives 200*200/1000=40.
                maxDim = (MaxParDim * MaxParDim) / ScrollMax;
            }

            if (maxDim > MaxParDim) maxDim = MaxParDim;
            // A minimum of 6 pixels keeps the thumb grabbable for very long content.
            if (maxDim < 6) maxDim = 6;
            // Offset maps scroll into the free track; continuing the example, scroll 400 gives
            // (200-40)*400/800=80. The guard avoids dividing by zero when the content equals the
            // track.
            if (ScrollMax != MaxParDim)
                top = (MaxParDim - maxDim) * CurrentScroll / (ScrollMax - MaxParDim);
            else top = 0;
            if (top < 0) top = 0;
        }

        public override void onDraw() {
            int top, limit;
            GetScroller(out top, out limit);
            int x, y, w, h;
            if (_isHorizontal) {
                x = X + top;
                y = Y;
                w = limit;
                h = H;
            } else {
                x = X;
                y = Y + top;
                w = W;
                h = limit;
            }

            // The hover color fills the whole thumb area behind the slider while hovered or
            // dragged.
            if (_mouseOverBar || _dragging) {
                GScreen.DrawRect(x, y, w, h, HoverColor * Opacity);
            }
            // The slider is inset by PAD on every side, and both colors are scaled by the current
            // opacity.
            GScreen.DrawRect(x + PAD, y + PAD, w - PAD*2, h - PAD*2, SliderColor * Opacity);
        }

        public void ApplyTheme(ref OTheme theme) {
            // The slider color is the theme's scroll-bar color blended toward black through
            // math.Fade, and the hover color is the plain theme color.
            SliderColor = math.Fade(theme.ScrollBar, Color.Black, 5, 10);
            HoverColor = theme.ScrollBar;
        }
    }
}

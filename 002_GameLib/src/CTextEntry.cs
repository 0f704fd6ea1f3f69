/*
 * Implements a single-line editable text field. Keyboard, mouse, drag and clipboard input all edit
 * the text and move a cursor index plus a selection anchor. Every assignment to the _text property
 * reruns validation and raises change events. Drawing is split: onRender paints the selection
 * highlight and text into an off-screen target only when the view is dirty or the target size
 * changes, while onDraw draws the background, border, that cached image and the blinking cursor
 * every frame. A horizontal pixel offset scrolls the text so the cursor stays inside the box.
 */
#region Using Directives

using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion


namespace GameLib
{
	public class CTextEntry : IInteractiveControl, IFocusable, IValidate, IThemed, IDraggable, IHandleClipboard, IGetKeyboardEvents
	{
		public delegate FormManager.eValidStatus ValidateHandler(string text, ref List<ValidationError> errors);

		public static string ALPHABET_LOWER = "abcdefghijklmnopqrstuvwxyz";
		public static string ALPHABET_UPPER = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		public static string ALPHABET = ALPHABET_LOWER + ALPHABET_UPPER;
		public static string WORDS = ALPHABET+" ";
		public static string NUMBERS = "0123456789";
		/// <summary>
		/// Characters that end a word, for word moves and double-click selection.
		/// </summary>
		const string NOT_A_WORD = " -,.()[]{};:";
		public static string COMMON_CHARS = ".,;:'\"()!?/$%&*-";


		#region Variables

		protected string _internalText = null;		// only accessible via _text so that all changes automatically update the validity
		public    IMeasurement Padding = 3;

		protected ScaledFont _font = null;
		protected bool _hasFocus = false;
		/// <summary>
		/// Cursor position as a character index from 0 to the text length; the cursor sits before
		/// the character at this index.
		/// </summary>
		private   int  _cursorIdx = 0;
		/// <summary>
		/// Selection anchor. When it equals the cursor index nothing is selected; otherwise the
		/// selection spans the two, in either order.
		/// </summary>
		private   int  _selectionStart = 0;
		/// <summary>
		/// Horizontal scroll in pixels. It is subtracted from text positions when drawing and added
		/// back when hit-testing mouse positions.
		/// </summary>
		private   int _visualOffX = 0;

		private	  ORenderTarget _render = null;
		/// <summary>
		/// Set by edits, focus changes and validation changes so that onRender repaints the cached
		/// target; onRender clears it after each repaint.
		/// </summary>
		private   bool _viewDirty = true;

		public	 bool SelectAllOnClick = false;
		/// <summary>
		/// When non-empty, only characters contained in this string survive typing and pasting; an
		/// empty string lets every character through.
		/// </summary>
		public   string FilterAvailableCharacters = "";

		public ConfigColor clrText;
		public ConfigColor clrCursor;
		public ConfigColor clrHighlight;
		public ConfigColor clrBackground;
		public ConfigColor clrBorder;

		private IAnimation _aBlink = null;
		private bool _cursorBlinking = false;

		private FormManager _formManager = null;

		/// <summary>
		/// Stays false until a drag reaches a different character than where it began, so small
		/// pointer movement during a click does not start a selection.
		/// </summary>
		private bool _dragDebounced = false;

		
		protected FormManager.eValidStatus _valid = FormManager.eValidStatus.Valid;
		public	  ValidateHandler _hookIsValid = null;

		#endregion


		public CTextEntry(IControlContainer iface, ScaledFont font, string text="") : base(iface)
		{
			_font = font;
			// The assignment goes through the _text property, so validation runs and change events
			// can fire during construction.
			_text = text;
			_render = new ORenderTarget(iface);
		}


		public void SetText(string text)
		{
			_text = text;
			_viewDirty = true;
			
			// Clamping the cursor and anchor keeps later Substring calls inside the new, possibly
			// shorter text. The scroll is then reset and recomputed from the cursor.
			if (_cursorIdx > _text.Length)
				_cursorIdx = _text.Length;
			if (_selectionStart > _text.Length)
				_selectionStart = _text.Length;
			_visualOffX = 0;
			EnsureCursorVisible();
		}

		public override void Initialize()
		{
			base.Initialize();
			SizeForText();
		}


		public override void onScaleChange(float prevScale, float newScale)
		{
			SizeForText();
		}


		public void SizeForText()
		{
			// Height is measured from a sample holding tall capitals and descenders, plus padding
			// above and below, so it follows the font and the scale.
			H = _font.Measure("ATgqy").Y + Padding.PixelValue*2;
		}


		public override bool onLeftClick(int mx, int my)
		{
			bool hadFocus = _hasFocus;
			// When the form manager refuses focus, the click is still reported as handled, but the
			// cursor and selection stay as they are.
			if (!hadFocus)
			{
				if (_formManager != null && !_formManager.TrySetFocus(this))
					return true;
			}

			// Only the click that gives focus selects everything. Later clicks place the cursor,
			// and extend the selection while Shift is held.
			if (!hadFocus && SelectAllOnClick)
			{
				SelectAll();
			}
			else
			{
				int idx = GetPositionUnderCursor(mx);
				bool selecting = GKeyboard.HoldingAny(Keys.LeftShift, Keys.RightShift);
				MoveCursorTo(idx, selecting);
			}

			return base.onLeftClick(mx, my);
		}


		public void SelectAll()
		{
			MoveCursorTo(_text.Length, false);
			_selectionStart = 0;
		}


		public override bool onDoubleClick(int mx, int my)
		{
			if (!_hasFocus)
			{
				if (_formManager != null && !_formManager.TrySetFocus(this))
					return true;
			}

			int idx = GetPositionUnderCursor(mx);
			int wordLeft = idx, wordRight = idx;
			// The selection grows left and right from the clicked index until it meets a
			// NOT_A_WORD character or an end of the text. For example, clicking at index 5 in "foo
			// bar" selects 4 to 7, which is "bar".
			while (wordLeft > 0 && !NOT_A_WORD.Contains(_text[wordLeft-1].ToString()))
				wordLeft--;
			while (wordRight < _text.Length && !NOT_A_WORD.Contains(_text[wordRight].ToString()))
				wordRight++;
			_selectionStart = wordLeft;
			MoveCursorTo(wordRight, true);
			return base.onDoubleClick(mx, my);
		}


		public int GetPositionUnderCursor(int mx)
		{
			// The screen x is converted into text-local pixels, including the scroll. Growing
			// prefixes are measured until one reaches that point, and util.CloserTo picks the
			// boundary before or after that character. A point past the end of the text gives the
			// text length.
			int lx = mx - X + _visualOffX;

			int pos = 0;
			bool handled = false;
			int prev_len = 0;

			for (int i = 1; i <= _text.Length; i++)
			{
				int width = _font.Measure(_text.Substring(0, i)).X;
				
				if (lx <= width)
				{
					pos = util.CloserTo(prev_len, width, lx) ? i : i-1;
					handled = true;
					break;
				}

				prev_len = width;
			}

			if (!handled)
				pos = _text.Length;

			return pos;
		}


		public bool PreemptTextInput()
		{
			return false;
		}


		public bool TryHandleTextInput(string text, bool ctl, bool alt, bool shift)
		{
			// Tabs and newlines are dropped to keep a single line. When nothing is left, the
			// keyboard state is read instead for the editing and navigation keys below.
			string filtered_text = text.Replace("\t", "").Replace("\n", "");

			if (filtered_text != "")
			{
				if (SelectingText)
					DeleteSelection();

				InsertTextAtCursor(filtered_text);
			}
			else
			{
				// Backspace and Delete first remove any selection. Otherwise they remove one
				// letter, or a whole word while Control is held.
				if (GKeyboard.PressRepeat(Keys.Back, 5))
				{
					if (SelectingText)
						DeleteSelection();
					else
						Delete(eDir.Left);
				}
				else if (GKeyboard.PressRepeat(Keys.Delete, 5))
				{
					if (SelectingText)
						DeleteSelection();
					else
						Delete(eDir.Right);
				}
				else if (GKeyboard.PressRepeat(Keys.Left, 5))
				{
					MoveCursor(eDir.Left);
				}
				else if (GKeyboard.PressRepeat(Keys.Right, 5))
				{
					MoveCursor(eDir.Right);
				}
				else if (GKeyboard.PressAny(Keys.Up, Keys.Home))
				{
					MoveCursor(eDir.Left, eMoveDistance.Line);
				}
				else if (GKeyboard.PressAny(Keys.Down, Keys.End))
				{
					MoveCursor(eDir.Right, eMoveDistance.Line);
				}
			}

			// Returns true in every case, so the input counts as consumed even when nothing
			// changed.
			return true;
		}


		public override GMouse.eMouseIcon MouseIcon
		{
			get
			{
				if (!Enabled)
					return GMouse.eMouseIcon.Disabled;
				return GMouse.eMouseIcon.Text;
			}
		}


		public void MoveCursorToEnd()
		{
			// Passing selecting as false means a held Shift does not turn this into a selection.
			MoveCursor(eDir.Right, eMoveDistance.Line, false);
		}



		#region Keyboard logic
		enum eDir
		{
			Left,
			Right
		}

		enum eMoveDistance
		{
			Letter,
			Word,
			Line
		}




		private bool SelectingText
		{
			get { return (_cursorIdx != _selectionStart); }
		}

		private void MoveCursor(eDir dir)
		{
			if (GKeyboard.HoldingAny(Keys.LeftControl, Keys.RightControl))
				MoveCursor(dir, eMoveDistance.Word);
			else
				MoveCursor(dir, eMoveDistance.Letter);
		}


		private void MoveCursor(eDir dir, eMoveDistance dist)
		{
			bool selecting = GKeyboard.HoldingAny(Keys.LeftShift, Keys.RightShift);
			MoveCursor(dir, dist, selecting);
		}


		private void MoveCursor(eDir dir, eMoveDistance dist, bool selecting)
		{
			MoveCursorTo(Scan(_text, _cursorIdx, dir, dist), selecting);
		}


		private void MoveCursorTo(int idx, bool selecting)
		{
			// The index is clamped into 0 to the text length; for example, 9 on "abc" becomes 3.
			// When not selecting, the anchor follows the cursor, which clears the selection.
			if (_text == "")
				idx = 0;
			else if (idx > _text.Length)
				idx = _text.Length;
			else if (idx < 0)
				idx = 0;

			_cursorIdx = idx;

			if (!selecting)
				_selectionStart = _cursorIdx;

			EnsureCursorVisible();
			_viewDirty = true;
			ResetBlinkAnim();
		}


		private void EnsureCursorVisible()
		{
			// The cursor's pixel x is measured within the text. If it falls left of the padding,
			// the view scrolls so the cursor sits at the padding. If it falls right of W minus the
			// padding, the view scrolls past it. For example, with pad 3, W 100, the cursor at 150
			// and offset 0: 150 is more than 97, so the offset becomes 150 - 100 + 6 = 56.
			int pos = _font.Measure(_text.Substring(0, _cursorIdx)).X;
			int pad = Padding.PixelValue;
			
			if (pos - _visualOffX < pad)
			{
				_visualOffX = pos - pad;
			}
			else if (pos - _visualOffX > W - pad)
			{
				_visualOffX = pos - W + pad*2;
			}
		}


		private void DeleteSelection()
		{
			int left, right;
			GetSelectionRange(out left, out right);
			
			// The sorted range is removed, then the cursor and anchor both collapse at its left
			// edge.
			_text = _text.Remove(left, right-left);
			MoveCursorTo(left, false);
			_selectionStart = _cursorIdx;
		}


		private void Delete(eDir dir)
		{
			if (GKeyboard.HoldingAny(Keys.LeftControl, Keys.RightControl))
				Delete(dir, eMoveDistance.Word);
			else
				Delete(dir, eMoveDistance.Letter);
		}


		private void Delete(eDir dir, eMoveDistance dist)
		{
			// Scan gives the other end of the span, and sorting the pair lets one Remove call
			// serve both directions. For example, with the cursor at 5, deleting a letter to the
			// left removes the range 4 to 5.
			int start = _cursorIdx;
			int end   = Scan(_text, start, dir, dist);
			SortPair(ref start, ref end);
			_text = _text.Remove(start, end-start);
			MoveCursorTo(start, false);
			_selectionStart = _cursorIdx;
		}
		

		private void InsertTextAtCursor(string newText)
		{
			string filteredText;

			// Each character is checked against FilterAvailableCharacters. If none pass, the text
			// and cursor are left unchanged.
			if (FilterAvailableCharacters == "")
			{
				filteredText = newText;
			}
			else
			{
				filteredText = "";
				foreach (char chr in newText)
				{
					if (FilterAvailableCharacters.Contains(chr.ToString()))
						filteredText += chr;
				}
			}

			if (filteredText == "")
				return;

			// Text at or past the end is appended. Otherwise it is inserted at the cursor, the
			// cursor moves past it, and the selection collapses there. The _text setter marks the
			// view for repaint.
			if (_cursorIdx >= _text.Length)
				_text += filteredText;
			else
				_text = _text.Insert(_cursorIdx, filteredText);
			_cursorIdx += filteredText.Length;
			_selectionStart = _cursorIdx;
			EnsureCursorVisible();
		}
		#endregion



		#region Text
		public string RawText
		{
			get { return _text; }
		}

		public event Action<string> evTextChanged;

		/// <summary>
		/// Every write to the text goes through this setter. It reruns IsValid and raises
		/// evValidationChanged on each assignment, even an unchanged one. It raises evTextChanged
		/// only when the value actually differs.
		/// </summary>
		protected string _text
		{
			get { return _internalText; }
			set
			{
				bool changed = (_internalText != value);
				_viewDirty = changed;
				_internalText = value;

				List<ValidationError> errs;
				FormManager.eValidStatus valid = IsValid(out errs);
				if (valid == FormManager.eValidStatus.Error || valid == FormManager.eValidStatus.Warning)
				{
					if (evValidationChanged != null)
						evValidationChanged(this, FormManager.eValidStatus.Warning);
				}
				else
				{
					if (evValidationChanged != null)
						evValidationChanged(this, FormManager.eValidStatus.Valid);
				}

				if (changed)
				{
					if (evTextChanged != null)
						evTextChanged(_internalText);
				}
			}
		}



		/// <summary>
		/// Returns the index reached from idx by one step of the given size. A letter step or line
		/// jump that cannot move returns idx unchanged.
		/// </summary>
		private int Scan(string text, int idx, eDir dir, eMoveDistance dist)
		{
			switch (dist)
			{
				case eMoveDistance.Letter:
					if (dir == eDir.Left && idx > 0)
						return idx - 1;
					else if (dir == eDir.Right && idx < text.Length)
						return idx + 1;
					break;
				case eMoveDistance.Word:
					// Word scans step the index and inspect the character being crossed: the one
					// before the new index when going left, and the one before it when going
					// right. Separators are skipped until a word character is seen, and the scan
					// then stops one step past the next separator or at an end. For example, in
					// "ab cd" a right scan from 0 gives 3, and a left scan from 5 gives 2.
					int sc_delta = (dir == eDir.Left) ? -1 : 1;
					int ch_delta = (dir == eDir.Left) ? 0 : -1;

					bool wordFound = false;
					for (int i = 0; i < text.Length; i++)
					{
						if (idx+sc_delta < 0 || idx+sc_delta > text.Length)
							break;

						idx += sc_delta;
						int chr_idx = idx + ch_delta;
						if (chr_idx < 0 || chr_idx >= text.Length)
							break;

						string chr = text[chr_idx].ToString();
						bool char_is_a_word = !NOT_A_WORD.Contains(chr);

						if (wordFound && !char_is_a_word)
							break;
				
						if (!wordFound && char_is_a_word)
							wordFound = true;
					}

					break;
				case eMoveDistance.Line:
					if (dir == eDir.Left)
						return 0;
					else if (dir == eDir.Right)
						return text.Length;
					break;
			}
			return idx;
		}
		#endregion



		#region Rendering
		public override void onRender()
		{
			// Nothing is drawn for an empty size. When AssertSize returns true and the view is
			// clean, the existing cached image is kept.
			if (W <= 0 || H <= 0)
				return;

			if (_render.AssertSize(W, H) && !_viewDirty)
				return;

			using (GScreen.RenderTargetBlock(_render))
			using (GScreen.DrawBlock())
			{
				GScreen.Clear(Color.Transparent);

				// highlight
				if (_cursorIdx != _selectionStart && _hasFocus)
				{
					int left, right;
					GetSelectionRange(out left, out right);

					int lPix = _font.Measure(_text.Substring(0, left)).X + Padding.PixelValue;
					int rPix;

					rPix = _font.Measure(_text.Substring(0, right)).X + Padding.PixelValue;

					// Coordinates are local to the render target: prefix widths plus padding,
					// shifted left by the scroll.
					GScreen.DrawRect(lPix - _visualOffX, Padding.PixelValue, rPix - lPix, H - Padding.PixelValue*2, clrHighlight);
				}

				// text
				GScreen.DrawString(_font, _text, -_visualOffX+Padding.PixelValue, Padding.PixelValue, clrText);
			}

			_viewDirty = false;
		}


		public override void onDraw()
		{
			Color borderClr;

			if (_hasFocus && _formManager != null)
				borderClr = _formManager.FocusColor;
			else
				borderClr = clrBorder;

			Color backClr;
			if (_valid == FormManager.eValidStatus.Valid)
				backClr = clrBackground;
			else
				backClr = _formManager.GetValidationHighlightColor(_valid);

			GScreen.DrawRect(X, Y, W, H, backClr, borderClr);
			GScreen.Draw(_render, X, Y);

			// The cursor is drawn every frame rather than into the cached target, so blinking
			// never forces a repaint of the text. It sits at the scroll-adjusted width of the text
			// before the cursor and is one scaled pixel plus one wide.
			if (_hasFocus && !_cursorBlinking)
				GScreen.DrawRect(X - _visualOffX + _font.Measure(_text.Substring(0, _cursorIdx)).X + Padding.PixelValue, Y+Padding.PixelValue, (int)GScreen.Scale+1, H-Padding.PixelValue*2, clrCursor);
		}

		

		private void GetSelectionRange(out int left, out int right)
		{
			left  = _selectionStart;
			right = _cursorIdx;
			SortPair(ref left, ref right);
		}


		private string GetSelectedText()
		{
			int left, right;
			GetSelectionRange(out left, out right);

			if (left == right)
				return "";

			return _text.Substring(left, right-left);
		}


		private void SortPair(ref int a, ref int b)
		{
			if (a > b)
				util.Swap<int>(ref a, ref b);
		}

		
		private void ResetBlinkAnim()
		{
			// Replaces any running blink loop, so each cursor move restarts the cycle. Within each
			// 60-step cycle the cursor shows for steps 0 to 30 and hides for 31 to 59. The step
			// callback returns false once focus is lost, and the completion callback clears the
			// hidden flag.
			int cycle = 60;

			ALoop aleBlink = new ALoop(
				(int i) =>
				{
					if (!_hasFocus)
						return false;
					
					_cursorBlinking = (i % cycle > cycle/2);
					return true;
				},
				() =>
				{
					_cursorBlinking = false;
				});
			_aBlink = GetBaseIFace().AnimManager.ReplaceAnimation(_aBlink, aleBlink);
			
		}
		#endregion


		#region Focus
		public void SetFormManager(FormManager manager)
		{
			_formManager = manager;
		}


		public bool CanFocus()
		{
			return Enabled;
		}


		public void OnSetFocus()
		{
			_viewDirty = true;
			_hasFocus = true;
			ResetBlinkAnim();
			// On focus, the field either selects all text or reapplies the current cursor, which
			// scrolls it into view and restarts the blink.
			if (SelectAllOnClick)
				SelectAll();
			else
				MoveCursorTo(_cursorIdx, false);
		}


		public bool CanLoseFocus()
		{
			return true;
		}

		
		public void OnLostFocus()
		{ 
			_hasFocus = false;
			_viewDirty = true;
		}


		public bool HasFocus
		{
			get { return _hasFocus; }
		}
		#endregion


		#region Dragging
		public override bool onDragBegin(FingerDrag drag)
		{
			// The debounce resets for each drag. Without focus the drag is not attached, so
			// dragging cannot select until the field has focus.
			_dragDebounced = false;
			
			if (!_hasFocus)
				return true;

			drag.AttachToObject(this);
			return true;
		}

		public bool DragUpdateHandled { get; set;}

		public void DragMove(FingerDrag drag, Vector2 delta)
		{
			if (!_hasFocus)
				return;

			int idx = GetPositionUnderCursor((int)drag.Position.X);

			// Nothing moves until the pointer reaches a different character than where the drag
			// began. The cursor is then placed at the starting point, and each later move extends
			// the selection from there.
			if (!_dragDebounced)
			{
				int orig_idx = GetPositionUnderCursor((int)drag.OriginalPosition.X);
				if (idx != orig_idx)
				{
					_dragDebounced = true;
					MoveCursorTo(orig_idx, false);
				}
			}

			if (_dragDebounced)
			{
				MoveCursorTo(idx, true);
			}
		}


		public void DragRelease(Position final)
		{
			if (!_hasFocus)
				return;

			// On release, the selection is extended to the final point even if the debounce never
			// tripped.
			int idx = GetPositionUnderCursor(final.X);
			MoveCursorTo(idx, true);
		}
		#endregion


		#region Validation

		public event FormManager.ValidationChangedHandler evValidationChanged;


		/// <summary>
		/// A shorthand form that discards the error list.
		/// </summary>
		public bool IsValid()
		{
			List<ValidationError> errors;
			return IsValid(out errors) == FormManager.eValidStatus.Valid;
		}


		/// <summary>
		/// Without a hook, any text counts as valid; subclasses such as CNumberEntry add their own
		/// checks on top of this result.
		/// </summary>
		public virtual FormManager.eValidStatus IsValid(out List<ValidationError> errors)
		{
			errors = new List<ValidationError>();

			if (_hookIsValid == null)
				return FormManager.eValidStatus.Valid;

			return _hookIsValid(_text, ref errors);
		}


		public void SetValidStatus(FormManager.eValidStatus status)
		{
			_valid = status;
			_viewDirty = true;
		}


		/// <summary>
		/// Combines the checks into one hook that runs each check in order on the same error list
		/// and folds their results through FormManager.CombineErrors. Each call replaces any
		/// earlier hook.
		/// </summary>
		public void SetValidations(params ValidateHandler[] checks)
		{
			_hookIsValid = (string text, ref List<ValidationError> errs) =>
			{
				FormManager.eValidStatus rval = FormManager.eValidStatus.Valid;
				foreach (ValidateHandler handler in checks)
					FormManager.CombineErrors(ref rval, handler(text, ref errs));

				return rval;
			};
		}


		/// <summary>
		/// Builds a check that fails once the text has more than length characters; for example,
		/// length 4 rejects "hello".
		/// </summary>
		public ValidateHandler SV_MaxLength(int length)
		{
			return (string text, ref List<ValidationError> errs) =>
			{
				if (text.Length > length)
				{
					errs.Add(new ValidationError(this, "Too long", "", false));
					return FormManager.eValidStatus.Error;
				}

				return FormManager.eValidStatus.Valid;
			};
		}


		public ValidateHandler SV_NotEmpty()
		{
			return SV_NotEmpty_Impl;
		}

		FormManager.eValidStatus SV_NotEmpty_Impl(string text, ref List<ValidationError> errs)
		{
			if (text.Length == 0)
			{
				errs = new List<ValidationError>{ new ValidationError(this, "Too short", "", false) };
				return FormManager.eValidStatus.Error;
			}
				
			return FormManager.eValidStatus.Valid;
		}
		#endregion

		#region Multi-control
		public virtual void ApplyTheme(ref OTheme theme)
		{
			clrText._Theme = theme.FormText;
			clrCursor._Theme = theme.Cursor;
			clrHighlight._Theme = theme.SelectedTextHighlight;
			clrBackground._Theme = theme.FieldBackground;
			clrBorder._Theme = theme.FieldBorder;
		}
		#endregion

		#region Clipboard
		public void PasteFromClipboard(string text)
		{
			// Unlike typed input, pasted text also loses carriage returns, so multi-line text
			// becomes a single line. Character filtering then happens in InsertTextAtCursor.
			string filtered_text = text.Replace("\t", "").Replace("\r", "").Replace("\n", "");
			if (filtered_text == "")
				return;
			if (SelectingText)
				DeleteSelection();
			InsertTextAtCursor(filtered_text);
		}


		public string CopyToClipboard()
		{
			// Without a selection, copy and cut act on the whole text, and cut then empties the
			// field through SetText.
			if (SelectingText)
				return GetSelectedText();
			return _text;
		}


		public string CutToClipboard()
		{
			string rval = CopyToClipboard();

			if (SelectingText)
			{
				DeleteSelection();
				return rval;
			}

			SetText("");
			return rval;
		}
		#endregion
	}
}

/*
 * Shows a per-player popup beside a pickup that describes it and, where the player already holds
 * something comparable, compares the two. SetDiffItem builds the collapsed and expanded documents
 * and sizes the panel. onUpdate reads keyboard or controller input each frame to expand, compare,
 * close or raise evSwap. The Expand, Collapse, ToggleDiff and OpenDiff transitions all resize
 * through SizeTo, which hides every button until the animation ends. The completion handlers then
 * set the flags and call UpdateButtonVisibiliy. The collision helpers test the panel against
 * players, screen edges and other popups, and RInfo/RWeaponInfo build the text documents that
 * onDraw paints.
 */
using GameLib;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
	[AutoInitialize(AutoInitialize.eLoadBy.Reflection)]
	class CDiffer : IFrameControl
	{
		static public ImageAsset imgBetter = new ImageAsset("UI/up");
		static public ImageAsset imgWorse = new ImageAsset("UI/down");
		
		public delegate void SwapHandler(CDiffer diff, MPickup pickup);
		/// <summary>
		/// Raised with the current Pickup from the Pickup/Swap buttons, the F key or the Y button,
		/// including while the panel is hidden.
		/// </summary>
		public event SwapHandler evSwap;
		
		SGame _game;
		public MPickup _pickup;
		public MPlayer Player;
		/// <summary>
		/// True only once an expand or diff animation has finished; Collapse clears it at once.
		/// </summary>
		bool _expanded;
		bool _diffing;
		/// <summary>
		/// The running resize storyboard, kept so the next SizeTo replaces it and SetDiffItem can
		/// cancel it.
		/// </summary>
		IAnimation _resize;
		Camera _camera;

		public int SortKey; // so we can update our order in the list easily
		Vector2 _worldPos;
		/// <summary>
		/// Set from the SinglePlayer flag; when true, SetDiffItem opens the comparison or expanded
		/// view by itself.
		/// </summary>
		bool _autoCompare;

		IMeasurement padding = 6;

		IBaseControl btDiff;
		IBaseControl btPickup;
		IBaseControl btExpand;
		IBaseControl btSwap;
		CImage imgControllerBackground;
		CLabel lblExpend;
		CLabel lblPickup;
		CLabel lblSwap;
		CLabel lblEquipped;
		
		RInfo docPickup;
		RInfo docPlayer;

		public CDiffer(InterfaceManager iface, SGame game, MPlayer player, Camera camera, bool SinglePlayer) : base(iface)
		{
			_game = game;
			Player = player;
			Visible = false;
			_camera = camera;
			_autoCompare = SinglePlayer;

			if (player.Config.UseKeyboard)
			{
				// Keyboard buttons get a half-strength player colour border on a black fill.
				Color col = (player.GetColor() * 0.5f);
				btDiff = new CButton(this, "Compare (Tab)", g.font.Text) { clrButtonBorder=col, clrButtonFill=Color.Black };
				(btDiff as CButton).evClick += OpenDiff;
				btExpand = new CButton(this, "Tab", g.font.Text) { clrButtonBorder=col, clrButtonFill=Color.Black };
				(btExpand as CButton).evClick += Expand;
				btPickup = new CButton(this, "Pickup (F)", g.font.Text) { clrButtonBorder=col, clrButtonFill=Color.Black};
				(btPickup as CButton).evClick += () => evSwap?.Invoke(this, Pickup);
				btSwap = new CButton(this, "Swap (F)", g.font.Text) { clrButtonBorder=col, clrButtonFill=Color.Black };
				(btSwap as CButton).evClick += () => evSwap?.Invoke(this, Pickup);
			}
			else if (player.Config.UseController)
			{
				imgControllerBackground = new CImage(this, g.imgs.controller.CircleBack, true, 0.5f);
				imgControllerBackground.MultiplyColor = Color.Black;
				btDiff = new CImage(this, g.imgs.controller.A);
				btPickup = new CImage(this, g.imgs.controller.Y);
				btExpand = new CImage(this, g.imgs.controller.A);
				btSwap = new CImage(this, g.imgs.controller.Y);

				lblExpend = new CLabel(this, "Compare", g.font.Text, Color.Gray);
				lblPickup = new CLabel(this, "Pickup", g.font.Text, Color.Gray);
				lblSwap = new CLabel(this, "Swap", g.font.Text, Color.Gray);

				// Each controller glyph is sized to the height of a text label.
				btDiff.Height = meas.RelativeControl(lblSwap, eDimension.Height);
				btPickup.Height = meas.RelativeControl(lblPickup, eDimension.Height);
				btExpand.Height = meas.RelativeControl(lblExpend, eDimension.Height);
				btSwap.Height = meas.RelativeControl(lblSwap, eDimension.Height);

				layout.RelativeToControl(lblExpend, btDiff, eDimension.Left, eDimension.Bottom, -2);
				layout.RelativeToControl(lblPickup, btPickup, eDimension.Left, eDimension.Bottom, -2);
				layout.RelativeToControl(lblSwap, btSwap, eDimension.Left, eDimension.Bottom, -2);

				layout.InsideControl(imgControllerBackground, btExpand, eDimension.Top, eDimension.Left);
				
			}
			
			lblEquipped = new CLabel(this, "(equipped)", g.font.Text, Color.DarkGray * 0.4f) { Visible=false };
			
			// xcenter is the panel's horizontal midpoint; every button is positioned relative to
			// it.
			IMeasurement xcenter = meas.Midpoint(meas.RelativeControl(this,eDimension.Left), meas.RelativeControl(this,eDimension.Right));
			layout.CenterOnHorizontally(btExpand, xcenter);
			// Centring btExpand vertically on the bottom edge makes it straddle the border, half
			// inside and half outside.
			layout.CenterOnVertically(btExpand, meas.RelativeControl(this, eDimension.Bottom));
			
			layout.InsideControl(btDiff, this, eDimension.Bottom, -4);
			layout.CenterOnHorizontally(btDiff, xcenter);
			
			layout.InsideControl(btPickup, this, eDimension.Bottom, -4);
			layout.CenterOnHorizontally(btPickup, xcenter);
			
			layout.InsideControl(btSwap, this, eDimension.Bottom, -4);
			// Swap sits at the quarter point and "(equipped)" at the three-quarter point, so with
			// Left 0 and Right 200 they centre on 50 and 150.
			layout.CenterOnHorizontally(btSwap, meas.Midpoint(xcenter, meas.RelativeControl(this, eDimension.Left)));
			
			layout.InsideControl(lblEquipped, this, eDimension.Bottom, -4);
			layout.CenterOnHorizontally(lblEquipped, meas.Midpoint(xcenter, meas.RelativeControl(this, eDimension.Right)));
			
		}

		public void SetDiffItem(MPickup pickup)
		{
			// A new pickup is taken only when none is held, which happens after onUpdate releases
			// the old one as the player walks away.
			if (_pickup != null || _pickup == pickup || pickup.Used)
			{
				return;
			}
			
			_pickup = pickup;
			
			_diffing = false;
			_expanded = false;
			// Stops any resize still running from the previous pickup so its completion handler
			// cannot reset the new flags.
			_resize?.Cancel();
			
			if (pickup == null)
			{
				Visible = false;
				Children.ForEach(c=>c.Visible=false);
				return;
			}
			
			if (pickup is MPickup.Weapon)
			{
				TWeapon pu = (pickup as MPickup.Weapon).WeaponPickup;
				// The comparison target is the player's weapon in the same slot; when that slot is
				// empty, only the pickup is described.
				TWeapon cw = Player.GetWeapon(pu.Slot)?.Template;
				// The document width is set by measuring a fixed sample phrase in the text font.
				IMeasurement width = g.font.Text.ScaledMeasureX("alone I sit in the peace and wild");
				docPickup = new RWeaponInfo(width, pu, cw);
				if (cw == null) { docPlayer = null; } else { docPlayer = new RWeaponInfo(width, cw); }
			}
			
			else if (pickup is MPickup.Item)
			{
				MPickup.Item pu = pickup as MPickup.Item;
				MAbility ca = Player.ItemAbility;
				IMeasurement width = g.font.Text.ScaledMeasureX("The Jawa said hello to me again");
				docPickup = new RItemInfo(width, pu.Ability, pu.Charges);
				// An item ability with zero charges counts as nothing to compare against.
				if (ca == null || ca.Charges==0) { docPlayer = null; } else { docPlayer = new RItemInfo(width, ca.Ability, ca.Charges); }
			}
			
			// Without auto-compare only the expand prompt shows; with it, the prompt shown is
			// replaced as soon as the Expand or ToggleDiff below starts resizing.
			if (!_autoCompare) { SetChildrenVisibilty(true, false, false, false); }
			else if (docPlayer == null) { SetChildrenVisibilty(false, false, true, false); }
			else { SetChildrenVisibilty(false, true, false, false); }
			
			Width = docPickup.Collapsed.Width + (padding * 2);
			// The extra 10 pixels leave room for the bottom buttons under the collapsed text.
			Height = docPickup.Collapsed.Height + (padding * 2) + 10;
			Visible = true;
			// A newer popup gets a larger SortKey than older ones.
			SortKey = GameEngine.Tick;

			if (_autoCompare)
			{
				// With nothing to compare, it opens the expanded single view; otherwise it opens
				// the side-by-side diff.
				if (docPlayer == null) { Expand(); }
				else { ToggleDiff(); };
			}
		}
		
		public MPickup Pickup { get { return _pickup; } }

		public override bool onUpdate()
		{
			// the player can wander away
			// won't be allowed to take the item unless they come back
			if (_pickup != null && !_pickup.CollidesWith(Player.Position, Player.CollisionRadius))
			{
				Visible = false;
				_pickup = null;
			}

			if (Visible)
			{
				if (Player.Config.UseController)
				{
					// B closes the panel; the pickup stays held, so Y or F can still take it while
					// hidden.
					if (Player.Config.Controller.WasButtonPressed(eButton.B))
					{
						Visible = false;
					}
				
					if (Player.Config.Controller.WasButtonPressed(eButton.Y))
					{
						evSwap?.Invoke(this, Pickup);
					}
					else if (!_expanded && Player.Config.Controller.WasButtonPressed(eButton.A))
					{
						// A first expands; once expanded, A opens or closes the diff and B
						// collapses.
						ToggleExpand();
					}
					else if (_expanded)
					{
						if (Player.Config.Controller.WasButtonPressed(eButton.B))
						{
							ToggleExpand();
						}
						else if (Player.Config.Controller.WasButtonPressed(eButton.A))
						{
							ToggleDiff();
						}
					}
				}
				
				if (Player.Config.UseKeyboard)
				{
					if (GKeyboard.press(Keys.Escape))
					{
						Visible = false;
					}
					
					if (GKeyboard.press(Keys.F)) { evSwap?.Invoke(this, Pickup); }
					
					if (!_expanded)
					{
						// Tab works the same way: the first press expands, and later presses
						// toggle the diff.
						if (GKeyboard.press(Keys.Tab)) { ToggleExpand(); }
					}
					else if (_expanded && GKeyboard.press(Keys.Tab)) { ToggleDiff(); }
					
				}
				
				Vector2 screenpos = _camera.WorldToScreen(_worldPos);
				// Position eases toward the pickup's projected screen position rather than
				// jumping, weight 6 in RollingAverage.
				X = (int)math.RollingAverage(X, screenpos.X, 6);
				Y = (int)math.RollingAverage(Y, screenpos.Y, 6);
			}
			else
			{
				// While hidden, the swap key still works as long as the pickup is unused and the
				// game reports no one peeking at it.
				if (_pickup != null && !_pickup.Used && _game.IsAnyonePeekingAtPickup(_pickup) == false)
				{
					if (Player.Config.UseController)
					{
						if (Player.Config.Controller.WasButtonPressed(eButton.Y))
						{
							evSwap?.Invoke(this, Pickup);
						}
					}
					
					if (Player.Config.UseKeyboard)
					{
						if (GKeyboard.press(Keys.F))
						{
							evSwap?.Invoke(this, Pickup);
						}
					}
				}
			}
			return base.onUpdate();
		}
		
		public Vector2 WorldPosition { get { return _worldPos; } set { _worldPos = value; } }
		
		public void SetWorldPosition(Vector2 pos)
		{
			_worldPos = pos;
			
			// Snaps straight to the screen position, unlike the eased movement in onUpdate.
			X = (int)_camera.WorldToScreen(_worldPos).X;
			Y = (int)_camera.WorldToScreen(_worldPos).Y;
		}
		
		void UpdateButtonVisibiliy()
		{
			// usebtn holds when the diff shows an item whose ability is BasicallyEquivilent to the
			// player's; the Pickup button then replaces Swap.
			bool usebtn = _diffing && (_pickup is MPickup.Item) && (_pickup as MPickup.Item).Ability.BasicallyEquivilent(Player.ItemAbility.Ability);

			// Outcomes: collapsed shows Expand; expanded with nothing held shows Pickup; expanded
			// with something held shows Compare; diffing shows Swap plus "(equipped)" unless
			// usebtn.
			SetChildrenVisibilty(	!_expanded && !_diffing,
									(!_diffing && _expanded && docPlayer==null) || usebtn,
									!_diffing && _expanded && docPlayer != null,
									_diffing && !usebtn );
		}
		
		void SetChildrenVisibilty(bool expand, bool pickup, bool diff, bool swap)
		{
			// Labels and the controller background exist only in controller mode, hence the null
			// checks.
			btPickup.Visible = pickup; if (lblPickup != null) { lblPickup.Visible = pickup; }
			btDiff.Visible = diff; if (lblExpend != null) { lblExpend.Visible = diff; }
			btExpand.Visible = expand; if (imgControllerBackground != null) { imgControllerBackground.Visible = expand; }
			btSwap.Visible = swap; if (lblSwap != null) { lblSwap.Visible = swap; }
			lblEquipped.Visible = swap;
		}

	#region Transitions/Animations

		public void ToggleExpand()
		{
			if (_expanded)
			{
				Collapse();
			}
			else
			{
				Expand();
			}
		}

		void Collapse()
		{
			_diffing = false;
			// Flags clear before the animation, so input during the shrink already treats the
			// panel as collapsed.
			_expanded = false;

			SizeTo(	(padding * 2) + docPickup.Collapsed.Width,
					(padding * 2) + docPickup.Collapsed.Height + (meas.RelativeControl(btExpand, eDimension.Height)/2)).
				evAnimationComplete += (a) => UpdateButtonVisibiliy();
		}
		
		void Expand()
		{
			SizeTo(	(padding * 2) + docPickup.Expanded.Width,
					(padding * 2) + docPickup.Expanded.Height + meas.RelativeControl(btExpand, eDimension.Height)).evAnimationComplete += (a) =>
				{
					_expanded = true;
					UpdateButtonVisibiliy();
				};
		}
		
		public void ToggleDiff()
		{
			if (_diffing)
			{
				_diffing = false;
				SizeTo(	(padding * 2) + docPickup.Expanded.Width,
						(padding * 2) + docPickup.Expanded.Height + meas.RelativeControl(btExpand, eDimension.Height)).evAnimationComplete += (a) =>
					{
						UpdateButtonVisibiliy();
					};
			}
			else
			{
				OpenDiff();
			}
		}
		
		void OpenDiff()
		{
			// Without a held weapon or item there is nothing to put beside the pickup, so the diff
			// never opens.
			if (docPlayer == null) { return; }

			IMeasurement maxHeight = meas.Maximum(docPickup.Expanded.Height, docPlayer.Expanded.Height);
			// Width fits both collapsed documents with padding around each, four paddings in all,
			// and height fits the taller expanded document.
			SizeTo(	(padding * 4) + docPickup.Collapsed.Width + docPlayer.Collapsed.Width,
					(padding * 2) + maxHeight + meas.RelativeControl(btExpand, eDimension.Height)).evAnimationComplete += (a) =>
				{
					_diffing = true;
					_expanded = true;
					UpdateButtonVisibiliy();
				};
		}

		public IAnimation SizeTo(IMeasurement w, IMeasurement h)
		{
			// All buttons hide while resizing; each caller's evAnimationComplete handler restores
			// the right set.
			SetChildrenVisibilty(false, false, false, false);

			AStoryboard storyboard = new AStoryboard();
			storyboard.BeginNow(new ASlideControl(this, eDimension.Width, w, 12, ease.InOutQuad));
			storyboard.BeginNow(new ASlideControl(this, eDimension.Height, h, 12, ease.InOutQuad));
			
			// ReplaceAnimation swaps the previous resize for this one, so rapid toggles do not
			// stack competing slides.
			_resize = GetBaseIFace().AnimManager.ReplaceAnimation(_resize, storyboard);
			
			return storyboard;
		}
		
	#endregion

	#region Collision

		public bool CollidesWith(MPlayer player)
		{
			return WouldCollideWith(player, _worldPos);
		}
		
		public bool WouldCollideWith(MPlayer player, Vector2 worldPos)
		{
			Vector2 ppos = player.Position;
			
			// Panel W and H go through the camera's WorldDistanceToScreen before being used
			// against world coordinates.
			int width = (int)_camera.WorldDistanceToScreen(W);
			int height = (int)_camera.WorldDistanceToScreen(H);
			
			// The margin is the player's collision radius plus 5; radius 10 gives gap 15, so with
			// worldPos.X 100 and width 80, X counts between 85 and 195.
			int gap = (int)(player.CollisionRadius + 5);
			
			int left, right, top, down;
			left = (int)worldPos.X - gap;
			right = left + width + (gap*2);
			top = (int)worldPos.Y - gap;
			down = top + height + (gap*2);
			
			// Strict comparisons mean a player exactly on the margin edge is not a hit.
			return (ppos.X > left && ppos.X < right && ppos.Y > top && ppos.Y < down);
		}

		public bool WouldCollideWithWalls(Vector2 worldPos, out Vector2 collision)
		{
			Vector2 screenPos = _camera.WorldToScreen(worldPos);
			int left = (int)screenPos.X;
			int top = (int)screenPos.Y;
			
			collision = Vector2.Zero;
			// Returns a push direction per axis: -1 past the left or top edge, +1 past the right
			// or bottom edge.
			if (left < 0) { collision.X -= 1; }
			if (top < 0) { collision.Y -= 1; }
			// A panel wider than the screen can hit both sides, and the two cancel to 0 on that
			// axis.
			if (left + W > GScreen.width) { collision.X += 1; }
			if (top + H > GScreen.height) { collision.Y+= 1; }
			
			return collision.X != 0 || collision.Y != 0;
		}
		
		public bool CollidesWith(IBaseControl ctl)
		{
			Rectangle a = new Rectangle(X, Y, W, H);
			Rectangle b = new Rectangle(ctl.X, ctl.Y, ctl.W, ctl.H);
			
			return a.Intersects(b);
		}

		public bool WouldCollideWith(CDiffer ctl, Vector2 worldPos)
		{
			Vector2 pos = _camera.WorldToScreen(worldPos);
			int left = (int)pos.X;
			int top = (int)pos.Y;

			// Both rectangles grow by 8 on every side, so two popups count as colliding when
			// closer than 16 pixels.
			const int pad = 8;

			Rectangle me = new Rectangle(left-pad, top-pad, W + pad*2, H + pad*2);
			Rectangle him = new Rectangle(ctl.X - pad, ctl.Y - pad, ctl.W + pad*2, ctl.H + pad*2);

			return me.Intersects(him);
		}

		public Vector2 GetCenter()
		{
			// Integer division, so an odd width rounds the centre down.
			return new Vector2(X + W / 2, Y + H / 2);
		}
	#endregion

		public override void onDraw()
		{
			Color roleColor = Player.GetColor();
			
			if (_pickup != null)
			{
				// A leader line runs from the panel centre to the pickup's screen position,
				// getting thicker as GScreen.Scale grows.
				GScreen.DrawSimpleLine
				(
					new Vector2(X + W/2, Y + H/2),
					_camera.WorldToScreen(_pickup.Position),
					roleColor,
					1 * GScreen.Scale + 1,
					0
				);
			}

			int pad = padding.PixelValue;
			GScreen.DrawRect(X, Y, W, H, Color.Black, roleColor);

			if (_expanded)
			{
				// The expanded document embeds the collapsed one, so only one of them is drawn.
				docPickup.Expanded.Draw(X + pad, Y + pad);
			}
			else
			{
				docPickup.Collapsed.Draw(X + pad, Y + pad);
			}
			
			if (_diffing && docPlayer != null)
			{
				// In diff mode a half-strength divider splits the panel, and the held item's
				// expanded document fills the right half.
				GScreen.DrawRect(X + W / 2, Y + pad, 1, H - pad * 2, roleColor * 0.5f);
				docPlayer.Expanded.Draw(X + W/2 + pad, Y + pad);
			}
		}

	}

	/// <summary>
	/// Base for stat documents: every subclass fills Collapsed with a short summary and Expanded
	/// with full stats.
	/// </summary>
	class RInfo
	{
		protected static TextStyleClass labelStyle = new TextStyleClass { Font = g.font.Text, TextColor = Color.Gray };
		protected static TextStyleClass textStyle = new TextStyleClass { Font = g.font.Text, TextColor = Color.White };
		
		public FlowDocument Collapsed;
		public FlowDocument Expanded;
		
		/// <summary>
		/// Returns the up arrow when current is greater, the down arrow when smaller, and null when
		/// equal, so equal stats show no arrow.
		/// </summary>
		protected static doc.Glyph MakeDiff(float current, float compareTo)
		{
			if (current > compareTo) { return new doc.Glyph(textStyle.Font, CDiffer.imgBetter); }
			else if (current < compareTo) { return new doc.Glyph(textStyle.Font, CDiffer.imgWorse); }
			else { return null; }			
		}
	}
	
	class RWeaponInfo : RInfo
	{
		protected static TextStyleClass titleStyle = new TextStyleClass { Font = g.font.SmallHeader, TextColor = Color.Gray };
		
		public RWeaponInfo(IMeasurement width, TWeapon weapon, TWeapon comparedTo=null)
		{
			Color col = TWeapon.GetRarityColor(weapon.Rarity);
			
			TextStyleClass bigStyle = new TextStyleClass { Font=g.font.Large, TextColor=col, TopMargin=-8, BottomMargin=-8 };
			
			// The level column is at least 40 wide, or wider for a long level number in the large
			// font.
			FlowDocument docLevel = new FlowDocument(meas.Maximum(40, bigStyle.Font.ScaledMeasureX("  "+weapon.Level)));
			
			Collapsed = new FlowDocument(width);
			Expanded = new FlowDocument(width);
			
			docLevel.Add(new doc.TextBlock(bigStyle, string.Concat(weapon.Level), TextStyleClass.eAlign.Center));
			docLevel.Add(new doc.LineBreak(0));
			docLevel.Add(new doc.TextBlock(labelStyle, "LVL", TextStyleClass.eAlign.Center));
			docLevel.DoneAdding(); docLevel.LayoutNow();
			
			Collapsed.Add(new doc.DivBlock(titleStyle, weapon.Name, TextStyleClass.eAlign.Left));
			// The level block floats to the right of the weapon name.
			Collapsed.Add(new doc.SubDoc(docLevel), FlowDocument.eHFloat.Right);
			Collapsed.Add(new doc.LineBreak(0));
			Collapsed.Add(new doc.Text(textStyle, string.Concat(weapon.Slot)));
			Collapsed.Add(new doc.LineBreak(0));
			Collapsed.Add(new doc.Text(textStyle, weapon.WeaponTriggerToString()));
			Collapsed.Add(new doc.LineBreak(0));

			TextStyleClass rarityStyle = new TextStyleClass { Font=g.font.Text, TextColor=col };
			
			Collapsed.Add(new doc.Text(rarityStyle, weapon.Rarity.ToString()));
			Collapsed.LayoutNow();
			
			// Expanded reuses the laid-out Collapsed document as its header, so Collapsed must be
			// laid out first.
			Expanded.Add(new doc.SubDoc(Collapsed, true));

			Expanded.Add(new doc.LineBreak(0));
			
			Expanded.Add(MakeAttribute("DMG", string.Concat(weapon.Damage), weapon, comparedTo, w => w.Damage));
			// Rate shows 60 divided by cooldown, e.g. cooldown 15 shows 4; negating cooldown makes
			// a lower value earn the up arrow, as -10 beats -20.
			if (weapon.Cooldown > 1) { Expanded.Add(MakeAttribute("RTE", string.Concat(60/weapon.Cooldown), weapon, comparedTo, w => -w.Cooldown)); }
			if (weapon.Volley > 1) { Expanded.Add(MakeAttribute("VOL", string.Concat(weapon.Volley), weapon, comparedTo, w => w.Volley)); }
			// Energy cost is negated too, so a cheaper weapon compares as better.
			Expanded.Add(MakeAttribute("ENG", string.Concat(weapon.EnergyCost), weapon, comparedTo, w => -w.EnergyCost));
			// Speed is shown as BulletSpeed times 3 truncated, e.g. 2.5 shows 7.
			if (weapon.BulletSpeed > 0) { Expanded.Add(MakeAttribute("SPD", string.Concat((int)(weapon.BulletSpeed*3)), weapon, comparedTo, w => w.BulletSpeed)); }
			Expanded.Add(MakeAttribute("CRT", string.Concat(weapon.CritChance), weapon, comparedTo, w => w.CritChance));

			if (weapon.CritModifier != TWeapon.eCritModifier.ExtraDamage)
			{
				Expanded.Add(new doc.LineBreak(0));
				// Modifiers not matched below leave an empty line of text.
				string critMod = "";
				if (weapon.CritModifier == TWeapon.eCritModifier.Fire) { critMod = "Chance to burn"; }
				else if (weapon.CritModifier == TWeapon.eCritModifier.Freeze) { critMod = "Chance to freeze"; }
				else if (weapon.CritModifier == TWeapon.eCritModifier.Poison) { critMod = "Chance to poison"; }
				else if (weapon.CritModifier == TWeapon.eCritModifier.Stun) { critMod = "Chance to disable"; }
				Expanded.Add(new doc.TextBlock(textStyle, critMod, TextStyleClass.eAlign.Left));
			}
			
			Expanded.LayoutNow();
		}
		
		delegate float WeaponComparator(TWeapon weap);
		
		/// <summary>
		/// Builds one "LABEL value" group, adds an arrow only when a comparison weapon exists and
		/// the stats differ, then adds trailing spaces to separate groups.
		/// </summary>
		doc.Grouper MakeAttribute(string label, string value, TWeapon curr, TWeapon diff, WeaponComparator comparator)
		{
			doc.Grouper grp = new doc.Grouper();
			grp.Add(new doc.Text(labelStyle, label+" "));
			grp.Add(new doc.Text(textStyle, value));
			
			if (diff != null)
			{
				doc.Glyph img = MakeDiff(comparator(curr), comparator(diff));
				if (img != null)
				{
					grp.Add(img);
				}
			}
			
			grp.Add(new doc.Text(labelStyle, "   "));
			return grp;
		}
	}
	
}

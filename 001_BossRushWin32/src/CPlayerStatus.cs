/*
 * Builds one player's HUD cluster: a circle showing the class-ability cooldown and portrait,
 * health and shield pips, a mana bar, the score, and the held item's icon with its charge count.
 * Everything is placed around the circle, which sits in the corner given by horiz and vert.
 * Padding signs flip with that corner so the same layout calls produce a mirrored layout. The
 * score is refreshed every update. Item widgets refresh on item-changed and item-used events, and
 * death or revival hides or shows every widget except the circle.
 */
using GameLib;
using static GameLib.doc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BossRushWin32
{
    class CPlayerStatus : IMultiControl
    {
        private MPlayer _player;
        private CPlayerCircle ctlCircle;
        private CPlayerHealthPips ctlHealth;
		private CPlayerEnergy ctlEnergy;
		private CLabel lblScore;
		private CLabel lblItemCount;
		private CImage imgItem;

		public CPlayerStatus(IControlContainer iface, MPlayer player, IBaseControl.eDimension horiz, IBaseControl.eDimension vert) : base (iface)
        {
            _player = player;
            ctlHealth = new CPlayerHealthPips(this, player);
            ctlEnergy = new CPlayerEnergy(this, _player);
            lblScore = new CLabel(this, "" + _player.Config.Score, g.font.Text, Color.Gray);
            ctlCircle = new CPlayerCircle(this, _player, player.ClassAbility);
            layout.InsideControl(ctlCircle, this, horiz, vert);
            ctlCircle.Height = 64;
            ctlCircle.Width = 64;
            // vertPad is +5 at the top and -5 otherwise; horizPad is -10 on the left and +10
            // otherwise.
            int vertPad = vert == IBaseControl.eDimension.Top ? 5 : -5;
            int horizPad = horiz == IBaseControl.eDimension.Left ? -10 : 10;
            // Health sits beside the circle on its opposite horizontal side, shifted vertically by
            // vertPad * 4 (±20).
            layout.RelativeToControl(ctlHealth, ctlCircle, IBaseControl.OppositeDimension(horiz), vert, horizPad, vertPad * 4);
            ctlHealth.Width = 150;
            ctlHealth.Height = 10;

            // The energy bar is stacked on the health bar's far vertical side and centred on it.
            layout.RelativeToControl(ctlEnergy, ctlHealth, IBaseControl.OppositeDimension(vert), IBaseControl.eDimension.Center, vertPad, null);
            ctlEnergy.Height = 10;

			layout.RelativeToControl(lblScore, ctlHealth, vert, horiz, 0, -horizPad);

            ImageAsset texItem = null;
            if (ShouldItemBeVisible)
            {
				texItem = _player.ItemAbility.Ability.Image();
			}
			imgItem = new CImage(this, texItem, false);
			layout.RelativeToControl(imgItem, ctlEnergy, IBaseControl.OppositeDimension(vert), horiz, vertPad, -horizPad);
			// The icon height is 60% of the Small font's scaled height, measured on a sample with
			// both tall and descending letters.
			imgItem.Height = g.font.Small.ScaledMeasureY("W|gqp") * 0.6f;

			string itemText = "";
            if (ShouldItemBeVisible)
            {
                itemText = "x" + _player.ItemAbility.Charges;
            }
            lblItemCount = new CLabel(this, itemText, g.font.Small);
			layout.RelativeToControl(lblItemCount, imgItem, IBaseControl.OppositeDimension(horiz), vert, -horizPad / 2, -vertPad);


			player.evDead += Player_evDead;
            player.evRevived += Player_evRevived;
			_player.evItemChanged += player_evItemChanged;
			// Changing the item and using a charge both refresh the same widgets.
			_player.evItemUsed += player_evItemChanged;
		}

		public override bool onUpdate()
		{
            lblScore.Text = "" + _player.Config.Score;
			return base.onUpdate();
		}

        private bool ShouldItemBeVisible
        {
            // Shown only for a living player whose item has charges left or is unlimited.
            get => _player.ItemAbility != null && (_player.ItemAbility.Charges > 0 || _player.ItemAbility.Unlimited) && !_player.IsDead();
        }

		private void player_evItemChanged(MAbility ability)
		{
            ImageAsset texImage = null;
            string text = "";
            if (ShouldItemBeVisible)
            {
				// An unlimited item with 0 charges shows its icon but an empty count.
				if (_player.ItemAbility.Charges > 0)
				{
					text = "x" + _player.ItemAbility.Charges;
				}
				texImage = _player.ItemAbility.Ability.Image();
				imgItem.SetImage(texImage, false);
			} else
            {
                imgItem.SetImage(null, false);
			}
			lblItemCount.Text = text;
			lblItemCount.Visible = ShouldItemBeVisible;
			imgItem.Visible = ShouldItemBeVisible;
		}

		private void Player_evDead(MPlayer player)
		{
            ToggleAlive(false);
		}

		private void Player_evRevived(MPlayer player)
		{
			ToggleAlive(true);
		}

		/// <summary>
		/// The circle stays visible on death so CPlayerCircle can draw the portrait at half alpha.
		/// </summary>
		private void ToggleAlive(bool alive)
        {
            lblScore.Visible = alive;
            ctlEnergy.Visible = alive;
            ctlHealth.Visible = alive;
            lblItemCount.Visible = alive && ShouldItemBeVisible;
            imgItem.Visible = alive && ShouldItemBeVisible;
		}
	}

    /// <summary>
    /// Draws a ring, a bottom-up fill in the player's colour while the class ability is not ready,
    /// and the player's portrait inset by a padding.
    /// </summary>
    [AutoInitialize]
    class CPlayerCircle : IBaseControl
    {
        /// <summary>
        /// 15 in measurement units, converted to pixels on each draw.
        /// </summary>
        private IMeasurement _pad = 15;

        public static ImageAsset imgPlayerCircle = new ImageAsset("ui/player circle");
        public static ImageAsset imgCircleFill = new ImageAsset("ui/player circle filled");

        private MAbility _classAbility;
        private MPlayer _player;

        public CPlayerCircle(IControlContainer iface, MPlayer player, MAbility classAbility) : base(iface)
        {
            _classAbility = classAbility;
            _player = player;
        }

        public override void onDraw()
        {
            GScreen.Draw(imgPlayerCircle, X, Y, W, H);
            float percent = _classAbility.PercentToCooldown();
            if (!_classAbility.CanTriggerNow())
            {
                // Crops the fill texture and the on-screen area from the bottom by the same
                // fraction: with H 64 and percent 0.25, 16 pixels are drawn starting at Y + 48.
                int texH = (int)(imgCircleFill.Height * percent);
                int pix = (int) (this.H * percent);
                GScreen.DrawCropped(imgCircleFill, 0, imgCircleFill.Height - texH, imgCircleFill.Width, texH, X, Y + H - pix, W, pix, _player.GetColor());
            }
            int pad = _pad.PixelValue;
            float alpha = 1;
            if (_player.IsDead())
            {
                alpha = 0.5f;
            }
            // The portrait is inset by pad on every side and drawn half transparent while the
            // player is dead.
            GScreen.Draw(_player.GetImage(), X + pad, Y + pad, W - pad * 2, H - pad * 2, _player.GetColor() * alpha);
        }
    }

    class CPlayerHealthPips : IBaseControl
    {
        private MPlayer _player;
        public CPlayerHealthPips(IControlContainer iface, MPlayer player) : base(iface)
        {
            _player = player;
        }

        public override void onDraw()
        {
            // Each of MaxHP slots is W / count wide, and pips are one pad narrower. With W 150,
            // count 5 and scale 1: pad 3, slot 30, width 27, and pip 2 starts at X + 60 + 2 + 1 =
            // X + 63.
            int count = _player.MaxHP();
            int pad = (int) (2 * GScreen.Scale) + 1;
            int barw = (W/count) - pad;
            for (int i=0; i < _player.HP; i++)
            {
                GScreen.DrawRect(X + (W/count)*i + i + 1, Y, barw, H, Color.Maroon);
            }
            for(int s=0; s < _player.Shield; s++)
            {
                // Shield pips cover the first Shield slots, drawn after health with a white
                // outline.
                GScreen.DrawRect(X + (W / count) * s + s + 1, Y, barw, H, Color.MediumPurple, Color.White, (int)(2 * GScreen.Scale));
            }
        }
    }

    class CPlayerEnergy : IBaseControl
    {
        MPlayer _player;

        public CPlayerEnergy(IControlContainer iface, MPlayer player) : base(iface)
        {
            _player = player;
        }

        public override void onDraw()
        {
            // Multiplying by 1f forces float division: Mana 30 of 60 gives 0.5 rather than integer
            // 0.
            float amt = 1f * _player.Mana / _player.MaxMana();

            GScreen.DrawHorizBar(X, Y, W, H, amt, Color.DarkBlue, Color.DarkBlue * 0.6f, Color.Transparent);
        }
    }
}

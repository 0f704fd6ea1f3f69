/*
 * Draws a boss health bar that stays hidden until SetBoss is called. SetBoss starts a 60-step
 * animation that fills the bar from empty to full. Only after that animation completes does
 * onUpdate track the boss's real HP ratio. From then on, onDraw draws a trailing delayed segment
 * behind the current amount, plus orange markers for the phases still to come.
 */
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class CBossHealth : IBaseControl
    {
        MBoss _boss;
		float _delayedPercent;
		bool _hasShownFullHealth;

        public CBossHealth(InterfaceManager iface) : base(iface)
        {
            Visible = false;
        }

        public void SetBoss(MBoss boss)
        {
            Visible = true;
            _boss = boss;
			_hasShownFullHealth = false;
			_delayedPercent = 0f;

			var afor = new AFor(60, i =>
			{
				_delayedPercent = ease.Linear(0,1, i, 60);
			}, null);
			afor.evAnimationComplete += a =>
			{
				_hasShownFullHealth = true;
			};
			GetBaseIFace().AnimManager.AddAnimation(afor);
        }
        public override bool onUpdate()
        {
			if (_hasShownFullHealth)
				if (_boss != null)
				{
					var amount = (float)_boss.HP / _boss.MaxHP();

					if(amount < _delayedPercent)
					{
						// Closes 5% of the gap per update, so the trail shrinks fast at first and
						// then slows. For example, delayed 0.8 with HP at 0.5 drops by 0.015 to
						// 0.785. If HP rises above the trail, the trail is left where it is.
						_delayedPercent -= (_delayedPercent - amount) * 0.05f;
					}
				}
            return base.onUpdate();
        }

        public override void onDraw()
        {
            if (_boss == null)
                return;

			var amount = (float)_boss.HP / _boss.MaxHP();

			// Draws one marker for each phase after the current one. For example, 3 phases at
			// phase 0 gives 2 markers, at W/3 and 2W/3; the last phase has none.
			for (int i = 0; i < _boss._phases - _boss._currentPhase - 1; i ++)
			{
				var next = ((i + 1) * W / _boss._phases);
				GScreen.DrawRect(X + next - (int)(2 * GScreen.Scale), Y - (int)(4 * GScreen.Scale), 1 + (int)(4 * GScreen.Scale), H + (int)(8 * GScreen.Scale), Color.Orange);
			}
			if (_hasShownFullHealth)
			{
	            GScreen.DrawHorizBar(X, Y, W, H, _delayedPercent, amount, Color.Orange, Color.Red, Color.Black, Color.White, 0.01f);
			}
			else
			{
				GScreen.DrawHorizBar(X, Y, W, H, _delayedPercent, Color.Red, Color.Black, Color.White, 0.01f);
			}
        }
	}
}

/*
 * Draws black letterbox bars for a boss cinematic. The bars grow in at first and hold while the
 * boss is active. Once the boss reports it is ready for cleanup, they shrink back, and the
 * animation ends when they reach zero height.
 */
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class ACinematic : IAnimation
    {
        SGame _game;
        MBoss _boss;
        int _init;
        /// <summary>
        /// Tick at which the bars began retreating. It stays -1 until the boss is ready for
        /// cleanup.
        /// </summary>
        int _retreat = -1;
        float barPercentHeight;
        const float maxPercent = 0.15f;

        public ACinematic(SGame game, MBoss boss)
        {
            _game = game;
            _boss = boss;
        }

        public override void Initialize(AnimationManager manager)
        {
            _init = manager.Tick;
        }

        public override bool Advance(int tick)
        {
            if (_retreat < 0)
            {
                barPercentHeight = ease.Linear(0, maxPercent, tick - _init, 40);
                if (_boss.ReadyForCleanup())
                {
                    _retreat = tick;

                }
            }
            else
            {
                barPercentHeight = ease.Linear(maxPercent, 0, tick - _retreat, 40);
            }

            // Keeps running through growth and hold, then only until the retreating bars reach
            // zero height.
            return _retreat < 0 || barPercentHeight > 0;
        }

        public override void Draw(int tick)
        {
            if (barPercentHeight <= 0)
                return;
            // Bar height in pixels. For example, a 720-pixel screen at the 0.15 maximum gives 108
            // pixels per bar.
            int height = (int)(GScreen.height * barPercentHeight);
            GScreen.DrawRect(0, 0, GScreen.width, height, Color.Black);
            GScreen.DrawRect(0, GScreen.height - height + 1, GScreen.width, height, Color.Black);
            GScreen.DrawRect(0, height, GScreen.width, 1, Color.Gray);
            GScreen.DrawRect(0, GScreen.height - height + 1, GScreen.width, 1, Color.Gray);
        }

    }
}

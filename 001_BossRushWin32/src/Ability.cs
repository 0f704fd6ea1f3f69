/*
 * Gates an actor ability's per-frame update and activation behind a frame-counted cooldown,
 * passing real work to overridable hooks that return an int, zero when blocked or by default.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace BossRushWin32
{
    class Ability
    {
        /// <summary>
        /// Frames left before the ability may act again; this class only lowers it, so subclasses
        /// raise it.
        /// </summary>
        protected int CoolDown = 0;
        public static void Load()
        {
        }

        public int Update( GameLib.AnimationManager manager, SGame game, List<Bullet> bullets, List<Bullet> enemyBullets, bool triggerDown, MActor actor )
        {
            // Each blocked Update spends one frame: CoolDown 3 blocks three calls, and the fourth
            // reaches _Update.
            if( CoolDown > 0 )
            {
                CoolDown--;
                return 0;
            }

            return _Update( manager, game, bullets, enemyBullets, triggerDown, actor );
        }

        protected virtual int _Update(AnimationManager manager, SGame game, List<Bullet> bullets, List<Bullet> enemyBullets, bool triggerDown, MActor actor)
        {
            return 0;
        }

        public virtual int OnActivate( AnimationManager manager, SGame game, List<Bullet> bullets, List<Bullet> enemyBullets, MActor actor )
        {
            // Activation never decrements the cooldown, so only Update calls end it.
            if( CoolDown > 0 )
            {
                return 0;
            }
            return _OnActivate( manager, game, bullets, enemyBullets, actor );
        }

        protected virtual int _OnActivate(AnimationManager manager, SGame game, List<Bullet> bullets, List<Bullet> enemyBullets, MActor actor)
        {
            return 0;
        }

        /// <summary>
        /// Overrides no hook, so it acts as the base ability.
        /// </summary>
        public class ShieldWall : Ability
        {
            public ShieldWall()
            {
            }
        }
    }
}

/*
 * Contract for objects that report health, take damage, expose a position and radius, and can die
 * or be destroyed.
 */
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    interface IDamageable
    {
        int HP();
        int MaxHP();
        int Damage(int amount);
        Vector2 GetPosition();

        float Radius();
        bool IsDead();
        void Destroy();

    }
}

/*
 * Names the two game modes, Normal and Challenge, as an enumeration.
 */
namespace BossRushWin32
{
    enum eGameMode
    {
        Normal, Challenge
    }
}

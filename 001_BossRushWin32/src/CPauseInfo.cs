/*
 * An interactive control that adds nothing to its base class.
 */
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class CPauseInfo : IInteractiveControl
    {
        public CPauseInfo(IControlContainer iface) : base(iface)
        {
        }
    }
}

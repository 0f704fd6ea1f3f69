/*
 * A control whose update only defers to its base class.
 */
using GameLib;
using static GameLib.doc;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class CRoom : IBaseControl
    {
        public CRoom(InterfaceManager iface) : base(iface)
        {
        }

        public override bool onUpdate()
        {
            return base.onUpdate();
        }
    }
}

/*
 * Keeps a building's rooms in a list that starts out empty.
 */
using System.Collections.Generic;

namespace BossRushWin32
{
	class MBuilding
	{
		List<MRoom> _rooms = new List<MRoom>();
		public MBuilding(int floors)
		{
		}
	}
}

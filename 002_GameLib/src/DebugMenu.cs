using System;
using System.Collections.Generic;

namespace GameLib
{
    /// <summary>
    /// Debug actions and toggles that SDebug lists in its second column.
    /// </summary>
    public static class DebugMenu
    {
        public class DebugButton
        {
            public string Name;
            public Action Act;
        }

        public class DebugToggle
        {
            public string Name;
            public Action<bool> SetAction;
            public bool State;
        }

        internal static List<DebugButton> _buttons = new List<DebugButton>();
        internal static List<DebugToggle> _toggles = new List<DebugToggle>();
    }
}

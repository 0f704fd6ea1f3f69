#region Using Statements
using System;
using System.CodeDom.Compiler;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace BossRushWin32
{
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The game is disposed when Run returns, after the window closes.
            using (var game = new Main())
                game.Run();
        }
    }
}

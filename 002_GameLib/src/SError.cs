using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace GameLib
{
    /// <summary>
    /// Puts an exception on screen over everything else. Enter or Escape puts back the scenes
    /// that were shown before.
    /// </summary>
    public class SError : IScene
    {
        Exception _error;

        public SError(Exception e)
        {
            _error = e;
        }

        public static void ShowError(Exception e)
        {
            Console.Error.WriteLine(e);
            GSceneManager.panic(new SError(e));
        }

        public override void Update()
        {
            base.Update();
            if (GKeyboard.PressAny(Keys.Enter, Keys.Escape))
            {
                GSceneManager.clearPanic();
            }
        }

        public override void Draw(bool active)
        {
            base.Draw(active);
            GScreen.DrawRect(0, 0, GScreen.width, GScreen.height, new Color(64, 0, 0));

            // The error may come before the fonts are loaded; then only the colour shows.
            if (!font.normal.IsLoaded) return;

            SpriteFont f = font.normal;
            int y = 20;
            GScreen.DrawString(f, _error.GetType().Name, 20, y, Color.White);
            y += f.LineSpacing * 2;
            foreach (var line in _error.Message.Split('\n'))
            {
                GScreen.DrawString(f, Printable(f, line), 20, y, Color.White);
                y += f.LineSpacing;
            }
            y += f.LineSpacing;
            GScreen.DrawString(f, "Press Enter to continue.", 20, y, Color.Gray);
        }

        /// <summary>
        /// The font throws on characters it lacks, so those are shown as '?'.
        /// </summary>
        static string Printable(SpriteFont f, string text)
        {
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (!f.Characters.Contains(chars[i])) chars[i] = '?';
            }
            return new string(chars);
        }
    }
}

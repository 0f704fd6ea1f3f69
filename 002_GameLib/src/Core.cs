/*
 * Holds engine-wide static state. Initialize stores the content manager and sets up mouse,
 * keyboard and gamepad input. LoadContent must come after it, once the graphics device exists; it
 * then finishes setup and sets Loaded. RaiseError sends exceptions through an optional hook, then
 * to subscribers, then to the error scene.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace GameLib
{
    public static class Core
    {
        public static ContentManager Content = null;


        public static bool Loaded = false;

        /// <summary>
        /// Is publically editable as an indicator for subsystems to cheaply know that it is enabled.
        /// </summary>
        public static bool Debug = false;

        internal static bool DebuggerAttached = false;

        public delegate void ErrorHandler(Exception e);

        public static event ErrorHandler evCoreError;

        public static Func<Exception, bool> hookInterceptErrors = null;

        public static void Initialize(ContentManager cm)
        {
            Content = cm;
            GMouse.Initialize();
            GKeyboard.Initialize();
            GGamepad.Initialize();
        }

        public static async Task LoadContent()
        {
            // GScreen.device must already exist here, so LoadContent can only run after the
            // graphics device is created.
            imgs.pixel = new Microsoft.Xna.Framework.Graphics.Texture2D(GScreen.device, 1, 1);
            imgs.pixel.SetData(new Microsoft.Xna.Framework.Color[] { Microsoft.Xna.Framework.Color.White });

            font.Init();

            CCheckbox.Init();

            //Back-load the un-syncronized assets
            await load.Launch.AsyncLoad(load.eThrottle.Prioritized);



            Loaded = true;
        }

        public static void RaiseError(Exception e)
        {
            // A hook returning true ends all handling. SError.ShowError runs only when evCoreError
            // has no subscriber.
            if (hookInterceptErrors != null && hookInterceptErrors(e))
                return; //the hook claims it will handle it

            if (evCoreError != null)
            {
                evCoreError?.Invoke(e);
            }
            else
            {
                SError.ShowError(e);
            }

        }
    }
}

using System;

namespace GameLib
{
    /*
     * ODisposable
     *  
     * class Wraps actions with disposable pattern.
     * Works like that:
     * 
     * void f()
     * {
     *     using (new ODisposable(startup,cleanup))
     *     {
     *          somefunction   
     *      }
     * }
     * 
     */
    public class ODisposable : IDisposable
    {
        private Action _clean;

        /// <summary>
        /// The startup action runs at once inside the constructor, so by the time the using block
        /// is entered setup has already happened.
        /// </summary>
        public ODisposable(Action startup, Action cleanup)
        {
            startup();
            _clean = cleanup;
        }

        /// <summary>
        /// Each call to Dispose runs cleanup again; nothing stops it from running twice.
        /// </summary>
        public void Dispose() { _clean(); }
    }
}

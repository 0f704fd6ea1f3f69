/*
 * Holds listeners through weak references so that subscribing does not keep them alive. Dead
 * entries are dropped whenever the listeners are fully enumerated or purged. Trigger snapshots the
 * live listeners before calling any of them, so callbacks may subscribe or unsubscribe without
 * disturbing the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
    public class WeakEventManager<T> where T : class
    {
        List<Listener> _listeners = new List<Listener>();
        struct Listener
        {
            public WeakReference<T> Owner;
            public Listener(T owner)
            {
                Owner = new WeakReference<T>(owner);
            }
        }

        public void Subscribe(T owner)
        {
            // Ignores a second subscription of the same object. Because T is a class, == here
            // compares references.
            if (_listeners.Any(l =>
            {
                T o;
                return l.Owner.TryGetTarget(out o) && o == owner;
            }))
                return;

            _listeners.Add(new Listener(owner));
        }

        public void Unsubscribe(T owner)
        {
            _listeners.RemoveAll((pair) =>
            {
                T o;
                return pair.Owner.TryGetTarget(out o) && o == owner;
            });
        }

        public void Trigger(Action<T> trigger)
        {
            // ToArray finishes the enumeration, which also removes dead entries, before any
            // callback runs.
            foreach (var listener in Listeners().ToArray())
            {
                trigger(listener);
            }
        }
        public IEnumerable<T> Listeners()
        {
            HashSet<Listener> dead = new HashSet<Listener>();
            foreach (var sub in _listeners.ToArray())
            {
                if (sub.Owner.TryGetTarget(out var target))
                {
                    yield return target;
                }
                else
                    dead.Add(sub);
            }

            // Runs only when the caller enumerates to the end. A caller that stops early leaves
            // dead entries in place until the next full pass or purge.
            _listeners.RemoveAll(l => dead.Contains(l));
        }


        public void PurgeDeadRefs()
        {
            HashSet<Listener> dead = new HashSet<Listener>();
            foreach (var sub in _listeners.ToArray())
            {
                if (!sub.Owner.TryGetTarget(out var target))
                    dead.Add(sub);
            }

            _listeners.RemoveAll(l => dead.Contains(l));
        }

        public bool IsAnyoneListening()
        {
            PurgeDeadRefs();
            return _listeners.Count > 0;
        }
    }
}

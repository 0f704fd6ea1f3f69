/*
 * Delivers broadcast values to receivers registered for the value's type. The broadcaster holds
 * receivers only through weak references, so a receiver stays subscribed while other code holds
 * it. It is pruned on the next broadcast of its type after it has been collected. Unhook silences
 * a receiver without removing it.
 */
using System;
using System.Collections.Generic;

namespace GameLib
{
	public class OBroadcaster
	{
		private Dictionary<Type, object> _listeners = new Dictionary<Type, object>();

		public OReciever<T> CreateMailbox<T>(Action<T> hook)
		{
			List<WeakReference<OReciever<T>>> listeners = _GetRawListeners<T>();
			OReciever<T> reciever = new OReciever<T>(hook);
			listeners.Add(new WeakReference<OReciever<T>>(reciever));
			return reciever;
		}

		private List<WeakReference<OReciever<T>>> _GetRawListeners<T>()
		{
			List<WeakReference<OReciever<T>>> ret;
			if (_listeners.ContainsKey(typeof(T)))
			{
				ret = _listeners[typeof(T)] as List<WeakReference<OReciever<T>>>;
				if (ret != null)
					return ret;
			}
			ret = new List<WeakReference<OReciever<T>>>();
			_listeners.Add(typeof(T), ret);
			return ret;
		}

		private List<OReciever<T>> _GetCurrentListenters<T>()
		{
			List<OReciever<T>> ret = new List<OReciever<T>>();
			List<WeakReference<OReciever<T>>> listeners = _GetRawListeners<T>();
			// Dead references are removed first. The survivors are copied into a list of strong
			// references, so they stay alive through the broadcast loop.
			listeners.RemoveAll(r => { OReciever<T> o; return !r.TryGetTarget(out o); });
			foreach (var rec in listeners)
			{
				OReciever<T> o;
				if (rec.TryGetTarget(out o))
					ret.Add(o);
			}

			return ret;
		}

		public void Broadcast<T>(T value)
		{
			foreach (var rec in _GetCurrentListenters<T>())
			{
				rec.RaiseEvent(value);
			}
		}
	}

	public class OReciever<T>
	{
		private Action<T> _hook;

		public OReciever(Action<T> hook)
		{
			_hook = hook;
		}

		internal void RaiseEvent(T value)
		{
			_hook?.Invoke(value);
		}

		public void Unhook()
		{
			_hook = null;
		}
	}

}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GameLib {

	/// <summary>
	/// Work for the engine's render phase, where render targets can be drawn to: queued items get
	/// PreRender, higher priority first, then queued jobs run in the order they came.
	/// </summary>
	public static class GRenderQueue {
		class Entry {
			public IRenderable Item;
			public int Priority;
		}

		static List<Entry> _items = new List<Entry>();
		static List<Action> _jobs = new List<Action>();

		/// <summary>
		/// An item queued again before the phase runs keeps one place, at the higher priority.
		/// </summary>
		public static void Add(IRenderable item, int priority = 0) {
			foreach (var e in _items) {
				if (e.Item == item) {
					e.Priority = Math.Max(e.Priority, priority);
					return;
				}
			}
			_items.Add(new Entry { Item = item, Priority = priority });
		}

		/// <summary>
		/// The task completes once job has run in the render phase, or fails with its exception.
		/// </summary>
		public static Task AsyncRunRenderJob(Action job) {
			var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			_jobs.Add(() => {
				try {
					job();
					done.SetResult(true);
				} catch (Exception e) {
					done.SetException(e);
				}
			});
			return done.Task;
		}

		/// <summary>
		/// Called by the engine each draw before the scenes render. Work queued while this runs
		/// waits for the next phase.
		/// </summary>
		public static void Render() {
			var items = _items;
			var jobs = _jobs;
			_items = new List<Entry>();
			_jobs = new List<Action>();

			// The ordering is stable: equal priorities run in the order they were queued.
			foreach (var e in items.OrderByDescending(x => x.Priority))
				e.Item.PreRender();
			foreach (var job in jobs)
				job();
		}
	}
}

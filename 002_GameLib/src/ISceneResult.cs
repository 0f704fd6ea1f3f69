/*
 * A scene that can be awaited for a typed result. _AsyncRunGetResult waits until RequestClose
 * raises the result event or RequestCancel/Close raises the cancel event, and reports which one
 * came first. The parameterless RequestClose passes DefaultReturn, so override that to change what
 * an argument-less close yields.
 */
using System;
using System.Threading.Tasks;

namespace GameLib {
	public class ISceneResult<T> : IScene {
		protected AsyncEvent<T> evResultSet = new AsyncEvent<T>();
		protected AsyncEvent		evCancel = new AsyncEvent();


		// override this for broader return types. or loosen the type back to "object".
		public virtual async Task<Tuple<eSceneRunResult, T>> _AsyncRunGetResult() {
			var ret		= this.DefaultReturn();
			var result	= eSceneRunResult.Completed;
			var r0		= new Func<Task>(async () => {
				ret		= await evResultSet.WaitForEvent(true, 15);
			});

			var r1		= new Func<Task>(async () => {
				await evCancel.WaitForEvent(true, 15);
				result	= eSceneRunResult.Cancelled;
			});

			// Whichever event fires first ends the wait; on cancel, ret keeps DefaultReturn.
			await Task.WhenAny(r0(), r1());

			return Tuple.Create(result, ret);
		}


		public virtual T DefaultReturn() {
			return default(T);
		}

		public sealed override void RequestClose() {
			this.RequestClose(this.DefaultReturn());
		}

		public void RequestClose(T result) {
			evResultSet.RaiseEvent(result);
		}

		public void RequestCancel() {
			evCancel.RaiseEvent();
		}

		internal override void Close() {
			evCancel.RaiseEvent();

			base.Close();
		}
	}
}

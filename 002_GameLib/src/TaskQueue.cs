/*
 * Runs TaskDelegate jobs one at a time, in the order they were enqueued. Enqueue starts a job at
 * once when idle and queues it otherwise. When a job ends or throws (reported through
 * Core.RaiseError), NextTask starts the next job or clears the busy flag, all under one lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace GameLib
{
	public abstract class TaskDelegate
	{
		public virtual async Task Run()
		{
			await Task.Yield();
		}
	}

	public class TaskQueue
	{
		Queue<TaskDelegate> _q = new Queue<TaskDelegate>();
		bool _busy = false;
		object lockObject = new object();

		public bool Busy => _busy;

		public TaskQueue()
		{
		}

		void TaskCallback(IAsyncResult ar)
		{
			_ = ar.AsyncState;
			NextTask();
		}

		public void Enqueue(TaskDelegate task)
		{
			lock (lockObject) {
				if(!_busy)
				{
					_busy = true;
					Run(task);
				}
				else
				{
					_q.Enqueue(task);
				}
			}
		}

		void NextTask()
		{
			lock (lockObject) {
				if(_q.Count > 0)
				{
					var task = _q.Dequeue();
					Run(task);
				}
				else
				{
					_busy = false;
				}
			}
		}

		async Task Run(TaskDelegate task)
		{
			try
			{
				await task.Run();
				NextTask();
			}
			catch(Exception ex) 
			{
				Core.RaiseError(ex);
				NextTask();
			}
		}
	}
}

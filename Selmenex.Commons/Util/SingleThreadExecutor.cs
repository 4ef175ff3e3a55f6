/*
 * Runs an action on queued items one at a time on a single long-running background task. Start
 * creates a fresh BlockingCollection and the consumer loop, and Submit adds items only while
 * started. Stop closes the queue to new items, waits for the loop to work through what remains and
 * end, then disposes the queue. Exceptions from the action are logged and the loop continues.
 * Dispose stops a running executor, and from then on Start and Submit throw.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;
using Selmenex.Util;

namespace Selmenex.Commons.Util
{
	public class SingleThreadExecutor<T> : IDisposable
	{
		/// <summary>
		/// Static per closed generic type, so each T gets its own log, created by the first
		/// constructor of that type.
		/// </summary>
		private static Log LOG;
		private bool disposed;
		private readonly Action<T> toDo;
		/// <summary>
		/// volatile so that Ready and Submit on other threads see the changes made by Start and
		/// Stop.
		/// </summary>
		private volatile bool active;
		private BlockingCollection<T> collection;
		private Task task;

		public SingleThreadExecutor(Action<T> work)
		{
			toDo = work;
			if (LOG == null)
			{
				LOG = LogFactory.Create("SingleThreadExecutor", LogFactory.CreateType);
			}
		}

		public bool Ready => active;

	    public void Start()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("SingleThreadExecutor", "Object has been disposed.");
			}

			if (!active)
			{
				collection = new BlockingCollection<T>();

			    // Active is set before the task starts, so a second Start or an early Stop sees it.
			    active = true;
			    // LongRunning asks the scheduler for a dedicated thread for this loop.
			    task = Task.Factory.StartNew(() =>
			    {
			        try
			        {
			            while (true)
			            {
			                try
			                {
			                    T message = collection.Take();
			                    toDo(message);
			                }
			                // A work item's own cancellation is logged below and the loop goes on.
			                catch (OperationCanceledException) when (collection.IsCompleted)
			                {
			                    break;
			                }
			                catch (Exception e)
			                when (!(e is InvalidOperationException) || !collection.IsCompleted)
			                {
			                    LOG.Write(LogLevel.Error, "Exception processing queue", e);
			                }
			            }
			        }
			        catch (InvalidOperationException)
			        {
			            Trace.WriteLine("SingleThreadExecutor is shutting down");
			        }
			    },
			        TaskCreationOptions.LongRunning);
			}
		}

		public void Submit(T message)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("SingleThreadExecutor", "Object has been disposed.");
			}
			// Items are refused until Start is called.
			if (!active)
			{
				throw new InvalidOperationException("You can't sumit an item until Start is called, and even then, you might have to wait a few milliseconds before you can Submit. The Ready property will tell you when the queue is ready.");
			}
			collection.Add(message);
		}

		/// <summary>
		/// Blocks until the loop has processed every queued item and finished, so it must not be
		/// called from inside the action itself. After Stop, Start can create a new queue and task.
		/// </summary>
		public void Stop()
		{
			if (active)
			{
			    active = false;

			    collection.CompleteAdding();
			    Task.WaitAll(task);
			    collection.Dispose();
			    collection = null;
			}

		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && active)
			{
				Stop();
			}
		}

        /// <summary>
        /// disposed is set only after stopping, so later Start or Submit calls throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            disposed = true;
        }
    }
}

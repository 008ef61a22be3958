/*
 * Exposes an AsyncStreamBase as a read-only, forward-only System.IO.Stream. Every read path hands
 * its arguments to the wrapped object's ReadBufferAsync: ReadAsync returns that task, Read blocks
 * on it, and BeginRead wraps it in an AsyncReadResult. That result sets a ManualResetEvent and
 * calls the callback when the task ends, and EndRead waits on the event and returns the byte
 * count. Seeking, length, position, writing and flushing throw NotSupportedException.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public abstract partial class AsyncStreamBase
{
	private sealed partial class StreamAdapter : System.IO.Stream
	{
		/// <summary>
		/// The wrapped object; the adapter keeps no read state of its own.
		/// </summary>
		private readonly AsyncStreamBase m_stream;

		public StreamAdapter(AsyncStreamBase stream)
		{
			this.m_stream = stream;
		}

		/// <summary>
		/// Only reading is advertised, so callers that check CanSeek or CanWrite avoid the members
		/// below that throw.
		/// </summary>
		public override bool CanRead => true;

		public override bool CanSeek => false;

		public override bool CanWrite => false;

		/// <summary>
		/// Only the base disposal runs; the wrapped AsyncStreamBase is left untouched.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override long Length => throw new NotSupportedException();

		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		/// <summary>
		/// Of the three read paths, only this one forwards the caller's cancellation token.
		/// </summary>
		public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			return this.m_stream.ReadBufferAsync(buffer, offset, count, cancellationToken);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Blocks the caller until the read completes; like BeginRead, it cannot be cancelled.
			return TaskExtensions.GetResultBlocking(this.m_stream.ReadBufferAsync(buffer, offset, count, default));
		}

		/// <summary>
		/// The read starts at once, and if its task has already finished, the callback runs before
		/// BeginRead returns.
		/// </summary>
		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return new AsyncReadResult(state, callback, this.m_stream.ReadBufferAsync(buffer, offset, count, default));
		}

		internal sealed partial class AsyncReadResult : IAsyncResult
		{
			/// <summary>
			/// CompletedSynchronously is fixed by the task's state at construction, and the event
			/// starts signalled in that case so GetResult does not wait.
			/// </summary>
			public AsyncReadResult(object state, AsyncCallback callback, Task<int> task)
			{
				this.m_state = state;
				this.m_task = task;

				// Set IsCompletedSynchronously property
				this.m_completedSynchronously = this.m_task.IsCompleted;
				this.WaitEvent = new ManualResetEvent(this.m_completedSynchronously);

				// Setup notification
				if (this.m_completedSynchronously)
				{
					this.SetIsCompleted(true);
					callback?.Invoke(this);
				}
				else
				{
					// The lambda is started but not awaited. It records a failure first, then sets
					// the event, and only then calls the callback, so a callback that calls
					// EndRead finds the event already set.
					new Func<Task>(async () =>
					{
						try
						{
							await this.m_task.ConfigureAwait(false);
						}
						catch (IOException exception)
						{
							this.m_exception = exception;
						}
						catch (Exception exception)
						{
							this.m_exception = new IOException("Read error.", exception);
						}

						// Set event
						this.WaitEvent.Set();

						// Callback
						this.SetIsCompleted(true);
						callback?.Invoke(this);
					})();
				}
			}

			public object AsyncState => this.m_state;

			public WaitHandle AsyncWaitHandle => this.WaitEvent;

			public bool CompletedSynchronously => this.m_completedSynchronously;

			public bool IsCompleted => this.m_isCompleted;

			private void SetIsCompleted(bool value) => this.m_isCompleted = value;

			public int GetResult()
			{
				// Waits for the read; a failure recorded by the constructor's lambda is thrown here.
				this.WaitEvent.WaitOne();
				if (this.m_exception != null)
				{
					throw this.m_exception;
				}
				// A read that had already failed is wrapped as the constructor's lambda wraps it.
				try { return TaskExtensions.GetResultBlocking(this.m_task); }
				catch (Exception exception) when (!(exception is IOException)) { throw new IOException("Read error.", exception); }
			}

			private readonly object m_state;
			private readonly Task<int> m_task;
			private IOException m_exception;
			public readonly ManualResetEvent WaitEvent;
			private readonly bool m_completedSynchronously;
			private bool m_isCompleted;
		}

		/// <summary>
		/// Expects the AsyncReadResult from a BeginRead on this adapter, once per call; the cast
		/// rejects any other IAsyncResult.
		/// </summary>
		public override int EndRead(IAsyncResult asyncResult)
		{
			// End the read
			var result = (AsyncReadResult)asyncResult;

			// Read return value; the wait handle is released once the read has ended
			using (result.WaitEvent)
			{
				return result.GetResult();
			}
		}

		/// <summary>
		/// Seek, SetLength, Write and Flush throw, as CanSeek and CanWrite report.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override void Flush()
		{
			throw new NotSupportedException();
		}
	}
}

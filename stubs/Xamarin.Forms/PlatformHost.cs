// Stand-in for Xamarin.Forms (not the real library): the main thread and the phone's side of alerts and reports.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
	public static class PlatformHost
	{
		static readonly List<string> reports = new List<string>();
		static MainThreadContext context;
		static int work;

		// A new device: nothing saved.
		public static void Start()
		{
			Application.Salvate.Clear();
			Restart();
		}

		// The app closed and started again: what it saved stays.
		public static void Restart()
		{
			context = new MainThreadContext();
			lock (reports) reports.Clear();
			Interlocked.Exchange(ref work, 0);
			SynchronizationContext.SetSynchronizationContext(context);
			MessagingCenter.Clear();
		}

		/// <summary>
		/// Posted work runs only inside this loop, on the calling thread, unlike Xamarin.Forms on a
		/// device, whose main thread runs queued work without being driven.
		/// </summary>
		public static bool RunUntilSettled(int timeoutMs = 30000)
		{
			var c = context;
			var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			SynchronizationContext.SetSynchronizationContext(c);
			var quiet = false;
			while (true)
			{
				Action next;
				lock (c)
				{
					while (c.Queue.Count == 0)
					{
						var settled = Volatile.Read(ref work) <= 0 && (c.Operations <= 0 || c.Alerts.Count > 0);
						if (settled && quiet)
							return true;
						quiet = settled;
						var left = deadline - DateTime.UtcNow;
						if (left <= TimeSpan.Zero)
							return settled;
						Monitor.Wait(c, TimeSpan.FromMilliseconds(Math.Min(left.TotalMilliseconds, settled ? 20 : 50)));
					}
					next = c.Queue.Dequeue();
					quiet = false;
				}
				next();
			}
		}

		public static void Run(Action action)
		{
			Post(action);
			RunUntilSettled();
		}

		public static void BeginWork() => Interlocked.Increment(ref work);

		public static void EndWork()
		{
			Interlocked.Decrement(ref work);
			var c = context;
			if (c != null)
				lock (c) Monitor.PulseAll(c);
		}

		public static Alert CurrentAlert
		{
			get
			{
				var c = context;
				if (c == null)
					return null;
				lock (c) return c.Alerts.Count > 0 ? c.Alerts[c.Alerts.Count - 1] : null;
			}
		}

		public static void Report(string line)
		{
			lock (reports) reports.Add(line);
		}

		public static List<string> TakeReports()
		{
			lock (reports)
			{
				var taken = new List<string>(reports);
				reports.Clear();
				return taken;
			}
		}

		internal static void Post(Action action)
		{
			var c = context;
			if (c == null)
				action();
			else
				c.Post(_ => action(), null);
		}

		/// <summary>
		/// The alert is only recorded: nothing is shown, and its task completes only when Answer is
		/// called, unlike Xamarin.Forms, whose DisplayAlert shows a dialog that the user closes.
		/// </summary>
		internal static Task<bool> ShowAlert(string title, string message, string accept, string cancel)
		{
			var alert = new Alert(title, message, accept, cancel);
			var c = context;
			if (c != null)
				lock (c) c.Alerts.Add(alert);
			return alert.Result.Task;
		}

		internal static void CloseAlert(Alert alert, bool accept)
		{
			var c = context;
			Post(() =>
			{
				if (c != null)
					lock (c)
						if (!c.Alerts.Remove(alert))
							return;
				alert.Result.TrySetResult(accept);
			});
		}

		class MainThreadContext : SynchronizationContext
		{
			public readonly Queue<Action> Queue = new Queue<Action>();
			public readonly List<Alert> Alerts = new List<Alert>();
			public int Operations;

			public override void Post(SendOrPostCallback d, object state)
			{
				lock (this)
				{
					Queue.Enqueue(() => d(state));
					Monitor.PulseAll(this);
				}
			}

			public override void Send(SendOrPostCallback d, object state) => d(state);

			public override SynchronizationContext CreateCopy() => this;

			public override void OperationStarted()
			{
				lock (this) Operations++;
			}

			public override void OperationCompleted()
			{
				lock (this)
				{
					Operations--;
					Monitor.PulseAll(this);
				}
			}
		}
	}

	public class Alert
	{
		internal readonly TaskCompletionSource<bool> Result = new TaskCompletionSource<bool>();

		internal Alert(string title, string message, string accept, string cancel)
		{
			Title = title;
			Message = message;
			Accept = accept;
			Cancel = cancel;
		}

		public string Title { get; }
		public string Message { get; }
		public string Accept { get; }
		public string Cancel { get; }

		public void Answer(bool accept) => PlatformHost.CloseAlert(this, accept);
	}
}

// Stand-in for Xamarin.Forms (not the real library): the device (an Android phone), the main thread and MessagingCenter.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";

		/// <summary>
		/// Always Android here, and OnPlatform always returns its Android argument; in
		/// Xamarin.Forms these follow the running platform.
		/// </summary>
		public static string RuntimePlatform => Android;

		public static TargetPlatform OS => TargetPlatform.Android;

		public static T OnPlatform<T>(T iOS, T Android, T WinPhone) => Android;

		public static void BeginInvokeOnMainThread(Action action) => PlatformHost.Post(action);

		public static void OpenUri(Uri uri) => PlatformHost.Report("URI aperto: " + uri);
	}

	public static class MessagingCenter
	{
		static readonly List<Tuple<string, Type, Action<object>>> subscriptions = new List<Tuple<string, Type, Action<object>>>();

		public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
		{
			lock (subscriptions)
				subscriptions.Add(Tuple.Create(message, typeof(TSender), (Action<object>)(sender => callback((TSender)sender))));
		}

		public static void Send<TSender>(TSender sender, string message) where TSender : class
		{
			List<Tuple<string, Type, Action<object>>> matching;
			lock (subscriptions)
				matching = subscriptions.Where(s => s.Item1 == message && s.Item2 == typeof(TSender)).ToList();
			foreach (var subscription in matching)
				subscription.Item3(sender);
		}

		internal static void Clear()
		{
			lock (subscriptions)
				subscriptions.Clear();
		}
	}
}

namespace Xamarin.Forms.Xaml
{
	public enum XamlCompilationOptions { }
}

// Stand-in for Realm (Realms, not the real library): one in-memory store of live objects per process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Realms
{
	public abstract class RealmObject
	{
	}

	public class Realm
	{
		static readonly Realm istanza = new Realm();
		readonly List<RealmObject> oggetti = new List<RealmObject>();

		public static Realm GetInstance()
		{
			return istanza;
		}

		public IQueryable<T> All<T>() where T : RealmObject
		{
			return oggetti.OfType<T>().AsQueryable();
		}

		/// <summary>
		/// Works outside a write transaction and ignores update, unlike Realm, which throws there.
		/// </summary>
		public T Add<T>(T obj, bool update = false) where T : RealmObject
		{
			if (!oggetti.Contains(obj))
				oggetti.Add(obj);
			return obj;
		}

		public void RemoveRange<T>(IQueryable<T> range) where T : RealmObject
		{
			foreach (var o in range.ToList())
				oggetti.Remove(o);
		}

		public void Write(Action action)
		{
			action();
		}

		public Transaction BeginWrite()
		{
			return new Transaction();
		}
	}

	public class Transaction : IDisposable
	{
		public void Commit()
		{
		}

		public void Dispose()
		{
		}
	}
}

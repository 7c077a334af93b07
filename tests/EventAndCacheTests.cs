/*
 * Xunit tests for the string-backed Enum{T}, EnumUtils parsing, weak event handlers, WeakSet and
 * WeakMRUCache. The weak-reference tests create their targets inside helper methods marked
 * NoInlining, so no local in the test method still roots them. After GC.Collect and
 * WaitForPendingFinalizers, they can then check what happens once the target is gone.
 */
using System;
using System.Runtime.CompilerServices;
using Xunit;

namespace PtxUtils.Tests
{
	/// <summary>
	/// Holds the known values of Enum{Colours} as public static fields, as the EnumType marker
	/// requires.
	/// </summary>
	public class Colours : EnumType
	{
		public static readonly Enum<Colours> Red = new Enum<Colours>("Red");
		public static readonly Enum<Colours> Blue = new Enum<Colours>("Blue");
	}

	public enum Size { Small = 1, Large = 2 }

	public class EnumTests
	{
		[Fact]
		public void StringEnum_KnownValuesDefaultAndEquality()
		{
			// A fresh instance named "Red" counts as known, so values compare by name, not by
			// reference.
			Assert.True(Enum<Colours>.IsKnownValue(new Enum<Colours>("Red")));
			Assert.False(Enum<Colours>.IsKnownValue(new Enum<Colours>("Green")));
			Assert.True(Colours.Red == new Enum<Colours>("Red"));
			Assert.True(Colours.Red != Colours.Blue);
			// Blue orders before Red although Red is declared first, so ordering is not by
			// declaration.
			Assert.True(Colours.Blue.CompareTo(Colours.Red) < 0);
			// SetDefault changes shared static state: both Null and the parameterless constructor
			// now give Blue for every later use of Enum{Colours}.
			Enum<Colours>.SetDefault("Blue");
			Assert.Equal(Colours.Blue, Enum<Colours>.Null);
			Assert.Equal("Blue", new Enum<Colours>().ToString());
		}

		[Fact]
		public void ParseString_FallsBackToFirstValue()
		{
			Assert.Equal(Size.Large, EnumUtils.ParseString<Size>("large"));
			// An unknown name, a number that is not defined, and null all fall back to the first
			// value, Small. A defined number such as "2" parses, and names match
			// case-insensitively.
			Assert.Equal(Size.Small, EnumUtils.ParseString<Size>("Huge"));
			Assert.Equal(Size.Small, EnumUtils.ParseString<Size>("7"));
			Assert.Equal(Size.Large, EnumUtils.ParseString<Size>("2"));
			Assert.Equal(Size.Small, EnumUtils.ParseString<Size>(null));
			// A non-enum type argument is rejected.
			Assert.Throws<ArgumentException>(() => EnumUtils.ParseString<int>("1"));
		}
	}

	public class WeakEventTests
	{
		private class Subscriber
		{
			public int Calls;
			public void OnEvent(object sender, EventArgs e) { Calls++; }
			public void OnTyped(object sender, UnhandledExceptionEventArgs e) { Calls++; }
		}

		private event EventHandler Plain;
		private event EventHandler<UnhandledExceptionEventArgs> Typed;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private WeakReference SubscribeDeadSubscriber(ref int unregisterCalls)
		{
			var subscriber = new Subscriber();
			var calls = 0;
			// Each unregister callback counts its call and removes the weak handler from its own
			// event.
			Plain += EventHandlerUtils.MakeWeak(subscriber.OnEvent, h => { calls++; Plain -= h; });
			Typed += EventHandlerUtils.MakeWeak<UnhandledExceptionEventArgs>(subscriber.OnTyped, h => { calls++; Typed -= h; });
			Plain(this, EventArgs.Empty);
			Typed(this, new UnhandledExceptionEventArgs(null, false));
			Assert.Equal(2, subscriber.Calls);
			unregisterCalls = calls;
			// Only a weak reference escapes, so the subscriber is collectable once this method
			// returns.
			return new WeakReference(subscriber);
		}

		[Fact]
		public void MakeWeak_RunsWhileSubscriberLivesThenUnregistersOnce()
		{
			int unregisterCalls = 0;
			var weak = SubscribeDeadSubscriber(ref unregisterCalls);
			// While the subscriber lived, both raises reached it and no unregister ran.
			Assert.Equal(0, unregisterCalls);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.False(weak.IsAlive);
			Plain(this, EventArgs.Empty);
			Typed(this, new UnhandledExceptionEventArgs(null, false));
			// Raising each event after collection finds the target gone. The callback then removes
			// the handler, and each event becomes null because it had no other subscriber.
			Assert.Null(Plain);
			Assert.Null(Typed);
		}

		[Fact]
		public void MakeWeak_RejectsStaticHandlers()
		{
			// A static method has no target to hold weakly, so it is refused.
			Assert.Throws<ArgumentException>(() => EventHandlerUtils.MakeWeak(StaticHandler, h => { }));
			Assert.Throws<ArgumentNullException>(() => EventHandlerUtils.MakeWeak(null, h => { }));
		}

		private static void StaticHandler(object sender, EventArgs e) { }

		[Fact]
		public void WeakEventHandler_CallsUnregisterOnlyOnce()
		{
			var unregisterCalls = 0;
			var handler = MakeDeadHandler(() => unregisterCalls++);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			handler.Invoke(this, EventArgs.Empty);
			handler.Invoke(this, EventArgs.Empty);
			// Two invokes on a dead handler call unregister only once.
			Assert.Equal(1, unregisterCalls);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static WeakEventHandler<Subscriber> MakeDeadHandler(Action onUnregister)
		{
			return new WeakEventHandler<Subscriber>(new Subscriber().OnEvent, h => onUnregister());
		}

		[Fact]
		public void WeakSet_HoldsItemsWeakly()
		{
			var set = new WeakSet<object>();
			var kept = new object();
			set.Add(kept);
			AddGarbage(set);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			// Count still includes the collected entry, while enumeration yields only the live
			// one. CleanUpReferences drops the dead entry.
			Assert.Equal(2, set.Count);
			Assert.Equal(new[] { kept }, set);
			set.CleanUpReferences();
			Assert.Equal(1, set.Count);
			Assert.True(set.Contains(kept));
			Assert.True(set.Remove(kept));
			Assert.False(set.Contains(kept));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AddGarbage(WeakSet<object> set)
		{
			set.Add(new object());
		}
	}

	public class WeakMRUCacheTests
	{
		[Fact]
		public void Get_KeepsMostRecentStrongAndFindsEvictedWhileAlive()
		{
			// Keeps two values strongly. Traced order of strong holds: 1,0; then 2 drops 1, which
			// `one` keeps alive; then 1 is a weak hit with no load and drops 0; then 3 drops 2.
			// That makes four loads in all.
			var cache = new WeakMRUCache<int, string>(2);
			var loads = 0;
			Func<int, string> load = k => { loads++; return "v" + k + new string('!', 1); };
			var one = cache.Get(1, load);
			Assert.Equal("v0!", cache.Get(0, load)); // the default value is a key like any other
			cache.Get(2, load);
			cache.Get(1, load);
			cache.Get(3, load); // evicts 2, the least recently used
			Assert.Equal(4, loads);
			Assert.Same(one, cache.Get(1, load));
			Assert.Equal(4, loads);
			Assert.Contains(cache.Entries, e => e.Key == 3);
		}

		[Fact]
		public void Get_WeakHitAfterEvictionAndReloadAfterCollection()
		{
			var cache = new WeakMRUCache<int, object>(1);
			var kept = new object();
			cache.Get(1, k => kept);
			FillWithGarbage(cache);
			// 1 is out of the strong list, but alive: a weak hit, no load.
			Assert.Same(kept, cache.Get(1, k => throw new InvalidOperationException()));
			cache.Get(3, k => new object());
			GC.Collect();
			GC.WaitForPendingFinalizers();
			var reloaded = new object();
			// Key 2's value was only weakly held once 3 took the strong slot, so after collection
			// it is loaded again.
			Assert.Same(reloaded, cache.Get(2, k => reloaded));
			// A null loader for an unknown key gives null.
			Assert.Null(cache.Get(4, null));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FillWithGarbage(WeakMRUCache<int, object> cache)
		{
			cache.Get(2, k => new object());
		}

		[Fact]
		public void Get_ReentrantForSameKeyThrows()
		{
			var cache = new WeakMRUCache<string, string>(2);
			// A nested Get for the key already being loaded throws, and key 0 is tracked the same
			// way. Add refuses a present key until RemoveKey frees it.
			Assert.Throws<InvalidOperationException>(() => cache.Get("a", k => cache.Get("a", null)));
			// A nested Get for another key is allowed.
			Assert.Equal("b", cache.Get("c", k => cache.Get("b", x => x)));
			Assert.Throws<ArgumentException>(() => cache.Add("b", "again"));
			cache.RemoveKey("b");
			cache.Add("b", "again");
			var ints = new WeakMRUCache<int, string>(2);
			Assert.Throws<InvalidOperationException>(() => ints.Get(0, k => ints.Get(0, null)));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PtxUtils
{
	/// <summary>
	/// Utilities for creating weak event handlers.
	/// </summary>
	/// <remarks>
	/// In .NET, publishers usually keep strong references to their subscribers, since otherwise the
	/// subscribers will be unexpectedly garbage collected.  Unfortunately this can also lead to
	/// memory leaks, since the subscribers will not get garbage collected as long as they are
	/// subscribed to the publisher's events.  In order to break this strong reference, the
	/// subscribers need to explicitly unregister for events when the subscriber no longer needs
	/// to get events.  This can however be overly restrictive if the subscriber has no clear point
	/// at which to unregister.  This is where weak event handlers come in.
	/// </remarks>
	/// <example>
	/// <code>
	/// // Strong reference:
	/// button.Click += this.button_Click;
	/// // Weak reference:
	/// button.Click += EventHandlerUtils.MakeWeak(this.button_Click, h => button.Click -= h);
	/// </code>
	/// </example>
	public static class EventHandlerUtils
	{
		/// <summary>
		/// Create a weak event handler that wraps an EventHandler{E} using a WeakReference.
		/// </summary>
		/// <typeparam name="E">Event arguments type</typeparam>
		/// <param name="eventHandler">Event handler to make weak.  This can be any kind of instance
		/// method.</param>
		/// <param name="unregister">Callback to handle unregisteration</param>
		/// <returns>An EventHandler{E} that can be used to subscribe to an event.  This EventHandler can
		/// be used to remove the subscriber.</returns>
		public static EventHandler<E> MakeWeak<E>(EventHandler<E> eventHandler,
			UnregisterCallback<E> unregister) where E : EventArgs
		{
			if (eventHandler == null)
				throw new ArgumentNullException("eventHandler");
			// A weak reference needs a target object to track, so static methods and null targets
			// are rejected.
			if (eventHandler.Method.IsStatic || eventHandler.Target == null)
				throw new ArgumentException("Only instance methods are supported.", "eventHandler");

			// create an instance of a type like "WeakEventHandler{SubscriberType, E}".
			var weakHandlerType =
				typeof(WeakEventHandler<,>).MakeGenericType(eventHandler.Method.DeclaringType, typeof(E));
			var constructor =
				weakHandlerType.GetConstructor(new[] { typeof(EventHandler<E>), typeof(UnregisterCallback<E>)});
			var weakHandler = (IWeakEventHandler<E>)constructor.Invoke
				(new object[] { eventHandler, unregister });
			return weakHandler.Handler;
		}

		public static EventHandler MakeWeak(EventHandler eventHandler, UnregisterCallback unregister)
		{
			if (eventHandler == null)
				throw new ArgumentNullException("eventHandler");
			if (eventHandler.Method.IsStatic || eventHandler.Target == null)
				throw new ArgumentException("Only instance methods are supported.", "eventHandler");

			// create an instance of a type like "WeakEventHandler{SubscriberType}".
			var weakHandlerType = typeof(WeakEventHandler<>).MakeGenericType(eventHandler.Method.DeclaringType);
			var constructor = weakHandlerType.GetConstructor(
				new[] { typeof(EventHandler), typeof(UnregisterCallback) });
			var weakHandler = (IWeakEventHandler)constructor.Invoke
				(new object[] { eventHandler, unregister });
			return weakHandler.Handler;
		}
	}

	/// <summary>
	/// This is a general purpose method to provide a weak reference to an event handler.
	/// </summary>
	/// <typeparam name="T">The type of the object containing the method to be invoked</typeparam>
	/// <typeparam name="E">The EventArgs type for the event</typeparam>
	public class WeakEventHandler<T, E> : IWeakEventHandler<E> where T : class where E : EventArgs
	{
		/// <summary>Weak reference to the object containing the method to be invoked.</summary>
		private readonly WeakReference targetRef;

		/// <summary>A pointer to the event handling method. The first arg is the type of target, the
		/// second is the type of sender, and the last is the type of args.
		/// This is specialized to the subscriber type, so only the event handler's args are needed.
		/// </summary>
		private readonly OpenEventHandler openHandler;

		/// <summary>Handler method to register with .NET event handling system.
		/// The .NET event handling system registers/unregisters this (or another handler with the
		/// same delegate): we can remove event handlers at will, but it's up to the .NET framework
		/// to hold a strong reference to this handler.
		/// </summary>
		private readonly EventHandler<E> handler;

		/// <summary>Unregisteration callback.  This gets called when trying to be invoked but the
		/// subscriber has been deleted.</summary>
		private UnregisterCallback<E> unregister;

		/// <summary>Delegate type of openHandler</summary>
		private delegate void OpenEventHandler(T @this, object sender, E e);

		/// <summary> Initialize a new instance of the WeakEventHandler class with the given event
		/// handler and unregistration callback.
		/// </summary>
		/// <param name="eventHandler">Event handler</param>
		/// <param name="unregister">Unregister callback</param>
		/// <exception cref="ArgumentException">eventHandler must have a target (i.e. cannot be static).
		/// </exception>
		public WeakEventHandler(EventHandler<E> eventHandler, UnregisterCallback<E> unregister)
		{
			// Only the target is held weakly. The open delegate refers to the method alone, so
			// this handler does not keep the subscriber alive.
			targetRef = new WeakReference(eventHandler.Target);
			openHandler = (OpenEventHandler)Delegate.CreateDelegate(
				typeof(OpenEventHandler), null, eventHandler.Method);
			// Storing the delegate once means the same instance is handed out and passed to
			// unregister, so removing it from the event matches by reference.
			handler = Invoke;
			this.unregister = unregister;
		}

		/// <summary> This method gets called when the event happens.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Arguments for the event handler</param>
		public void Invoke(object sender, E e)
		{
			var target = (T)targetRef.Target;
			if (target != null)
			{
				openHandler.Invoke(target, sender, e);
				return;
			}

			// After the subscriber has been collected, unregister runs only on the first event
			// that fires. Later events do nothing.
			if (unregister == null)
				return;

			unregister(handler);
			// This is cleared after the call, so if unregister throws, it will be tried again on
			// the next event.
			unregister = null;
		}

		public EventHandler<E> Handler
		{
			get { return handler; }
		}

		public static implicit operator EventHandler<E>(WeakEventHandler<T, E> weh)
		{
			return weh.handler;
		}
	}

	/// <summary>
	/// This is a general purpose method to provide a weak reference to an event handler.
	/// </summary>
	/// <typeparam name="T">The type of the object containing the method to be invoked</typeparam>
	public class WeakEventHandler<T> : IWeakEventHandler where T : class
	{
		/// <summary>Weak reference to the object containing the method to be invoked.</summary>
		private readonly WeakReference targetRef;

		/// <summary>A pointer to the event handling method. The first arg is the type of target, the
		/// second is the type of sender, and the last is the type of args.
		/// This is specialized to the subscriber type, so only the event handler's args are needed.
		/// </summary>
		private readonly OpenEventHandler openHandler;

		/// <summary>Handler method to register with .NET event handling system.
		/// The .NET event handling system registers/unregisters this (or another handler with the
		/// same delegate): we can remove event handlers at will, but it's up to the .NET framework
		/// to hold a strong reference to this handler.
		/// </summary>
		private readonly EventHandler handler;

		/// <summary>Unregisteration callback.  This gets called when trying to be invoked but the
		/// subscriber has been deleted.</summary>
		private UnregisterCallback unregister;

		/// <summary>Delegate type of openHandler</summary>
		private delegate void OpenEventHandler(T @this, object sender, EventArgs e);

		/// <summary> Initialize a new instance of the WeakEventHandler class with the given event
		/// handler and unregistration callback.
		/// </summary>
		/// <param name="eventHandler">Event handler</param>
		/// <param name="unregister">Unregister callback</param>
		/// <exception cref="ArgumentException">eventHandler must have a target (i.e. cannot be static).
		/// </exception>
		public WeakEventHandler(EventHandler eventHandler, UnregisterCallback unregister)
		{
			targetRef = new WeakReference(eventHandler.Target);
			openHandler = (OpenEventHandler)Delegate.CreateDelegate
				(typeof(OpenEventHandler), null, eventHandler.Method);
			handler = Invoke;
			this.unregister = unregister;
		}

		/// <summary> This method gets called when the event happens.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Arguments for the event handler</param>
		public void Invoke(object sender, EventArgs e)
		{
			var target = (T)targetRef.Target;
			if (target != null)
			{
				openHandler.Invoke(target, sender, e);
				return;
			}

			if (unregister == null)
				return;

			unregister(handler);
			unregister = null;
		}

		public EventHandler Handler
		{
			get { return handler; }
		}

		public static implicit operator EventHandler(WeakEventHandler<T> weh)
		{
			return weh.handler;
		}
	}

	/// <summary>
	/// This class provides the capability of setting up a collection of objects as
	/// weak references.
	/// </summary>
	public sealed class WeakSet<T> : ICollection<T> where T : class
	{
		/// <summary>
		/// The set is keyed on the WeakReference objects, which use reference identity. Adding the
		/// same item twice therefore stores two entries, and Count includes dead ones until
		/// CleanUpReferences runs.
		/// </summary>
		private readonly HashSet<WeakReference> items = new HashSet<WeakReference>();

		/// <summary>
		/// Provides the ability to clean out the references whose targets have been
		/// garbage collected
		/// </summary>
		public void CleanUpReferences()
		{
			var deletedReferences = items.Where(weak => !weak.IsAlive).ToList();
			foreach (var weak in deletedReferences)
				items.Remove(weak);
		}

		/// <summary>
		/// Adds an item to the set.
		/// </summary>
		public void Add(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			items.Add(new WeakReference(item));
		}

		/// <summary>
		/// Removes all items from the set.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Determines whether an object is in the set.
		/// </summary>
		public bool Contains(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// The test uses reference equality or item.Equals against each live target. Collected
			// targets come back as null and are passed to Equals.
			return items.Select(weak => (T)weak.Target).Any(
				strong => ReferenceEquals(strong, item) || item.Equals(strong));
		}

		/// <summary>
		/// Copies the live elements of the set to an Array,
		/// starting at a particular Array index.
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex)
		{
			foreach (var item in this)
				array[arrayIndex++] = item;
		}

		/// <summary>
		/// Removes an object from the set.
		/// </summary>
		public bool Remove(T item)
		{
			WeakReference existing = null;
			// The whole set is scanned and only the last matching entry is removed. Duplicates
			// added earlier stay.
			foreach (var weak in items)
			{
				var strong = (T) weak.Target;
				if (ReferenceEquals(strong, item) || item.Equals(strong))
					existing = weak;
			}

			if (existing != null)
			{
				items.Remove(existing);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the number of stored references, including those whose targets have been collected.
		/// </summary>
		public int Count {get {return items.Count;}}

		/// <summary>Indicates the set is not read-only</summary>
		public bool IsReadOnly {get { return false;}}

		public IEnumerator<T> GetEnumerator()
		{
			return items.Select(weak => (T)weak.Target).Where(target => target != null).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

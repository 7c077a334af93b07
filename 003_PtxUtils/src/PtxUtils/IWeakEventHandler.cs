using System;

namespace PtxUtils
{
	/// <summary>
	/// A weak event handler for an EventHandler{E}: Handler is the delegate to subscribe.
	/// </summary>
	public interface IWeakEventHandler<E> where E : EventArgs
	{
		EventHandler<E> Handler { get; }
	}

	/// <summary>
	/// A weak event handler for a plain EventHandler: Handler is the delegate to subscribe.
	/// </summary>
	public interface IWeakEventHandler
	{
		EventHandler Handler { get; }
	}
}

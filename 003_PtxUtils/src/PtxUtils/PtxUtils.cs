using System;
using JetBrains.Annotations;

namespace PtxUtils {
  /// <summary>
  /// A delegate used to support Subject.Unsubscribe() functionality for thread safety.
  /// It makes certain that an event handler or notification
  /// is no longer honored even if the event is already playing.
  /// </summary>
  /// <typeparam name="E">EventArgs from .Net 'EventHandler' model</typeparam>
  /// <param name="eventHandler">event to Accept/Reject</param>
  public delegate void UnregisterCallback<E>([NotNull] EventHandler<E> eventHandler) where E : EventArgs;

  /// <summary>
  /// The same callback for a plain .Net 'EventHandler'.
  /// </summary>
  /// <param name="eventHandler">event to Accept/Reject</param>
  public delegate void UnregisterCallback([NotNull] EventHandler eventHandler);
}

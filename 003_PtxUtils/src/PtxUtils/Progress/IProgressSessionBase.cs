using System;
using JetBrains.Annotations;

namespace PtxUtils.Progress {
  /// <summary>
  /// IProgressSessionBase represents an ongoing progress dialog session.
  /// </summary>
  public interface IProgressSessionBase : IDisposable {
    /// <summary>
    /// Gets/Sets the ability to abort the session.
    /// </summary>
    [PublicAPI]
    bool AllowAbort { get; set; }

    /// <summary>
    /// For Cancelable sessions, will return true if the user has requested cancellation.
    /// </summary>
    [PublicAPI]
    bool Cancelled { get; }

    /// <summary>
    /// Gets/Sets the Status message displayed near the progress indicator.
    /// </summary>
    [PublicAPI]
    string Text { get; set; }
  }
}

using JetBrains.Annotations;

namespace PtxUtils.Progress {
  /// <summary>
  /// IProgressSession represents an ongoing progress dialog session.
  /// </summary>
  public interface IProgressSession : IProgressSessionBase {
    /// <summary>
    /// Gets/Sets the Progress indicator value.
    /// </summary>
    [PublicAPI]
    int Value { get; set; }

    /// <summary>
    /// Increments the Progress indicator value.
    /// </summary>
    /// <param name="val">Amount to increment</param>
    [PublicAPI]
    void Incr(int val);
  }
}

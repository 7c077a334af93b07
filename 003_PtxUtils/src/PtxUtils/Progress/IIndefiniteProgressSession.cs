using JetBrains.Annotations;

namespace PtxUtils.Progress {
  /// <summary>
  /// Unlike IProgressSession, it has no Value, and Incr takes no amount, so it only pulses.
  /// </summary>
  public interface IIndefiniteProgressSession : IProgressSessionBase {
    /// <summary>
    /// Pulse the Progress display.
    /// </summary>
    [PublicAPI]
    void Incr();
  }
}

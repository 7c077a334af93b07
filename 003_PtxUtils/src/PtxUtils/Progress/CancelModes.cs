namespace PtxUtils.Progress {
  /// <summary>
  /// NonCancelable is explicitly 0, so a default CancelModes value disables both Cancel and Abort.
  /// </summary>
  [StableAPI]
  public enum CancelModes {
    /// <summary>
    /// Disables the [Cancel] and [Abort] controls.
    /// </summary>
    [StableAPI]
    NonCancelable = 0,

    /// <summary>
    /// Enables only the Cancel control.
    /// </summary>
    [StableAPI]
    Cancelable,

    /// <summary>
    /// Enables both the Cancel and Abort controls.
    /// </summary>
    [StableAPI]
    Abortable
  }
}

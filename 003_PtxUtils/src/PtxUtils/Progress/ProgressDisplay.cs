using System;
using JetBrains.Annotations;

namespace PtxUtils.Progress {
  /// <summary>
  /// An interface for realizing an actual UI.
  /// </summary>
  public interface ProgressDisplay {
    /// <summary>
    /// Called by ProgressSession to set the optional progress Text value.
    /// </summary>
    [PublicAPI]
    void SetProgressText(string text);

    /// <summary>
    /// Called by ProgressSession to set the progress Value.
    /// </summary>
    [PublicAPI]
    void SetProgressValue(double val);
  }
}

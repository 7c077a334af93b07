using JetBrains.Annotations;

namespace PtxUtils.Progress {
  /// <summary>
  /// Title is the only member, and each accessor carries its own StableAPI mark.
  /// </summary>
  [StableAPI]
  public interface IProgressControl {
    /// <summary>
    /// Gets/Sets the Title text to be displayed above the progress indicator.
    /// </summary>
    [StableAPI]
    string Title { [StableAPI] get; [StableAPI] set; }
  }
}

namespace PtxUtils.UndoRedo {
  /// <summary>
  /// T is contravariant, so an IDeepEquatable&lt;Base&gt; can be used where
  /// IDeepEquatable&lt;Derived&gt; is expected.
  /// </summary>
  public interface IDeepEquatable<in T> {
    /// <summary>
    ///   DeepEquals to support circular references
    /// </summary>
    bool DeepEquals(T other);
  }
}

namespace ChromaAlerts.Annotations
{
  /// <summary>
  /// Each condition has an explicit value, so reordering the members does not change their numbers
  /// 0..3.
  /// </summary>
  public enum AssertionConditionType
  {
    /// <summary>
    /// Indicates that the marked value should be <c>true</c>
    /// </summary>
    IS_TRUE = 0,

    /// <summary>
    /// Indicates that the marked value should be <c>false</c>
    /// </summary>
    IS_FALSE = 1,

    /// <summary>
    /// Indicates that the marked value should be <c>null</c>
    /// </summary>
    IS_NULL = 2,

    /// <summary>
    /// Indicates that the marked value should be not <c>null</c>
    /// </summary>
    IS_NOT_NULL = 3,
  }
}

/*
 * Flag values for how a collection is read or changed, combinable bitwise.
 */
using System;

namespace ChromaAlerts.Annotations
{
  [Flags]
  public enum CollectionAccessType
  {
    None      = 0,
    Read      = 1,
    ModifyExistingContent = 2,
    UpdatedContent = 6
  }
}

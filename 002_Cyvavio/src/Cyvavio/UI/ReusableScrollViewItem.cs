using UnityEngine;

namespace Cyvavio.UI
{
  /// <summary>
  /// Scroller item that is recycled; override PrepareForReuse to clear state left from its previous
  /// index.
  /// </summary>
  public abstract class ReusableScrollViewItem : MainThreadBehaviour
  {
    // INTERFACE TO THE OUTSIDE WORLD (for the item!)
    public virtual void PrepareForReuse()
    {
    }
  }
}

using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Told by an APHorizontalScrollRectSnap below it which item is shown.
    /// </summary>
    public interface IScrollRectSnap
    {
        /// <summary>
        /// The snap settled on another item; itemIndex is 0-based.
        /// </summary>
        void OnChangeItem(int itemIndex, RectTransform item);

        /// <summary>
        /// The item was shown again (also when the index did not change).
        /// </summary>
        void OnUpdateItem(int itemIndex, RectTransform item);
    }
}

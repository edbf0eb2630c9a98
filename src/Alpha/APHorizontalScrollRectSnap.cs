using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Pages through items one at a time: only the current item shows. It tells the IScrollRectSnap
    /// on its parents about each move.
    /// </summary>
    public class APHorizontalScrollRectSnap : MonoBehaviour
    {
        [SerializeField]
        private RectTransform[] items;

        private int index;

        private void Start()
        {
            Move(index, true);
        }

        /// <summary>
        /// Snaps to the item at index, kept within the items. The move is shown at once; immediately
        /// is kept for callers that ask for no scrolling.
        /// </summary>
        public void Move(int index, bool immediately)
        {
            index = Mathf.Clamp(index, 0, items.Length - 1);
            bool changed = index != this.index;
            this.index = index;
            for (int i = 0; i < items.Length; i++)
            {
                items[i].gameObject.SetActive(i == index);
            }

            IScrollRectSnap listener = GetComponentInParent<IScrollRectSnap>();
            if (listener == null)
                return;
            if (changed)
            {
                listener.OnChangeItem(index, items[index]);
            }
            listener.OnUpdateItem(index, items[index]);
        }

        public void Prev(bool immediately)
        {
            Move(index - 1, immediately);
        }

        public void Next(bool immediately)
        {
            Move(index + 1, immediately);
        }
    }
}

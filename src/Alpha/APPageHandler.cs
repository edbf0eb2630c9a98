using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// A page shown by APPageManager, one at a time; the manager tells it when it enters and leaves.
    /// </summary>
    public class APPageHandler : MonoBehaviour
    {
        public virtual void OnWillEnter(object param)
        {
        }

        public virtual void OnDidEnter(object param)
        {
        }

        public virtual void OnWillLeave()
        {
        }

        public virtual void OnDidLeave()
        {
        }
    }
}

using System;
using System.Collections;
using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// A popup shown by APPopupManager. Opening and closing each play for a short time, during which
    /// IsPlayingAnimation is true; the caller's callback gets Hide's result once the popup has closed.
    /// </summary>
    public class APPopupHandler : MonoBehaviour
    {
        const float AnimationTime = 0.3f;

        private Action<object> callback;
        private Coroutine openCoroutine;
        private bool isHiding;

        public bool IsPlayingAnimation { get; private set; }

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

        /// <summary>
        /// Called by APPopupManager.Show once the popup is on top of the stack.
        /// </summary>
        internal void Open(object param, Action<object> callback)
        {
            this.callback = callback;
            isHiding = false;
            IsPlayingAnimation = true;
            gameObject.SetActive(true);
            OnWillEnter(param);
            openCoroutine = StartCoroutine(CoOpen(param));
        }

        public void Hide()
        {
            Hide(null);
        }

        /// <summary>
        /// Closes the popup; a second Hide while it closes is ignored, so the first result wins.
        /// </summary>
        public void Hide(object result)
        {
            if (isHiding || !gameObject.activeInHierarchy)
                return;

            isHiding = true;
            if (openCoroutine != null)
            {
                StopCoroutine(openCoroutine);
                openCoroutine = null;
            }
            IsPlayingAnimation = true;
            OnWillLeave();
            StartCoroutine(CoClose(result));
        }

        IEnumerator CoOpen(object param)
        {
            yield return Wait();
            openCoroutine = null;
            IsPlayingAnimation = false;
            OnDidEnter(param);
        }

        IEnumerator CoClose(object result)
        {
            yield return Wait();
            IsPlayingAnimation = false;
            OnDidLeave();
            gameObject.SetActive(false);
            APPopupManager.Remove(this);

            // Cleared before the call, since the callback may show this popup again.
            Action<object> done = callback;
            callback = null;
            if (done != null)
            {
                done(result);
            }
        }

        /// <summary>
        /// Waits in unscaled time, so fast forward does not speed up the popups.
        /// </summary>
        IEnumerator Wait()
        {
            for (float time = 0; time < AnimationTime; time += Time.unscaledDeltaTime)
            {
                yield return null;
            }
        }
    }
}

using System.Collections;
using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Shows one page at a time, known by its GameObject's name; a change plays for a short time.
    /// </summary>
    public class APPageManager : Singleton<APPageManager>
    {
        const float TransitionTime = 0.3f;

        [SerializeField]
        private APPageHandler[] pages;
        [SerializeField]
        private string firstPage;

        private APPageHandler current;
        private bool isPlaying;

        public static bool IsPlayingTransition { get { return Instance.isPlaying; } }

        /// <summary>
        /// The page shown, or the one being entered while a change plays.
        /// </summary>
        public static APPageHandler CurrentPage { get { return Instance.current; } }

        private void Start()
        {
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].gameObject.SetActive(false);
            }
            Change(firstPage);
        }

        public static void Change(string name)
        {
            Instance.StartCoroutine(Instance.CoChange(name));
        }

        /// <summary>
        /// The old page is told it will leave and the new one that it will enter; after the
        /// transition the old page did leave (and hides) and the new one did enter. A change asked
        /// for while another plays waits for it.
        /// </summary>
        IEnumerator CoChange(string name)
        {
            APPageHandler next = null;
            for (int i = 0; i < pages.Length; i++)
            {
                if (pages[i].name == name)
                {
                    next = pages[i];
                }
            }
            if (next == null)
            {
                Debug.LogError("APPageManager: no page " + name);
                yield break;
            }

            while (isPlaying)
            {
                yield return null;
            }
            isPlaying = true;

            APPageHandler prev = current;
            current = next;
            if (prev != null)
            {
                prev.OnWillLeave();
            }
            next.gameObject.SetActive(true);
            next.OnWillEnter(null);

            for (float time = 0; time < TransitionTime; time += Time.unscaledDeltaTime)
            {
                yield return null;
            }

            if (prev != null)
            {
                prev.OnDidLeave();
                if (prev != next)
                {
                    prev.gameObject.SetActive(false);
                }
            }
            isPlaying = false;
            next.OnDidEnter(null);
        }
    }
}

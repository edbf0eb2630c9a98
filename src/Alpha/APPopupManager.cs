using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Shows popups by their GameObject's name, stacked; the last one shown is on top.
    /// </summary>
    public class APPopupManager : Singleton<APPopupManager>
    {
        [SerializeField]
        private APPopupHandler[] popups;

        private List<APPopupHandler> stack = new List<APPopupHandler>();

        /// <summary>
        /// The top popup, or null when none is open.
        /// </summary>
        public static APPopupHandler CurrentPopup
        {
            get
            {
                List<APPopupHandler> list = Instance.stack;
                return list.Count > 0 ? list[list.Count - 1] : null;
            }
        }

        public static void Show(string name, APPageHandler page)
        {
            Show(name, page, null, null);
        }

        public static void Show(string name, APPageHandler page, object param)
        {
            Show(name, page, param, null);
        }

        public static void Show(string name, APPageHandler page, Action<object> callback)
        {
            Show(name, page, null, callback);
        }

        /// <summary>
        /// The param reaches the popup's OnWillEnter and OnDidEnter; the callback gets Hide's
        /// result after the popup has closed. A popup already open is not shown twice.
        /// </summary>
        public static void Show(string name, APPageHandler page, object param, Action<object> callback)
        {
            APPopupManager manager = Instance;
            APPopupHandler popup = null;
            for (int i = 0; i < manager.popups.Length; i++)
            {
                if (manager.popups[i].name == name)
                {
                    popup = manager.popups[i];
                }
            }
            if (popup == null)
            {
                Debug.LogError("APPopupManager: no popup " + name);
                return;
            }
            if (manager.stack.Contains(popup))
                return;

            manager.stack.Add(popup);
            popup.Open(param, callback);
        }

        internal static void Remove(APPopupHandler popup)
        {
            Instance.stack.Remove(popup);
        }
    }
}

using System;
using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// A switch drawn by two objects: on shows while it is on, off while it is off.
    /// </summary>
    public class UGUIToggle : MonoBehaviour
    {
        [SerializeField]
        private GameObject on;
        [SerializeField]
        private GameObject off;

        /// <summary>
        /// Told the new value when the player taps the switch (wired like a UI event).
        /// </summary>
        public Action<bool> onValueChanged;

        public bool IsOn
        {
            get { return on.activeSelf; }
            set
            {
                on.SetActive(value);
                off.SetActive(!value);
            }
        }

        /// <summary>
        /// A tap flips the switch and reports the new value.
        /// </summary>
        public void OnClick()
        {
            IsOn = !IsOn;
            if (onValueChanged != null)
            {
                onValueChanged(IsOn);
            }
        }
    }
}

// Stand-in for Unity's UnityEngine.UI (uGUI): Graphic, Image, Slider, InputField as plain components holding values.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Base of every coloured UI element (Image here, TextMeshPro in TMPro).</summary>
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>Kept between 0 and 1, as Unity does.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    /// <summary>The listeners a UI control calls when its value changes (Unity wires them in the scene);
    /// copied with the control by Instantiate.</summary>
    [Serializable]
    public class ValueChangedEvent<T>
    {
        List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T value)
        {
            foreach (var call in listeners.ToArray())
                call(value);
        }
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private bool m_Interactable = true;

        /// <summary>Called with the new value whenever value changes.</summary>
        public ValueChangedEvent<float> onValueChanged = new ValueChangedEvent<float>();

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; this.value = m_Value; }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; this.value = m_Value; }
        }

        /// <summary>Clamped to minValue..maxValue; a change calls onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (v == m_Value)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = string.Empty;

        /// <summary>Called with the new text whenever text changes.</summary>
        public ValueChangedEvent<string> onValueChanged = new ValueChangedEvent<string>();

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (v == m_Text)
                    return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}

// Stand-in for the TextMesh Pro package (TMPro): text components holding their text and colour.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = string.Empty;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    /// <summary>Text drawn in the world (blocks, balls, score pops).</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>Text drawn on a canvas (pages and popups).</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

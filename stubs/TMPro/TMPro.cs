// Stand-in for TextMesh Pro (plain): a text graphic whose text shows on the console, which stands
// for the screen, and the font asset base class.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        string m_Text;

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                Console.WriteLine("[screen] {0}: {1}", name, value);
            }
        }
    }

    public class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
        public int materialHashCode;

        public int instanceID { get { return GetInstanceID(); } }
    }
}

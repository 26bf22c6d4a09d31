// Stand-in for the engine's UI and TextMeshPro, which can't be had here: the text widget a sign draws its
// text with, holding what the plug-in sets on it. Nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
        public Material fontSharedMaterial;
    }
}

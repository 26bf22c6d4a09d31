using TMPro;
using UnityEngine;

namespace Quariza.Signs.Example
{
    // The engine's and the loader's part: a player, signs as the game builds them, the plug-in, frames.
    public static class World
    {
        // A font material with TextMeshPro's face, glow and underlay properties.
        public static readonly Material Font = new Material("_FaceColor", "_GlowColor", "_GlowPower", "_GlowOuter",
            "_GlowInner", "_GlowOffset", "_UnderlayColor", "_UnderlayOffsetX", "_UnderlayOffsetY", "_UnderlayDilate",
            "_UnderlaySoftness");

        public static Player Spawn()
        {
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            return Player.m_localPlayer;
        }

        // A sign z metres in front of the player at the origin. As from a prefab, it wakes only once its view,
        // text and widget are set; unwritten, its ZDO holds no text.
        public static Sign Build(string text, float z, bool written = true)
        {
            var go = new GameObject("Sign");
            go.SetActive(false);
            go.transform.position = new Vector3(0f, 0f, z);
            var view = go.AddComponent<ZNetView>();
            if (written)
                view.GetZDO().Set(ZDOVars.s_text, text);
            var sign = go.AddComponent<Sign>();
            sign.m_textWidget = go.AddComponent<TMP_Text>();
            sign.m_textWidget.text = text;
            sign.m_textWidget.fontSharedMaterial = Font;
            go.SetActive(true);
            return sign;
        }

        // The chain loader adds each plug-in's type to its manager object, which wakes it.
        public static SignsPlugin Load()
        {
            return (SignsPlugin)new GameObject("BepInEx_Manager").AddComponent(typeof(SignsPlugin));
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Time.RunFrame(1f / 60f);
        }
    }
}

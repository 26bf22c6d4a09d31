using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Quariza.Signs
{
    // Reads sign text the way TextMeshPro draws it: rich-text tags are hidden, and <color=...> or <#...>
    // colors the characters up to its </color>.
    internal static class SignColors
    {
        // The names TextMeshPro knows, with its values.
        static readonly Dictionary<string, Color> Names = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = new Color(1f, 0f, 0f),
            ["green"] = new Color(0f, 1f, 0f),
            ["blue"] = new Color(0f, 0f, 1f),
            ["yellow"] = new Color(1f, 0.92f, 0.016f),
            ["orange"] = new Color(1f, 128 / 255f, 0f),
            ["purple"] = new Color(160 / 255f, 32 / 255f, 240 / 255f),
            ["white"] = new Color(1f, 1f, 1f),
            ["black"] = new Color(0f, 0f, 0f),
        };

        public static bool HasVisibleText(string text)
        {
            return Fold(text, default, out _) > 0;
        }

        // The mean of the colors the visible characters are drawn in; text with none glows the neon color.
        public static Color Blended(string text, Color neon)
        {
            int count = Fold(text, neon, out Color sum);
            return count == 0 ? neon : sum / count;
        }

        // The same hue at full strength, so a dark color still lights.
        public static Color ForLight(Color glow)
        {
            float max = Math.Max(glow.r, Math.Max(glow.g, glow.b));
            return max <= 0f ? new Color(0f, 0f, 0f) : new Color(glow.r / max, glow.g / max, glow.b / max);
        }

        // Walks the text once: tags open and close colors, and each visible character adds the color in force
        // to sum. Returns how many visible characters there are.
        static int Fold(string text, Color neon, out Color sum)
        {
            sum = new Color(0f, 0f, 0f, 0f);
            if (string.IsNullOrEmpty(text))
                return 0;
            var open = new List<Color>();
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // A '<' with no '>' after it is plain text.
                int end = text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (end > i)
                {
                    Tag(text.Substring(i + 1, end - i - 1), open, neon);
                    i = end;
                }
                else if (!char.IsWhiteSpace(text[i]))
                {
                    sum += open.Count > 0 ? open[open.Count - 1] : neon;
                    count++;
                }
            }
            return count;
        }

        static void Tag(string tag, List<Color> open, Color neon)
        {
            if (tag.Equals("/color", StringComparison.OrdinalIgnoreCase))
            {
                if (open.Count > 0)
                    open.RemoveAt(open.Count - 1);
                return;
            }
            string value = tag.StartsWith("color=", StringComparison.OrdinalIgnoreCase) ? tag.Substring(6) : tag.StartsWith("#") ? tag : null;
            if (value == null)
                return;
            // A value that can't be read keeps the color in force until its </color>.
            Color current = open.Count > 0 ? open[open.Count - 1] : neon;
            open.Add(TryParse(value.Trim('"', '\''), out Color color) ? color : current);
        }

        // #RGB, #RGBA, #RRGGBB, #RRGGBBAA or a name.
        static bool TryParse(string value, out Color color)
        {
            if (Names.TryGetValue(value, out color))
                return true;
            string hex = value.StartsWith("#") ? value.Substring(1) : "";
            int step = hex.Length <= 4 ? 1 : 2;
            if ((hex.Length != 3 * step && hex.Length != 4 * step) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, null, out _))
                return false;
            float max = step == 1 ? 15f : 255f;
            float Channel(int k) => k * step < hex.Length ? Convert.ToInt32(hex.Substring(k * step, step), 16) / max : 1f;
            color = new Color(Channel(0), Channel(1), Channel(2), Channel(3));
            return true;
        }
    }
}

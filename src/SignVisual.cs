using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Quariza.Signs
{
    // Per-sign visuals: text color, an optional distance limit on the text, the neon material and a point light.
    // Signs are refreshed a slice per frame. Lights are capped at the game's light limit, farthest evicted first,
    // and fade their intensity in and out. Neon materials are pooled per look and shared between signs.
    internal sealed class SignVisual : MonoBehaviour
    {
        static readonly List<SignVisual> All = new List<SignVisual>();
        // the signs actually holding a light slot
        static readonly List<SignVisual> Lit = new List<SignVisual>();
        // lights that are on or still fading out
        static readonly List<SignVisual> LightOn = new List<SignVisual>();
        // round-robin so the per-sign visibility work stays bounded no matter how many signs a world has
        static int _cursor;
        // materials are pooled per look so signs with the same look share one material
        static Dictionary<int, Material> _materials = new Dictionary<int, Material>();

        const float LightRange = 40f;

        TMP_Text _text;
        ZNetView _view;
        Color _origColor;
        Color _glowColor;
        Material _origMaterial;
        // last text folded, so the color math only reruns on an edit
        string _lastText;
        bool _known;
        bool _hasText;
        bool _glowing;
        Light _light;
        bool _slot;
        float _lightDist;

        const float FadeSpeed = 2.5f;
        const float SwapMargin = 3f;

        float _fade;
        float _baseIntensity;
        float _side;
        int _lightKey;

        public static void Attach(Sign sign)
        {
            if (sign != null && sign.GetComponent<SignVisual>() == null)
                sign.gameObject.AddComponent<SignVisual>();
        }

        public static void AttachAll()
        {
            foreach (Sign sign in UnityEngine.Object.FindObjectsByType<Sign>(FindObjectsSortMode.None))
                Attach(sign);
        }

        // Re-evaluate every sign. Also replaces the material pool, since a reload can change brightness
        // and a stale material would keep the old glow.
        public static void ApplyAll()
        {
            // Swap in the new pool before Apply so every sign builds fresh materials, and destroy
            // the old ones only afterwards, once nothing points at them.
            var old = _materials;
            _materials = new Dictionary<int, Material>();
            // Backwards in case Apply changes All while the loop runs.
            for (int i = All.Count - 1; i >= 0; i--)
                All[i].Apply();
            DestroyMaterials(old);
        }

        static void DestroyMaterials(Dictionary<int, Material> set)
        {
            foreach (Material m in set.Values)
                if (m != null)
                    UnityEngine.Object.Destroy(m);
            set.Clear();
        }

        public static void DetachAll()
        {
            // Iterate a copy, because Destroy fires OnDisable, which removes the sign from All.
            foreach (SignVisual v in All.ToArray())
            {
                v.Restore();
                UnityEngine.Object.Destroy(v);
            }
            All.Clear();
            Lit.Clear();
            LightOn.Clear();
            DestroyMaterials(_materials);
        }

        // A slice of the signs each frame, so the whole world refreshes over a few frames without one big hitch.
        public static void TickSlice()
        {
            if (All.Count == 0)
                return;
            Player local = Player.m_localPlayer;
            TrimLights();
            // About one thirtieth of the signs per frame, never fewer than one, so the whole set
            // cycles roughly every 30 frames whatever the count.
            int budget = Mathf.Max(1, All.Count / 30);
            for (int i = 0; i < budget && All.Count > 0; i++)
            {
                // The cursor is checked before each use because All can shrink between frames.
                if (_cursor >= All.Count)
                    _cursor = 0;
                All[_cursor++].Tick(local);
            }
        }

        static int LightCap()
        {
            int limit = LightLod.m_lightLimit;
            // A negative light limit means no limit.
            return limit < 0 ? int.MaxValue : limit;
        }

        static SignVisual Farthest()
        {
            SignVisual far = null;
            for (int i = 0; i < Lit.Count; i++)
                if (far == null || Lit[i]._lightDist > far._lightDist)
                    far = Lit[i];
            return far;
        }

        // The cap follows the game's light limit, which can drop at any time; release the farthest lights
        // until the count fits again.
        static void TrimLights()
        {
            int cap = LightCap();
            // Each release removes one entry from Lit, so this loop always ends.
            while (Lit.Count > cap)
                Farthest().ReleaseSlot();
        }

        // Bring every light's intensity a step toward its sign's state, once per frame for all signs.
        public static void FadeLights()
        {
            if (LightOn.Count == 0)
                return;
            float step = Time.unscaledDeltaTime * FadeSpeed;
            // Backwards, since entries are removed during the loop.
            for (int i = LightOn.Count - 1; i >= 0; i--)
            {
                SignVisual v = LightOn[i];
                if (v == null || v._light == null)
                {
                    LightOn.RemoveAt(i);
                    continue;
                }
                // Fade runs on unscaled time at FadeSpeed per second, so a full fade takes 0.4 s
                // and keeps going while the game is paused.
                v._fade = Mathf.MoveTowards(v._fade, v._slot ? 1f : 0f, step);
                // A light that still holds its slot stays in LightOn even at 0, so it can fade
                // back in.
                if (v._fade <= 0f && !v._slot)
                {
                    // gone dark: release it rather than keep drawing a 0-intensity light every frame
                    v._light.enabled = false;
                    LightOn.RemoveAt(i);
                    continue;
                }
                float intensity = v._baseIntensity * v._fade;
                if (!Mathf.Approximately(v._light.intensity, intensity))
                    v._light.intensity = intensity;
            }
        }

        void Awake()
        {
            var sign = GetComponent<Sign>();
            _text = sign != null ? sign.m_textWidget : null;
            _view = GetComponent<ZNetView>();
            if (_text == null)
                return;
            _origColor = _text.color;
            _origMaterial = _text.fontSharedMaterial;
        }

        void OnEnable()
        {
            All.Add(this);
            Apply();
        }

        void OnDisable()
        {
            All.Remove(this);
            LightOff();
        }

        void OnDestroy()
        {
            LightOff();
            if (_light != null)
                UnityEngine.Object.Destroy(_light.gameObject);
        }

        public void Apply()
        {
            if (_text == null)
                return;
            // Neon overrides the custom color, and the original color is used only when both are
            // off.
            _text.color = SignsPlugin.NeonOn ? SignsPlugin.Neon : SignsPlugin.CustomOn ? SignsPlugin.Custom : _origColor;
            // with the limit off nothing else will write this, so make sure text that was hidden reappears
            if (!SignsPlugin.LimitDistance)
                _text.enabled = true;
            // Clearing _known makes SyncNeon recompute text state and material against the current
            // settings.
            _known = false;
            Player local = Player.m_localPlayer;
            SyncNeon();
            UpdateLight(_text.enabled, DistanceTo(local), local);
        }

        void Tick(Player player)
        {
            if (_text == null)
                return;
            float dist = DistanceTo(player);
            // With no local player, text stays shown and DistanceTo returns 0.
            bool show = !SignsPlugin.LimitDistance || player == null || dist <= SignsPlugin.Distance;
            if (_text.enabled != show)
                _text.enabled = show;
            SyncNeon();
            UpdateLight(show, dist, player);
        }

        float DistanceTo(Player p)
        {
            return p != null ? Vector3.Distance(p.transform.position, transform.position) : 0f;
        }

        void Restore()
        {
            if (_text != null)
            {
                _text.color = _origColor;
                RestoreMaterial();
                _text.enabled = true;
            }
            _glowing = false;
            LightOff();
        }

        void SyncNeon()
        {
            string current = _text.text;
            // The first pass always refreshes, since _lastText starts out null.
            bool refresh = !_known || current != _lastText;
            if (refresh)
            {
                _known = true;
                _lastText = current;
                _hasText = HasText(current);
                _glowColor = SignColors.Blended(current, SignsPlugin.Neon);
            }
            bool wantNeon = SignsPlugin.NeonOn && _hasText;
            if (wantNeon)
            {
                // Material lookup only on a text change or when neon is switching on, not on every
                // tick.
                if (refresh || !_glowing)
                    ApplyNeonMaterial();
            }
            else if (_glowing)
            {
                RestoreMaterial();
            }
            _glowing = wantNeon;
        }

        // A sign whose ZDO has no text written yet counts as empty, whatever the widget currently shows.
        bool HasText(string text)
        {
            // A ZDO string of null means nothing was ever written to the sign, whatever
            // placeholder the widget shows.
            if (_view != null && _view.IsValid() && _view.GetZDO().GetString(ZDOVars.s_text) == null)
                return false;
            return SignColors.HasVisibleText(text);
        }

        void ApplyNeonMaterial()
        {
            if (_origMaterial == null)
                return;
            float bright = SignsPlugin.Brightness;
            var glow = new Color(_glowColor.r, _glowColor.g, _glowColor.b, 1f);
            int key = _origMaterial.GetInstanceID();
            // The key folds the source material with the glow color quantised to 64 steps per
            // channel and brightness to 0.05 steps, so nearly equal looks share one pooled
            // material.
            key = key * 31 + Mathf.RoundToInt(glow.r * 64f);
            key = key * 31 + Mathf.RoundToInt(glow.g * 64f);
            key = key * 31 + Mathf.RoundToInt(glow.b * 64f);
            key = key * 31 + Mathf.RoundToInt(bright * 20f);
            if (!_materials.TryGetValue(key, out Material mat) || mat == null)
            {
                // Cloned from the sign's own material so font and atlas stay intact; only the glow
                // properties change.
                mat = new Material(_origMaterial);
                Configure(mat, glow, bright);
                _materials[key] = mat;
            }
            _text.fontSharedMaterial = mat;
        }

        // The face color scales with brightness; the glow and underlay carry the chosen color.
        static void Configure(Material m, Color g, float b)
        {
            // Face brightness above 1 is passed through unclamped, so a brightness beyond 1 pushes
            // the face toward HDR white.
            SetColor(m, "_FaceColor", new Color(b, b, b, 1f));
            m.EnableKeyword("GLOW_ON");
            m.EnableKeyword("UNDERLAY_ON");

            // glow and underlay both grow with brightness rather than staying a fixed faint ring
            float t = Mathf.Clamp01((b - 0.5f) / 9.5f);
            SetColor(m, "_GlowColor", g);
            SetFloat(m, "_GlowPower", Mathf.Lerp(0.3f, 1f, t));
            SetFloat(m, "_GlowOuter", Mathf.Lerp(0.4f, 1f, t));
            SetFloat(m, "_GlowInner", 0.1f);
            SetFloat(m, "_GlowOffset", 0f);

            // g is a copy of the color, so this alpha only affects the underlay and leaves the
            // glow color at alpha 1.
            g.a = Mathf.Lerp(0.55f, 1f, t);
            SetColor(m, "_UnderlayColor", g);
            SetFloat(m, "_UnderlayOffsetX", 0f);
            SetFloat(m, "_UnderlayOffsetY", 0f);
            SetFloat(m, "_UnderlayDilate", Mathf.Lerp(0.3f, 1f, t));
            SetFloat(m, "_UnderlaySoftness", Mathf.Lerp(0.4f, 1f, t));
        }

        void RestoreMaterial()
        {
            // The material is shared across signs, so only the reference goes back; the pooled
            // material is left untouched.
            if (_origMaterial != null && _text.fontSharedMaterial != _origMaterial)
                _text.fontSharedMaterial = _origMaterial;
        }

        static void SetColor(Material m, string prop, Color c)
        {
            if (m.HasProperty(prop))
                m.SetColor(prop, c);
        }

        static void SetFloat(Material m, string prop, float v)
        {
            if (m.HasProperty(prop))
                m.SetFloat(prop, v);
        }

        void ReleaseSlot()
        {
            if (_slot)
            {
                Lit.Remove(this);
                _slot = false;
            }
        }

        // Hide the light outright, for when the sign stops qualifying entirely rather than just for this frame.
        void LightOff()
        {
            // ReleaseSlot alone lets the light fade out, while LightOff cuts it immediately and
            // drops it from the fade list.
            ReleaseSlot();
            if (_light != null)
            {
                _light.enabled = false;
                _light.intensity = 0f;
            }
            _fade = 0f;
            LightOn.Remove(this);
        }

        void UpdateLight(bool shown, float dist, Player player)
        {
            // The light needs a glowing, shown sign within range that has not been marked light-off.
            bool want = _glowing && SignsPlugin.NeonLight && shown && dist <= LightRange && !SignMarks.IsLightOff(_view);

            if (want)
            {
                _lightDist = dist;
                if (!_slot)
                {
                    if (Lit.Count >= LightCap())
                    {
                        SignVisual far = Farthest();
                        // Swap only when the farthest holder is more than SwapMargin farther than
                        // this sign; without that margin two signs at nearly equal distance would
                        // trade the slot every tick.
                        if (far == null || far._lightDist <= dist + SwapMargin)
                        {
                            want = false;
                        }
                        else
                        {
                            far.ReleaseSlot();
                        }
                    }
                    if (want)
                    {
                        Lit.Add(this);
                        _slot = true;
                    }
                }
            }

            // Losing the slot leaves _light enabled so FadeLights can dim it to zero and then
            // disable it.
            if (!want)
            {
                ReleaseSlot();
                return;
            }

            if (_light == null)
            {
                var go = new GameObject("Quariza_NeonLight");
                go.transform.SetParent(transform, false);
                _light = go.AddComponent<Light>();
                _light.type = LightType.Point;
                _light.shadows = LightShadows.None;
                _light.enabled = false;
            }

            float bright = SignsPlugin.Brightness;
            Color tint = SignColors.ForLight(_glowColor);
            int key = Mathf.RoundToInt(tint.r * 255f) * 31 + Mathf.RoundToInt(tint.g * 255f);
            key = key * 31 + Mathf.RoundToInt(tint.b * 255f);
            key = key * 31 + Mathf.RoundToInt(bright * 20f);
            // Reconfigure only when tint or brightness moved or the light was off, so a steady
            // light costs no property writes per tick.
            if (key != _lightKey || !_light.enabled)
            {
                _lightKey = key;
                _light.color = tint;
                // Intensity and range both track brightness and are clamped: brightness 2 gives
                // intensity 1.4 and range 4.6, while brightness 20 hits the caps of 5.5 and 11.
                _baseIntensity = Mathf.Clamp(0.4f + bright * 0.5f, 0.5f, 5.5f);
                _light.range = Mathf.Clamp(3f + bright * 0.8f, 3f, 11f);
            }

            var tr = _text.transform;
            Vector3 forward = tr.forward;
            // The light sits 0.35 units out from the face the player stands on, so it lights the
            // viewer's side and never shines from behind the board.
            float side = player != null && Vector3.Dot(player.transform.position - tr.position, forward) < 0f ? -1f : 1f;
            if (side != _side || !_light.enabled)
            {
                _side = side;
                _light.transform.position = tr.position + forward * side * 0.35f;
            }

            // A freshly enabled light starts at intensity 0 and joins LightOn; FadeLights then
            // raises it, which is why the enable happens here and never the brightening.
            if (!_light.enabled)
            {
                _fade = 0f;
                _light.intensity = 0f;
                _light.enabled = true;
                if (!LightOn.Contains(this))
                    LightOn.Add(this);
            }
        }
    }
}

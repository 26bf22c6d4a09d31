/*
 * Binds eight settings into static entries, exposed as read-only properties for SignVisual, then
 * patches Sign.Awake, attaches the signs already present and reapplies every sign whenever any
 * setting changes. Each frame, Update advances the slice and then the light fades. OnDestroy
 * removes the patch before detaching every sign.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Quariza.Signs
{
    // The plug-in the loader starts: binds the settings SignVisual reads, hooks every new sign and drives
    // the per-frame slice and fades.
    [BepInPlugin(Guid, "Quariza Signs", "1.0.0")]
    public sealed class SignsPlugin : BaseUnityPlugin
    {
        const string Guid = "quariza.signs";

        /// <summary>
        /// These are static so other classes can read them without an instance. They stay null
        /// until Awake, so any property below read before then throws; that is why binding comes
        /// ahead of patching and AttachAll.
        /// </summary>
        static ConfigEntry<bool> _neonOn, _customOn, _limitDistance, _neonLight;
        static ConfigEntry<Color> _neon, _custom;
        static ConfigEntry<float> _distance, _brightness;
        Harmony _harmony;

        public static bool NeonOn => _neonOn.Value;
        public static Color Neon => _neon.Value;
        public static bool CustomOn => _customOn.Value;
        public static Color Custom => _custom.Value;
        public static bool LimitDistance => _limitDistance.Value;
        public static float Distance => _distance.Value;
        public static float Brightness => _brightness.Value;
        public static bool NeonLight => _neonLight.Value;

        void Awake()
        {
            _neonOn = Config.Bind("Neon", "Enabled", true, "Neon text color and glow material.");
            _neon = Config.Bind("Neon", "Color", Color.cyan, "The neon color; the glow of uncolored text.");
            _brightness = Config.Bind("Neon", "Brightness", 2f, "Text face, glow and light strength.");
            _neonLight = Config.Bind("Neon", "Light", true, "Point lights for glowing signs within 40 m.");
            _customOn = Config.Bind("Text", "Custom color enabled", false, "The custom color while neon is off.");
            _custom = Config.Bind("Text", "Custom color", Color.white, "The custom color.");
            _limitDistance = Config.Bind("Text", "Limit distance", false, "Hide text beyond Distance.");
            _distance = Config.Bind("Text", "Distance", 30f, "Metres, for the limit.");

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(SignsPlugin).Assembly);
            // Signs that woke before the plug-in never passed through the patched Awake, so they
            // are attached here.
            SignVisual.AttachAll();
            // The handler ignores which entry changed: a change to any one of them reapplies every
            // sign.
            Config.SettingChanged += (sender, args) => SignVisual.ApplyAll();
        }

        void Update()
        {
            SignVisual.TickSlice();
            SignVisual.FadeLights();
        }

        void OnDestroy()
        {
            _harmony.UnpatchAll(Guid);
            SignVisual.DetachAll();
        }

        // Every sign the game builds gets its visuals as soon as it wakes.
        [HarmonyPatch(typeof(Sign), "Awake")]
        static class SignAwake
        {
            static void Postfix(Sign __instance) => SignVisual.Attach(__instance);
        }
    }
}

/*
 * Exercises the plug-in end to end and checks the color reader on its own. JobTests loads
 * SignsPlugin through World as the example does, changes settings through the config indexer so
 * SettingChanged fires, advances frames with World.Frames and reads widget colors, materials and
 * child lights off the signs. Dispose clears the shared statics and signs so that each test starts
 * bare. SignColorsTests calls SignColors directly and checks it against colors worked out by hand.
 */
using System;
using Quariza.Signs.Example;
using UnityEngine;
using Xunit;

// SignVisual and the stand-ins hold static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quariza.Signs.Tests
{
    // Each job through SignsPlugin loaded as the example loads it, its settings changed as a configuration
    // manager changes them.
    public sealed class JobTests : IDisposable
    {
        static readonly Color Red = new Color(1f, 0f, 0f);
        SignsPlugin _plugin;

        /// <summary>
        /// Destroy skips an object that already compares equal to null, so unloading a plug-in that
        /// a test already unloaded does nothing. Unloading before the signs are destroyed means
        /// their destruction no longer goes through the plug-in.
        /// </summary>
        public void Dispose()
        {
            Unload();
            Player.m_localPlayer = null;
            LightLod.m_lightLimit = -1;
            foreach (Sign sign in UnityEngine.Object.FindObjectsByType<Sign>(FindObjectsSortMode.None))
                UnityEngine.Object.Destroy(sign.gameObject);
        }

        void Load() => _plugin = World.Load();
        void Unload() => UnityEngine.Object.Destroy(_plugin);
        /// <summary>
        /// The value must box the entry's exact type, because Value unboxes with a cast: 4f works
        /// for Brightness, but 4 would throw.
        /// </summary>
        void Set(string section, string key, object value) => _plugin.Config[section, key].BoxedValue = value;
        static Light LightOf(Sign sign) => sign.GetComponentInChildren<Light>();
        static bool Lit(Sign sign) => LightOf(sign)?.enabled == true;

        [Fact]
        public void Start_gives_signs_present_and_built_later_the_visuals_until_unloaded()
        {
            // This sign is built before the plug-in exists, so only AttachAll can reach it. After
            // Unload the patch is gone and a new sign keeps its own white.
            Sign before = World.Build("Hi", 10f);
            Load();
            Assert.Equal(Color.cyan, before.m_textWidget.color);
            Assert.Equal(Color.cyan, World.Build("Hi", 10f).m_textWidget.color);
            Unload();
            Assert.Equal(Color.white, World.Build("Hi", 10f).m_textWidget.color);
        }

        [Fact]
        public void Text_color_is_neon_over_custom_over_the_signs_own()
        {
            Load();
            Sign sign = World.Build("Hi", 10f);
            // Neon wins while it is on, even with the custom color enabled. With neon off the
            // custom red shows, and with both off the widget's own white shows.
            Set("Text", "Custom color", Red);
            Set("Text", "Custom color enabled", true);
            Assert.Equal(Color.cyan, sign.m_textWidget.color);
            Set("Neon", "Enabled", false);
            Assert.Equal(Red, sign.m_textWidget.color);
            Set("Text", "Custom color enabled", false);
            Assert.Equal(Color.white, sign.m_textWidget.color);
        }

        [Fact]
        public void Distance_limit_hides_far_text_once_the_slice_reaches_it()
        {
            Load();
            Player player = World.Spawn();
            Sign near = World.Build("Hi", 20f), far = World.Build("Hi", 40f);
            Set("Text", "Limit distance", true);
            Assert.True(far.m_textWidget.enabled);
            // Two frames let the slice reach both signs. At 40 m the far sign is past the default
            // Distance of 30 m; at 20 m the near one is within it.
            World.Frames(2);
            Assert.False(far.m_textWidget.enabled);
            Assert.True(near.m_textWidget.enabled);
            // Without a local player no distance is measured, so the far text shows again.
            Player.m_localPlayer = null;
            World.Frames(2);
            Assert.True(far.m_textWidget.enabled);
            Player.m_localPlayer = player;
            World.Frames(2);
            Assert.False(far.m_textWidget.enabled);
            // The text shows with no frames run, because the setting change reapplies at once.
            Set("Text", "Limit distance", false);
            Assert.True(far.m_textWidget.enabled);
        }

        [Fact]
        public void Glow_material_is_pooled_per_look_and_only_for_written_visible_text()
        {
            Load();
            Sign hi = World.Build("Hi", 10f), red = World.Build("<color=red>Hi", 10f);
            Material glow = hi.m_textWidget.fontSharedMaterial;
            // "Yo" and "Hi" both blend to neon, so they share one pooled material. Its face is
            // white times the default Brightness of 2.
            Assert.Same(glow, World.Build("Yo", 10f).m_textWidget.fontSharedMaterial);
            Assert.Equal(new Color(2f, 2f, 2f), glow.GetColor("_FaceColor"));
            Assert.Equal(Color.cyan, glow.GetColor("_GlowColor"));
            Assert.True(glow.IsKeywordEnabled("GLOW_ON") && glow.IsKeywordEnabled("UNDERLAY_ON"));
            Assert.Equal(Red, red.m_textWidget.fontSharedMaterial.GetColor("_GlowColor"));
            // An unwritten ZDO, or text with nothing visible outside tags, keeps the font
            // material.
            Assert.Same(World.Font, World.Build("Hi", 10f, written: false).m_textWidget.fontSharedMaterial);
            Assert.Same(World.Font, World.Build("<b> </b>", 10f).m_textWidget.fontSharedMaterial);

            // Text changed in place is picked up only once the slice reaches the sign, which then
            // moves onto the pooled red material.
            hi.m_textWidget.text = "<#f00>Hi";
            World.Frames(5);
            Assert.Same(red.m_textWidget.fontSharedMaterial, hi.m_textWidget.fontSharedMaterial);
            Set("Neon", "Enabled", false);
            Assert.Same(World.Font, hi.m_textWidget.fontSharedMaterial);
        }

        [Fact]
        public void Light_fades_in_on_the_viewers_side_and_out_when_the_sign_stops_qualifying()
        {
            Load();
            World.Spawn();
            // #800000 blends to (128/255, 0, 0). ForLight divides by its brightest channel,
            // 128/255, which gives pure red. The light sits 0.35 m toward the player at the
            // origin.
            Light light = LightOf(World.Build("<color=#800000>Hi", 10f));
            Assert.Equal(Red, light.color);
            Assert.Equal(4.6f, light.range, 3);
            Assert.Equal(10f - 0.35f, light.transform.position.z, 3);
            World.Frames(12);
            // 0.7 after 12 frames of 1/60 s, then 0.35 after 6 more, fits 3.5 per second. Seven
            // more frames bring it to zero, and the light is disabled.
            Assert.Equal(0.7f, light.intensity, 3);
            Set("Neon", "Light", false);
            World.Frames(6);
            Assert.Equal(0.35f, light.intensity, 3);
            World.Frames(7);
            Assert.False(light.enabled);
        }

        [Fact]
        public void No_light_when_marked_beyond_40_m_or_with_the_light_off()
        {
            World.Spawn();
            Sign marked = World.Build("Hi", 10f);
            // The mark is set before Load, so AttachAll is the step that must honour it.
            marked.GetComponent<ZNetView>().GetZDO().Set(SignMarks.LightOff, true);
            Load();
            Assert.Null(LightOf(marked));
            Assert.Null(LightOf(World.Build("Hi", 41f)));
            Set("Neon", "Light", false);
            Assert.Null(LightOf(World.Build("Hi", 10f)));
        }

        [Fact]
        public void Light_cap_swaps_for_a_clearly_nearer_sign_and_releases_the_farthest()
        {
            Load();
            World.Spawn();
            LightLod.m_lightLimit = 1;
            // With one slot, the sign at 8 m is only 2 m nearer than the holder at 10 m, which is
            // not enough to swap. The sign at 6 m does take the slot.
            Sign holder = World.Build("Hi", 10f), close = World.Build("Hi", 8f);
            Assert.False(Lit(close));
            Sign nearer = World.Build("Hi", 6f);
            World.Frames(30);
            Assert.False(Lit(holder) || Lit(close));
            Assert.True(Lit(nearer));
            LightLod.m_lightLimit = -1;
            World.Frames(3);
            Assert.True(Lit(holder) && Lit(close));
            // A limit of 2 releases the farthest sign, the holder at 10 m.
            LightLod.m_lightLimit = 2;
            World.Frames(30);
            Assert.False(Lit(holder));
            Assert.True(Lit(close) && Lit(nearer));
        }

        [Fact]
        public void New_brightness_reapplies_every_sign_and_destroys_the_old_material()
        {
            Load();
            Sign sign = World.Build("Hi", 10f);
            Material old = sign.m_textWidget.fontSharedMaterial;
            Set("Neon", "Brightness", 4f);
            Assert.Equal(new Color(4f, 4f, 4f), sign.m_textWidget.fontSharedMaterial.GetColor("_FaceColor"));
            // A destroyed material compares equal to null through Object's operator, which
            // Assert.Null would not see.
            Assert.True(old == null);
        }

        [Fact]
        public void Unload_gives_every_sign_its_own_look_back()
        {
            Load();
            World.Spawn();
            // The far sign's text is hidden before unloading, so unloading must show it again.
            Set("Text", "Limit distance", true);
            Sign near = World.Build("Hi", 10f), far = World.Build("Hi", 35f);
            World.Frames(2);
            Unload();
            foreach (Sign sign in new[] { near, far })
            {
                Assert.Equal(Color.white, sign.m_textWidget.color);
                Assert.Same(World.Font, sign.m_textWidget.fontSharedMaterial);
                Assert.True(sign.m_textWidget.enabled);
                Assert.Null(LightOf(sign));
            }
        }
    }

    public sealed class SignColorsTests
    {
        static readonly Color Neon = Color.cyan;

        [Fact]
        public void HasVisibleText_counts_only_characters_outside_tags()
        {
            Assert.False(SignColors.HasVisibleText(null));
            // Whitespace and tags count for nothing.
            Assert.False(SignColors.HasVisibleText(" <b> </b>\n"));
            // A '<' with no '>' after it is a visible character.
            Assert.True(SignColors.HasVisibleText("<3"));
        }

        [Fact]
        public void Blended_reads_each_value_form_and_nesting()
        {
            Assert.Equal(new Color(1f, 0f, 0f), SignColors.Blended("<#f00>a", Neon));
            // A four-digit value is read one digit per channel: f/15 is 1, and alpha is 8/15.
            Assert.Equal(new Color(1f, 0f, 0f, 8 / 15f), SignColors.Blended("<color=#f008>a", Neon));
            Assert.Equal(new Color(0f, 1f, 0f), SignColors.Blended("<color=\"#00ff00\">a", Neon));
            Assert.Equal(new Color(0f, 0f, 1f, 128 / 255f), SignColors.Blended("<color=#0000ff80>a", Neon));
            Assert.Equal(new Color(0f, 0f, 0f), SignColors.Blended("<color='black'>a", Neon));
            // red, blue, red again once </color> closes the blue, then neon: their mean
            Assert.Equal(new Color(0.5f, 0.25f, 0.5f), SignColors.Blended("<color=red>a<color=#00f>b</color>c</color>d", Neon));
            // "#12" has two digits, fits neither length and is not read, so "b" stays red.
            Assert.Equal(new Color(1f, 0f, 0f), SignColors.Blended("<color=red>a<color=#12>b</color>c", Neon));
            // With no visible character, the result falls back to neon.
            Assert.Equal(Neon, SignColors.Blended("<color=red> </color>", Neon));
        }

        [Fact]
        public void ForLight_brings_the_brightest_channel_to_one()
        {
            // 0.5 is the largest channel, so each channel doubles and alpha resets to 1.
            Assert.Equal(new Color(1f, 0.5f, 0f), SignColors.ForLight(new Color(0.5f, 0.25f, 0f, 0.2f)));
            Assert.Equal(new Color(0f, 0f, 0f), SignColors.ForLight(new Color(0f, 0f, 0f, 0f)));
        }
    }
}

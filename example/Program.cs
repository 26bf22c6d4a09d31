// Builds one sign per argument, loads the plug-in, runs one second of frames and prints what each sign shows;
// then unloads the plug-in and prints the signs again.
using System;
using System.Linq;
using Quariza.Signs.Example;
using TMPro;
using UnityEngine;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- \"sign text\" [\"sign text\" ...]");
    return;
}
Player player = World.Spawn();
Sign[] signs = args.Select((text, i) => World.Build(text, 10f * (i + 1))).ToArray();
var plugin = World.Load();
World.Frames(60);
Print("loaded");
UnityEngine.Object.Destroy(plugin);
Print("unloaded");

void Print(string when)
{
    Console.WriteLine(when + ":");
    foreach (Sign sign in signs)
    {
        TMP_Text text = sign.m_textWidget;
        Material mat = text.fontSharedMaterial;
        Light light = sign.GetComponentInChildren<Light>();
        Console.WriteLine($"  \"{text.text}\" at {Vector3.Distance(player.transform.position, sign.transform.position)} m: "
            + $"text {(text.enabled ? "shown" : "hidden")}, color {text.color}, "
            + $"glow material {(mat != World.Font ? "yes, glow " + mat.GetColor("_GlowColor") : "no")}, "
            + $"light {(light != null && light.enabled ? $"on, intensity {light.intensity:F2}, range {light.range:F1}, color {light.color}" : "off")}");
    }
}

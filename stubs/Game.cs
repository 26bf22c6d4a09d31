// Stand-in for the game's own types that the plug-in reads, which can't be had here: a sign, its network
// view and saved data, the local player and the light limit. Not the game.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Sign : MonoBehaviour
{
    public TMP_Text m_textWidget;

    // The game sets the sign up here; the plug-in patches it.
    void Awake()
    {
    }
}

public class ZNetView : MonoBehaviour
{
    // null for an object that is not on the network, as a build preview is
    public ZDO m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}

// The saved data of one object: strings by hash, bools by name.
public class ZDO
{
    readonly Dictionary<object, object> _values = new Dictionary<object, object>();

    public string GetString(int hash) => _values.TryGetValue(hash, out object v) ? (string)v : null;
    public void Set(int hash, string value) => _values[hash] = value;
    public bool GetBool(string name) => _values.TryGetValue(name, out object v) && (bool)v;
    public void Set(string name, bool value) => _values[name] = value;
}

public static class ZDOVars
{
    public static readonly int s_text = "text".GetHashCode();
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
}

public static class LightLod
{
    // negative: no limit
    public static int m_lightLimit = -1;
}

// Stand-in for the game's (Valheim's) engine-side types that the mod calls: Heightmap, ZNet,
// ZNetView, ZDO, the stable string hash, Localization, MessageHud, Terminal and ZNetScene. A plain
// stand-in that lets the mod run; there is no network, and the host moves the clocks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }

    /// The biomes of the zone this heightmap covers.
    public Biome m_biome;

    public bool HaveBiome(Biome biome) => (m_biome & biome) != 0;
}

public class ZNet
{
    public static ZNet instance;

    /// The network clock; the host moves it.
    public DateTime m_time = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    public DateTime GetTime() => m_time;

    public long GetUID() => 1;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo = new ZDO { m_owner = ZNet.instance.GetUID() };

    public bool IsValid() => m_zdo != null;

    public bool IsOwner() => m_zdo.m_owner == ZNet.instance.GetUID();

    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();

    public long m_owner;

    public void SetOwner(long uid) => m_owner = uid;

    public void Set(int hash, long value) => m_longs[hash] = value;

    public long GetLong(int hash, long defaultValue = 0) => m_longs.TryGetValue(hash, out long value) ? value : defaultValue;
}

public static class StringExtensionMethods
{
    /// FNV-1a over the UTF-16 code units: the same value on every run and machine.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}

public class Localization
{
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance { get; } = new Localization();

    public void AddWord(string key, string text) => m_words[key] = text;

    /// Replaces each "$token" that has a text; others stay as they are.
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", match => m_words.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
    }
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }
}

/// The game's console: runs a typed line through the registered commands and prints lines.
public class Terminal
{
    internal static readonly Dictionary<string, Action<string[], Terminal>> commands = new Dictionary<string, Action<string[], Terminal>>();

    public void TryRunCommand(string text)
    {
        string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        if (commands.TryGetValue(words[0], out Action<string[], Terminal> run))
        {
            run(words.Skip(1).ToArray(), this);
        }
        else
        {
            AddString("Unknown command: " + words[0]);
        }
    }

    public void AddString(string text) => Console.WriteLine(text);
}

/// The game's prefabs by name.
public class ZNetScene
{
    public static ZNetScene instance;

    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

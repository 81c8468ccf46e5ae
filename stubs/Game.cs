/*
 * Plain stand-ins for the game's own classes that the plugin uses: characters and the local
 * player, the HUD message, the prefab scene, localization, and the spawn ability that summons one
 * of its prefabs as a follower of its caster.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    /// <summary>
    /// Characters are added here but never removed, so this list keeps destroyed ones, while the
    /// game takes a character out of it when it is destroyed.
    /// </summary>
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name;

    protected void Awake() => s_characters.Add(this);

    /// <summary>
    /// This stub always answers false, whereas the game's Character reports whether it has actually
    /// died.
    /// </summary>
    public bool IsDead() => false;

    public static List<Character> GetAllCharacters() => s_characters;
}

public class Player : Character
{
    public static Player m_localPlayer;

    public string m_playerName;

    public string GetPlayerName() => m_playerName;
}

public class MessageHud
{
    public enum MessageType { Center }

    public static MessageHud instance;

    public void ShowMessage(MessageType type, string text) => Console.WriteLine("[" + type + "] " + text);
}

public class ZNetScene
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public class Localization
{
    public static Localization instance;

    public string m_language = "English";
    // '$' token without the '$' -> word
    public Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string GetSelectedLanguage() => m_language;

    public string Localize(string text) =>
        text.StartsWith("$") && m_words.TryGetValue(text[1..], out string word) ? word : text;
}

public class SpawnAbility : MonoBehaviour
{
    public GameObject[] m_spawnPrefab;
    public int m_maxSpawned;

    // Not inlined, so that no call bypasses the patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner)
    {
        GameObject prefab = m_spawnPrefab[UnityEngine.Random.Range(0, m_spawnPrefab.Length)];
        var summon = new GameObject(prefab.name + "(Clone)");
        summon.AddComponent<ZNetView>().GetZDO().Set(ZDOVars.s_follow, (owner as Player)?.GetPlayerName());
        summon.AddComponent<Character>().m_name = prefab.GetComponent<Character>().m_name;
        Console.WriteLine("Summoned " + summon.name);
    }
}

public static class SpawnSystem
{
    // Networked characters of that prefab; the range is not checked.
    public static int GetNrOfInstances(GameObject prefab, Vector3 center, float maxRange) =>
        Character.GetAllCharacters().FindAll(c => c.GetComponent<ZNetView>()?.IsValid() == true
            && Utils.GetPrefabName(c.gameObject) == prefab.name).Count;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake() => m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();

    public string GetString(string key, string defaultValue = "") =>
        m_strings.TryGetValue(key, out string value) ? value : defaultValue;

    public void Set(string key, string value) => m_strings[key] = value;
}

public static class ZDOVars
{
    public const string s_follow = "follow";
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject.name.Replace("(Clone)", "");
}

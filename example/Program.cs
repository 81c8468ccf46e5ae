/*
 * The start: plays the host's part. Sets up the world a player holding the Spirit Caller staff is
 * in, loads the plugin as BepInEx does, sends it Update about ten times a second and casts the
 * staff for each line read from standard input. The first argument sets the game's language.
 */
using System.Collections.Concurrent;
using System.Threading;
using SpiritPick;
using UnityEngine;

Player player = World.Setup(args.Length > 0 ? args[0] : "English");
var host = new GameObject("BepInEx");
host.AddComponent<Plugin>();

// Read on another thread so that the frames go on while waiting for input.
var casts = new BlockingCollection<string>();
new Thread(() =>
{
    while (System.Console.ReadLine() != null) casts.Add("");
    casts.CompleteAdding();
}) { IsBackground = true }.Start();

while (!casts.IsCompleted)
{
    host.SendMessage("Update");
    if (casts.TryTake(out _, 100)) World.Staff().Setup(player);
}
Object.Destroy(host);

public static class World
{
    public static readonly string[] Prefabs = { "Bjorn_spiritcaller", "Moose_spiritcaller", "Wolf_spiritcaller", "Boar_spiritcaller" };

    public static Player Setup(string language)
    {
        Localization.instance = new Localization { m_language = language };
        string[] words = language == "Spanish"
            ? new[] { "Oso", "Alce", "Lobo", "Jabalí" }
            : new[] { "Bear", "Moose", "Wolf", "Boar" };
        ZNetScene.instance = new ZNetScene();
        for (int i = 0; i < Prefabs.Length; i++)
        {
            var prefab = new GameObject(Prefabs[i]);
            prefab.AddComponent<Character>().m_name = "$" + Prefabs[i];
            Localization.instance.m_words[Prefabs[i]] = words[i];
            ZNetScene.instance.m_prefabs.Add(prefab);
        }
        MessageHud.instance = new MessageHud();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.m_playerName = "Ragnar";
        return Player.m_localPlayer;
    }

    // A new cast of the staff: four summons, at most two of each.
    public static SpawnAbility Staff()
    {
        SpawnAbility staff = new GameObject("SpawnAbility").AddComponent<SpawnAbility>();
        staff.m_spawnPrefab = ZNetScene.instance.m_prefabs.ToArray();
        staff.m_maxSpawned = 2;
        return staff;
    }
}

/*
 * A prefix runs before SpawnAbility.Setup and, for the local player's spirit caller staff, cuts
 * the ability's spawn list down to one prefab. Random leaves the list as it is, an animal mode
 * picks that prefab by name, and Fill counts the player's living followers per spirit caller
 * prefab and picks the least represented kind that is below the cap. Whenever no prefab is chosen,
 * the original list stays.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SpiritPick
{
    [HarmonyPatch(typeof(SpawnAbility), nameof(SpawnAbility.Setup))]
    internal static class SpawnPatch
    {
        private const string Suffix = "_spiritcaller";

        // The staff is told apart by all of its summons ending in the spirit caller suffix.
        private static void Prefix(SpawnAbility __instance, Character owner)
        {
            // Other owners are left alone; the cast to Player further down relies on this check.
            if (owner == null || owner != Player.m_localPlayer) return;
            GameObject[] prefabs = __instance.m_spawnPrefab;
            // With fewer than two prefabs there is nothing to choose between.
            if (prefabs == null || prefabs.Length < 2 || !IsSpiritCaller(prefabs)) return;

            string mode = Plugin.Mode;
            // Species[mode] below relies on Normalize having limited mode to Fill or a Species
            // key.
            if (mode == "Random") return;
            GameObject chosen = mode == "Fill" ? Fill(__instance, prefabs, (Player)owner) : Named(prefabs, Species[mode]);
            if (chosen == null) return;
            __instance.m_spawnPrefab = new[] { chosen };
            Plugin.Log.LogInfo("Summon mode " + mode + ": " + chosen.name);
        }

        private static bool IsSpiritCaller(GameObject[] prefabs)
        {
            foreach (GameObject g in prefabs)
            {
                // One null or unsuffixed entry rejects the whole array.
                if (g == null || !g.name.EndsWith(Suffix)) return false;
            }
            return true;
        }

        private static GameObject Named(GameObject[] prefabs, string name)
        {
            foreach (GameObject g in prefabs)
            {
                if (g.name == name) return g;
            }
            Plugin.Log.LogWarning(name + " not in the staff's summons, leaving vanilla pick");
            return null;
        }

        // The prefab with the fewest current followers, ties broken at random.
        private static GameObject Fill(SpawnAbility ability, GameObject[] prefabs, Player player)
        {
            Dictionary<string, int> counts = Following(player.GetPlayerName());
            List<GameObject> best = new List<GameObject>();
            int fewest = int.MaxValue;
            foreach (GameObject g in prefabs)
            {
                // A cap of zero or less means no cap; kinds at the cap near the caster are
                // skipped, and if all are, the result is null.
                if (ability.m_maxSpawned > 0
                    && SpawnSystem.GetNrOfInstances(g, ability.transform.position, 0f) >= ability.m_maxSpawned)
                    continue;
                // A kind with no followers is missing from counts and so counts as 0.
                counts.TryGetValue(g.name, out int n);
                // Example: Wolf 2, Boar 0, Moose 0 gives fewest 2 with [Wolf], then Boar resets it
                // to 0 with [Boar], then Moose joins, so the pick is Boar or Moose at random.
                if (n < fewest) { fewest = n; best.Clear(); }
                if (n == fewest) best.Add(g);
            }
            return best.Count == 0 ? null : best[Random.Range(0, best.Count)];
        }

        // Spirit caller summons still following the player, counted per prefab.
        private static Dictionary<string, int> Following(string playerName)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (Character c in Character.GetAllCharacters())
            {
                ZNetView view = c.GetComponent<ZNetView>();
                if (view == null || !view.IsValid() || c.IsDead()
                    || view.GetZDO().GetString(ZDOVars.s_follow, "") != playerName) continue;
                // Compared by prefab name so the keys match the staff's entries checked in Fill.
                string prefab = Utils.GetPrefabName(c.gameObject);
                if (!prefab.EndsWith(Suffix)) continue;
                counts.TryGetValue(prefab, out int n);
                counts[prefab] = n + 1;
            }
            return counts;
        }

        // mode -> prefab, also used to name the mode in the on-screen message.
        internal static readonly Dictionary<string, string> Species = new Dictionary<string, string>
        {
            { "Bear", "Bjorn_spiritcaller" },
            { "Moose", "Moose_spiritcaller" },
            { "Wolf", "Wolf_spiritcaller" },
            { "Boar", "Boar_spiritcaller" },
        };
    }
}

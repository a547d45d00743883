/*
 * Harmony prefix on SpawnSystem.UpdateSpawnList that, when buffed players are near, swaps the
 * spawn list argument for a scaled copy. It counts buffed players in the system's static
 * nearby-player list and builds a mask of the configured biomes found in the spawner's heightmap.
 * That mask and count, together with the list instance, form a cache key. A scaled list is built
 * once per key and reused until the config version changes or sixty seconds pass, and then the
 * whole cache is cleared. Entries with neutral multipliers pass through as the original objects,
 * while the others are cloned before their fields are rewritten.
 */
using BattlePotion.Logic;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace BattlePotion
{
    [HarmonyPatch(typeof(SpawnSystem), "UpdateSpawnList")]
    internal static class SpawnSystemPatch
    {
        /// <summary>
        /// Reads the private heightmap field of a given SpawnSystem instance.
        /// </summary>
        private static readonly AccessTools.FieldRef<SpawnSystem, Heightmap> HeightmapRef =
            AccessTools.FieldRefAccess<SpawnSystem, Heightmap>("m_heightmap");

        /// <summary>
        /// Holds the list object found in the static field when this class initializes, and
        /// CountBuffedPlayers reads whatever players that list holds at call time.
        /// </summary>
        private static readonly List<Player> NearPlayers =
            AccessTools.StaticFieldRefAccess<SpawnSystem, List<Player>>("m_tempNearPlayers");

        // Cached scaled lists per vanilla list instance + biome mask + buff signature.
        private static readonly Dictionary<(List<SpawnSystem.SpawnData>, int), List<SpawnSystem.SpawnData>> Cache =
            new Dictionary<(List<SpawnSystem.SpawnData>, int), List<SpawnSystem.SpawnData>>();
        /// <summary>
        /// Starting at -1 makes the first staleness check reset and stamp the cache, unless the
        /// config version itself is -1.
        /// </summary>
        private static int s_cacheVersion = -1;
        private static float s_cacheBuiltAt;
        /// <summary>
        /// Seconds of Time.time after which all cached lists are dropped, even with no config
        /// change.
        /// </summary>
        private const float CacheLifetime = 60f;

        /// <summary>
        /// Swaps the list argument for a scaled copy, so the spawn loop picks up
        /// interval/chance/cap/level-chance changes with no ZDO writes and no
        /// per-spawner persistent state.
        /// </summary>
        private static void Prefix(SpawnSystem __instance, ref List<SpawnSystem.SpawnData> spawners, bool eventSpawners)
        {
            // Each early return leaves the argument untouched, so vanilla runs on its own list.
            if (!BattlePotionConfig.Enabled.Value || spawners == null || spawners.Count == 0 || ZNet.instance == null)
            {
                return;
            }
            // Raid spawner lists are scaled only when AffectRaids is on.
            if (eventSpawners && !BattlePotionConfig.AffectRaids.Value)
            {
                return;
            }

            int buffed = CountBuffedPlayers();
            if (buffed == 0)
            {
                return;
            }

            Heightmap heightmap = HeightmapRef(__instance);
            if (heightmap == null)
            {
                return;
            }

            // Only biomes listed in ConfiguredBiomes can enter this mask, so a zone that has none
            // of them gets mask 0.
            Heightmap.Biome zoneBiomes = 0;
            foreach (Heightmap.Biome biome in BattlePotionConfig.ConfiguredBiomes)
            {
                if (heightmap.HaveBiome(biome))
                {
                    zoneBiomes |= biome;
                }
            }

            InvalidateCacheIfStale();
            // Mixes mask and count into one int; e.g. mask 1 with 2 buffed players gives 397 ^ 2 =
            // 399.
            int signature = (int)zoneBiomes * 397 ^ buffed;
            var key = (spawners, signature);
            // The tuple compares the list by reference, so a different list with the same entries
            // gets its own cache entry.
            if (!Cache.TryGetValue(key, out List<SpawnSystem.SpawnData> scaled))
            {
                scaled = BuildScaledList(spawners, zoneBiomes, buffed);
                Cache[key] = scaled;
            }
            // Because spawners is a ref parameter, the original method receives this reassigned
            // list.
            spawners = scaled;
        }

        private static int CountBuffedPlayers()
        {
            // The current network time in ticks is passed to BuffState.IsActive for each player.
            long now = ZNet.instance.GetTime().Ticks;
            int count = 0;
            foreach (Player player in NearPlayers)
            {
                if (BuffState.IsActive(player, now))
                {
                    count++;
                }
            }
            return count;
        }

        private static void InvalidateCacheIfStale()
        {
            // A config version change, or more than 60 seconds since the last reset, drops every
            // entry and restarts the timer.
            if (s_cacheVersion != BattlePotionConfig.Version || Time.time - s_cacheBuiltAt > CacheLifetime)
            {
                Cache.Clear();
                s_cacheVersion = BattlePotionConfig.Version;
                s_cacheBuiltAt = Time.time;
            }
        }

        private static List<SpawnSystem.SpawnData> BuildScaledList(
            List<SpawnSystem.SpawnData> source,
            Heightmap.Biome zoneBiomes,
            int buffed)
        {
            var result = new List<SpawnSystem.SpawnData>(source.Count);
            // Settings are read once per build, so every entry in the list uses the same values.
            int absoluteMax = BattlePotionConfig.AbsoluteMaxPerSpawner.Value;
            float stackBonus = BattlePotionConfig.StackBonusPerExtraPlayer.Value;
            float levelCap = BattlePotionConfig.LevelUpChanceCap.Value;
            int maxLevelBonus = BattlePotionConfig.MaxLevelBonus.Value;
            int groupBonus = BattlePotionConfig.GroupSizeBonus.Value;
            int changed = 0;

            foreach (SpawnSystem.SpawnData data in source)
            {
                // Multipliers depend on both the entry's own biome field and the zone mask.
                BiomeMultipliers biome = BattlePotionConfig.ForSpawner(data.m_biome, zoneBiomes);
                BiomeMultipliers multipliers = SpawnScaling.Combine(biome, buffed, stackBonus);
                // Neutral entries reuse the original object, so only changed entries are cloned.
                if (multipliers.IsNeutral)
                {
                    result.Add(data);
                    continue;
                }

                SpawnSystem.SpawnData copy = data.Clone();
                copy.m_spawnInterval = SpawnScaling.Interval(data.m_spawnInterval, multipliers.Frequency);
                copy.m_spawnChance = SpawnScaling.Chance(data.m_spawnChance, multipliers.Chance);
                // Group size and max level bonuses apply to every non-neutral entry, whatever the
                // multipliers are.
                copy.m_groupSizeMax = SpawnScaling.GroupSizeMax(data.m_groupSizeMax, groupBonus);
                copy.m_maxSpawned = SpawnScaling.MaxSpawned(data.m_maxSpawned, multipliers.Cap, absoluteMax);
                copy.m_overrideLevelupChance = SpawnScaling.LevelUpChance(data.m_overrideLevelupChance, multipliers.Level, levelCap);
                copy.m_maxLevel = SpawnScaling.MaxLevel(data.m_maxLevel, maxLevelBonus);
                result.Add(copy);
                // Counts cloned entries for the debug log line.
                changed++;
            }

            if (BattlePotionConfig.DebugLogging.Value)
            {
                BattlePotionPlugin.Log.LogInfo($"Scaled {changed}/{source.Count} spawners for biomes [{zoneBiomes}] with {buffed} buffed player(s)");
            }
            return result;
        }
    }
}

/*
 * Turns biome multipliers and a buffed-player count into new spawn settings. Combine adds a bonus
 * for each extra player, and each other helper rescales one vanilla field. Most helpers return
 * their input unchanged when the factor is at or below 1 or the bonus is not positive.
 */
using System;

namespace BattlePotion.Logic
{
    /// <summary>
    /// Pure math behind the boost. Deterministic and Unity-free so it is unit-testable.
    /// </summary>
    public static class SpawnScaling
    {
        public const float VanillaLevelUpChance = 10f;

        /// <summary>Combines a spawner's biome multipliers with the amount of buffed players in its zone.</summary>
        public static BiomeMultipliers Combine(BiomeMultipliers biome, int buffedPlayers, float stackBonusPerExtraPlayer)
        {
            if (buffedPlayers <= 0)
            {
                return BiomeMultipliers.None;
            }
            // A negative bonus counts as zero, and Level is not stacked; e.g. 3 buffed players
            // with bonus 0.5 add 1.0 to frequency, chance and cap.
            float bonus = Math.Max(0f, stackBonusPerExtraPlayer) * (buffedPlayers - 1);
            return new BiomeMultipliers(
                biome.Frequency + bonus,
                biome.Chance + bonus,
                biome.Cap + bonus,
                biome.Level);
        }

        public static float Interval(float interval, float frequency)
        {
            // Divides because a shorter interval means more frequent spawns, e.g. 120 at frequency
            // 2 becomes 60.
            return frequency <= 1f ? interval : interval / frequency;
        }

        public static float Chance(float chance, float multiplier)
        {
            return multiplier <= 1f ? chance : Math.Min(100f, chance * multiplier);
        }

        /// <summary>Only raises caps, up to the configured ceiling.</summary>
        public static int MaxSpawned(int maxSpawned, float cap, int ceiling)
        {
            if (maxSpawned <= 0 || cap <= 1f)
            {
                return maxSpawned;
            }
            // Rounds up, e.g. 3 at cap 1.5 gives 5, then clamps to the ceiling but never below the
            // original count.
            int scaled = (int)Math.Ceiling(maxSpawned * cap);
            return Math.Max(maxSpawned, Math.Min(scaled, ceiling));
        }

        public static float LevelUpChance(float overrideChance, float level, float capPercent)
        {
            if (level <= 1f)
            {
                return overrideChance;
            }
            // An override of zero or less falls back to the 10 percent default; e.g. base 10 at
            // level 3 with cap 25 gives min(25, 30) = 25.
            float vanilla = overrideChance > 0f ? overrideChance : VanillaLevelUpChance;
            return Math.Max(vanilla, Math.Min(capPercent, vanilla * level));
        }

        public static int MaxLevel(int maxLevel, int bonus)
        {
            // A max level of 1 or less is left as is.
            return maxLevel <= 1 || bonus <= 0 ? maxLevel : maxLevel + bonus;
        }

        public static int GroupSizeMax(int groupSizeMax, int bonus)
        {
            return bonus <= 0 ? groupSizeMax : groupSizeMax + bonus;
        }
    }
}

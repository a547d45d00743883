/*
 * Holds four scaling factors for spawn frequency, chance, cap and level as one immutable value,
 * where 1 means unchanged. Max merges two sets field by field, and None is the identity value used
 * when nothing should scale.
 */
using System;

namespace BattlePotion.Logic
{
    public readonly struct BiomeMultipliers
    {
        public readonly float Frequency;
        public readonly float Chance;
        public readonly float Cap;
        public readonly float Level;

        public BiomeMultipliers(float frequency, float chance, float cap, float level)
        {
            Frequency = frequency;
            Chance = chance;
            Cap = cap;
            Level = level;
        }

        /// <summary>True when every multiplier leaves vanilla values unchanged.</summary>
        public bool IsNeutral => Frequency <= 1f && Chance <= 1f && Cap <= 1f && Level <= 1f;

        /// <summary>
        /// Takes each field's larger value on its own, e.g. Max of (2,1,1,1) and (1,3,1,1) gives
        /// (2,3,1,1).
        /// </summary>
        public static BiomeMultipliers Max(BiomeMultipliers a, BiomeMultipliers b)
        {
            return new BiomeMultipliers(
                Math.Max(a.Frequency, b.Frequency),
                Math.Max(a.Chance, b.Chance),
                Math.Max(a.Cap, b.Cap),
                Math.Max(a.Level, b.Level));
        }

        public static readonly BiomeMultipliers None = new BiomeMultipliers(1f, 1f, 1f, 1f);
    }
}

/*
 * Checks the pure rules on their own: how biome multipliers combine across buffed players, how
 * each spawner value is scaled and bounded, how a spawner's biomes pick their multipliers, and how
 * a recipe string is parsed. ForSpawner and ParseRecipe read the loaded config, so those tests
 * call Load without starting the world.
 */
using System.Linq;
using BattlePotion.Logic;
using Xunit;

namespace BattlePotion.Tests
{
    /// The rules the spawn boost and the recipe rest on, each branch once.
    public class RuleTests : Game
    {
        [Fact]
        public void SpawnScaling_CombinesPlayersAndScalesEachValueWithinItsBounds()
        {
            // No buffed player gives None. With three players and 0.5 per extra player, 2 + 2 *
            // 0.5 = 3 for frequency, chance and cap, while level-up stays 1.5.
            Assert.Equal(BiomeMultipliers.None, SpawnScaling.Combine(new BiomeMultipliers(2f, 2f, 2f, 2f), 0, 1f));
            Assert.Equal(new BiomeMultipliers(3f, 3f, 3f, 1.5f), SpawnScaling.Combine(new BiomeMultipliers(2f, 2f, 2f, 1.5f), 3, 0.5f));
            Assert.Equal(100f, SpawnScaling.Interval(100f, 1f));
            // Intervals are divided: 100 / 2.5 = 40. A chance of 50 * 3 = 150 is held at 100.
            Assert.Equal(40f, SpawnScaling.Interval(100f, 2.5f));
            Assert.Equal(50f, SpawnScaling.Chance(50f, 1f));
            Assert.Equal(100f, SpawnScaling.Chance(50f, 3f));
            Assert.Equal(0, SpawnScaling.MaxSpawned(0, 3f, 12));
            Assert.Equal(3, SpawnScaling.MaxSpawned(3, 1f, 12));
            // 3 * 2.5 = 7.5 comes out as 8. A base of 15, already over the limit of 12, keeps 15,
            // and 0 stays 0.
            Assert.Equal(8, SpawnScaling.MaxSpawned(3, 2.5f, 12));
            Assert.Equal(15, SpawnScaling.MaxSpawned(15, 2f, 12));
            Assert.Equal(25f, SpawnScaling.LevelUpChance(25f, 1f, 50f));
            // A level-up chance of 0 with x2 gives 20. 30 * 3 = 90 is held at 50, and 60, already
            // above 50, stays 60.
            Assert.Equal(20f, SpawnScaling.LevelUpChance(0f, 2f, 50f));
            Assert.Equal(50f, SpawnScaling.LevelUpChance(30f, 3f, 50f));
            Assert.Equal(60f, SpawnScaling.LevelUpChance(60f, 2f, 50f));
            // A max level of 1 is not raised, while 3 with a bonus of 1 becomes 4.
            Assert.Equal(1, SpawnScaling.MaxLevel(1, 2));
            Assert.Equal(4, SpawnScaling.MaxLevel(3, 1));
            Assert.Equal(2, SpawnScaling.GroupSizeMax(2, 0));
        }

        [Fact]
        public void BiomeMultipliers_NeutralOnlyWhenNothingScales_MaxTakesEachHigher()
        {
            Assert.True(BiomeMultipliers.None.IsNeutral);
            Assert.False(new BiomeMultipliers(1f, 1f, 1f, 1.5f).IsNeutral);
            Assert.Equal(new BiomeMultipliers(3f, 2f, 2f, 1.5f), BiomeMultipliers.Max(new BiomeMultipliers(3f, 1f, 2f, 1f), new BiomeMultipliers(1f, 2f, 1f, 1.5f)));
        }

        [Fact]
        public void ForSpawner_TakesTheHighestSharedBiome_OrNone()
        {
            Load(start: false);
            // With both biomes shared, each value takes the higher one, giving Meadows' (3, 3, 3,
            // 2). With only Black Forest shared the result is its 2.5, and with no shared biome it
            // is None.
            Assert.Equal(new BiomeMultipliers(3f, 3f, 3f, 2f), BattlePotionConfig.ForSpawner(Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest, Heightmap.Biome.BlackForest | Heightmap.Biome.Meadows));
            Assert.Equal(new BiomeMultipliers(2.5f, 2.5f, 2.5f, 2f), BattlePotionConfig.ForSpawner(Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest, Heightmap.Biome.BlackForest));
            Assert.Equal(BiomeMultipliers.None, BattlePotionConfig.ForSpawner(Heightmap.Biome.Swamp, Heightmap.Biome.Meadows));
        }

        [Fact]
        public void ParseRecipe_DropsEmptyPieces_SkipsAndLogsBadEntries()
        {
            Load(start: false);
            _ = Output;
            // Empty pieces drop silently and spaces are trimmed. Chitin:x, Resin:0 and A:1:2 are
            // skipped with a warning.
            Assert.Equal(new[] { ("Honey", 20), ("Wood", 5) }, BattlePotionConfig.ParseRecipe(",Honey: 20,,Chitin:x,Resin:0,A:1:2, Wood:5 ").ToArray());
            string warnings = Output;
            foreach (string entry in new[] { "Chitin:x", "Resin:0", "A:1:2" })
            {
                Assert.Contains($"Ignoring invalid recipe entry '{entry}'", warnings);
            }
        }
    }
}

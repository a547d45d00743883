using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BattlePotion.Tests
{
    /// One test a job of the design, through the loaded plug-in in the stand-in game.
    public class JobTests : Game
    {
        /// <summary>
        /// Ticks in one second. BuffState.ReadUntil and Now are both in ticks, so Now + 303 *
        /// Seconds is 303 seconds ahead.
        /// </summary>
        private static readonly long Seconds = TimeSpan.TicksPerSecond;

        [Fact]
        public void Load_WritesEverySectionWithItsDefaults_AndRegistersTheCommand()
        {
            Load(start: false);
            string config = File.ReadAllText(ConfigFile);
            foreach (string section in new[] { "[0 - General]", "[1 - Item]", "[2 - Spawning]", "[3 - Stars]", "[4 - Biome Meadows]", "[4 - Biome Ocean]", "[9 - Debug]" })
            {
                Assert.Contains(section, config);
            }
            // These pin one spawning default and one item default as they are written to the file.
            Assert.Contains("AbsoluteMaxPerSpawner = 12", config);
            Assert.Contains("Recipe = Honey:20,Chitin:10,BoneFragments:20", config);
            // The command is already registered without a started world, and with no local player
            // it answers with the message below.
            World.Terminal.TryRunCommand("battlepotion");
            Assert.Contains("No local player.", Output);
        }

        [Theory]
        [InlineData("20", 20)]
        [InlineData("500", 100)]
        public void Load_TakesTheSavedValue_ClampedToItsRange(string saved, int expected)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            // The file exists before Load, so Bind takes the saved value. 500 lies above the range
            // and is clamped to 100, while 20 lies inside it.
            File.WriteAllText(ConfigFile, "[2 - Spawning]\n\nAbsoluteMaxPerSpawner = " + saved + "\n");
            Load(start: false);
            Assert.Equal(expected, BattlePotionConfig.AbsoluteMaxPerSpawner.Value);
        }

        [Fact]
        public void Items_ArePotionAndMeadBase_WithRecipeIconsEnglishNamesAndTheVanillaYield()
        {
            // A consume effect on the cloned base must not reach the Mead Base.
            Load(before: world => ZNetScene.instance.GetPrefab("MeadBaseFrostResist").GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect = UnityEngine.ScriptableObject.CreateInstance<StatusEffect>());
            ItemDrop.ItemData.SharedData potion = ObjectDB.instance.GetItemPrefab("BattleMead").GetComponent<ItemDrop>().m_itemData.m_shared;
            SE_BattleFury effect = Assert.IsType<SE_BattleFury>(potion.m_consumeStatusEffect);
            Assert.Contains(effect, ObjectDB.instance.m_StatusEffects);
            Assert.Equal(300f, effect.m_ttl);
            Assert.Null(ObjectDB.instance.GetItemPrefab("MeadBaseBattlePotion").GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect);
            // The mead base shows its own 48x48 icon and the potion its 64x64 icon, not the 32x32
            // of the vanilla items. The potion's yield of 5 matches the vanilla frost conversion
            // listed before it.
            Assert.Equal(new[]
            {
                "Mead Base: Battle Potion: 20 Honey, 10 Chitin, 20 Bone fragments; piece_MeadCauldron, level 1; icon 48x48",
                "Fermenter: Mead base: Frost resistance -> 5 Frost resistance mead; icon 32x32",
                "Fermenter: Mead Base: Battle Potion -> 5 Battle Potion; icon 64x64",
            }, World.Recipes());
        }

        [Fact]
        public void Items_FermentSix_WhenTheFermenterHasNoVanillaConversion()
        {
            // With the vanilla conversions emptied there is no yield to match, and the potion's
            // conversion comes out at 6.
            Load(before: world => ZNetScene.instance.GetPrefab("fermenter").GetComponent<Fermenter>().m_conversion.Clear());
            Assert.Equal("Fermenter: Mead Base: Battle Potion -> 6 Battle Potion; icon 64x64", World.Recipes().Last());
        }

        [Fact]
        public void Recipe_ChangesAllOrNothing()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            // The saved recipe and station replace the defaults at load: Wood:5,Resin:2 at the
            // forge.
            File.WriteAllText(ConfigFile, "[1 - Item]\nRecipe = Wood:5,Resin:2\nCraftingStation = forge\n");
            Load();
            Assert.Equal("Mead Base: Battle Potion: 5 Wood, 2 Resin; forge, level 1; icon 48x48", World.Recipes().First());
            Set("1 - Item", "MinStationLevel", "2");
            string changed = "Mead Base: Battle Potion: 5 Wood, 2 Resin; forge, level 2; icon 48x48";
            Assert.Equal(changed, World.Recipes().First());
            foreach ((string key, string value, string logged) in new[]
            {
                ("Recipe", "Wood:5,Nope:1", "Recipe item 'Nope' not found"),
                ("Recipe", "Wood:x", "Recipe 'Wood:x' has no valid entries"),
                ("Recipe", "Wood:5,Resin:2", "Applied"),
                ("CraftingStation", "altar", "Crafting station 'altar' not found"),
            })
            {
                // Drops earlier text so the assertion sees only this Set's log. Every case, even
                // the valid "Applied" one, must leave the recipe at the changed line with level 2.
                _ = Output;
                Set("1 - Item", key, value);
                Assert.Contains(logged, Output);
                Assert.Equal(changed, World.Recipes().First());
            }
            // A blank station name makes the recipe craftable by hand, and the resources and level
            // stay as they were.
            Set("1 - Item", "CraftingStation", " ");
            Assert.Equal("Mead Base: Battle Potion: 5 Wood, 2 Resin; by hand, level 2; icon 48x48", World.Recipes().First());
        }

        [Fact]
        public void Duration_ChangesTheStatusEffect_ForPotionsDrunkLater()
        {
            Load();
            Set("1 - Item", "Duration", "60");
            Assert.Equal(60f, ObjectDB.instance.m_StatusEffects.OfType<SE_BattleFury>().Single().m_ttl);
            World.Drink(Player, "BattleMead");
            // The published expiry runs three seconds past the duration: 60 gives Now + 63 s, just
            // as 300 gives 303 below.
            Assert.Equal(Now + 63 * Seconds, BuffState.ReadUntil(Player));
        }

        [Fact]
        public void Buff_PublishesItsExpiry_RefreshesAndClears()
        {
            Load();
            World.Drink(Player, "BattleMead");
            Assert.Equal(Now + 303 * Seconds, BuffState.ReadUntil(Player));
            Assert.Contains("The wilds answer your challenge", Output);

            // The network clock jumps: the next sync publishes now + the time left.
            ZNet.instance.m_time = ZNet.instance.m_time.AddSeconds(100);
            World.Wait(2);
            // 300 - 2 = 298 s of the effect are left, and the same 3 s added gives 301. This is
            // measured from the jumped clock, not from the expiry published before.
            Assert.Equal(Now + 301 * Seconds, BuffState.ReadUntil(Player));

            World.Wait(1);
            World.Drink(Player, "BattleMead");
            Assert.Equal(Now + 303 * Seconds, BuffState.ReadUntil(Player));
            // A refresh resets the expiry to 303 s without repeating the start message.
            Assert.DoesNotContain("The wilds", Output);

            World.Wait(300);
            // After 300 more seconds the effect has ended, the published value is cleared to 0 and
            // the fade message is logged.
            Assert.Equal(0, BuffState.ReadUntil(Player));
            Assert.Contains("The battle fury fades", Output);

            Player remote = World.AddPlayer("Remote");
            // Owner 2 makes this player's ZDO belong to another peer, and nothing is published for
            // a player this host does not own.
            remote.GetComponent<ZNetView>().GetZDO().SetOwner(2);
            World.Drink(remote, "BattleMead");
            Assert.Equal(0, BuffState.ReadUntil(remote));
        }

        [Fact]
        public void SpawnBoost_HandsUpdateSpawnListAScaledCopy()
        {
            Load();
            Set("2 - Spawning", "GroupSizeBonus", "2");
            Set("3 - Stars", "MaxLevelBonus", "1");
            Set("9 - Debug", "DebugLogging", "true");
            World.Drink(Player, "BattleMead");
            World.Wait(1);
            SpawnSystem zone = World.Zones[Heightmap.Biome.Meadows];
            SpawnSystem.SpawnData boar = zone.m_lastSpawnList[0], deer = zone.m_lastSpawnList[1];
            // Meadows scales frequency, chance and cap by 3 and level-up by 2. Interval 90 / 3 =
            // 30, chance 20 * 3 = 60, cap 3 * 3 = 9 (under the default limit of 12), group 2 + 2 =
            // 4, level-up from 0 to 20, max level 3 + 1 = 4.
            Assert.Equal((30f, 60f, 9, 4, 20f, 4), (boar.m_spawnInterval, boar.m_spawnChance, boar.m_maxSpawned, boar.m_groupSizeMax, boar.m_overrideLevelupChance, boar.m_maxLevel));
            // Deer's chance 50 * 3 = 150 is held at 100, its cap becomes 2 * 3 = 6, and its max
            // level of 1 is not raised.
            Assert.Equal((100f, 6, 1), (deer.m_spawnChance, deer.m_maxSpawned, deer.m_maxLevel));
            // The vanilla spawner keeps its 90 s interval, so the scaled values live in a copy.
            Assert.Equal(90f, zone.m_spawners[0].m_spawnInterval);
            Assert.Contains("Scaled 2/2 spawners for biomes [Meadows] with 1 buffed player(s)", Output);

            Set("2 - Spawning", "AbsoluteMaxPerSpawner", "5");
            World.Wait(1);
            // Lowering the limit to 5 caps the boar's 9 on the next update.
            Assert.Equal(5, zone.m_lastSpawnList[0].m_maxSpawned);
        }

        [Fact]
        public void SpawnBoost_StaysVanilla_WithoutABuffedPlayer_OrWhenDisabled()
        {
            Load();
            SpawnSystem zone = World.Zones[Heightmap.Biome.Meadows];
            World.Wait(1);
            // Same instance: with no buffed player, no copy is made.
            Assert.Same(zone.m_spawners, zone.m_lastSpawnList);
            World.Drink(Player, "BattleMead");
            Set("0 - General", "Enabled", "false");
            World.Wait(1);
            // The list stays untouched even with a buffed player once Enabled is false.
            Assert.Same(zone.m_spawners, zone.m_lastSpawnList);
        }

        [Fact]
        public void SpawnBoost_ScalesRaids_OnlyWithAffectRaids()
        {
            Load();
            SpawnSystem zone = World.Zones[Heightmap.Biome.Meadows];
            World.Drink(Player, "BattleMead");
            World.Raid(true);
            World.Wait(1);
            // Without AffectRaids the raid list passes through untouched, while the normal list is
            // already a scaled copy.
            Assert.Same(World.RaidSpawners, zone.m_lastRaidSpawnList);
            Assert.NotSame(zone.m_spawners, zone.m_lastSpawnList);
            Set("2 - Spawning", "AffectRaids", "true");
            World.Wait(1);
            // The raiding boar's 30 s interval divided by Meadows' 3 gives 10.
            Assert.Equal(10f, zone.m_lastRaidSpawnList[0].m_spawnInterval);
        }

        [Fact]
        public void SpawnBoost_TakesTheHigherSharedBiome_AndStacksExtraBuffedPlayers()
        {
            Load();
            Set("2 - Spawning", "StackBonusPerExtraPlayer", "0.5");
            SpawnSystem forest = World.Zones[Heightmap.Biome.BlackForest];
            // The forest zone now also counts as Meadows, so a spawner that lists both biomes can
            // take Meadows' higher values.
            forest.GetComponent<Heightmap>().m_biome |= Heightmap.Biome.Meadows;
            World.Enter(Player, Heightmap.Biome.BlackForest);
            World.Drink(Player, "BattleMead");
            World.Wait(1);
            // The greydwarf lists only Black Forest: 60 / 2.5 = 24. The forest wolf also lists
            // Meadows and takes its 3: 150 / 3 = 50.
            Assert.Equal((24f, 50f), (forest.m_lastSpawnList[0].m_spawnInterval, forest.m_lastSpawnList[1].m_spawnInterval));

            Player second = World.AddPlayer("Second");
            World.Enter(second, Heightmap.Biome.BlackForest);
            World.Drink(second, "BattleMead");
            World.Wait(1);
            // A second buffed player adds 0.5: 2.5 + 0.5 = 3, and 60 / 3 = 20.
            Assert.Equal(20f, forest.m_lastSpawnList[0].m_spawnInterval);
        }

        [Fact]
        public void SpawnBoost_RebuildsItsCache_AfterAConfigChangeAndAfterAMinute()
        {
            Load();
            SpawnSystem zone = World.Zones[Heightmap.Biome.Meadows];
            World.Drink(Player, "BattleMead");
            World.Wait(1);
            Set("4 - Biome Meadows", "SpawnFrequencyMultiplier", "2");
            World.Wait(1);
            // A config change rebuilds the cache at once: Meadows frequency 2 gives 90 / 2 = 45.
            Assert.Equal(45f, zone.m_lastSpawnList[0].m_spawnInterval);
            zone.m_spawners[0].m_spawnInterval = 180f;
            World.Wait(1);
            // The vanilla interval, now 180, is not seen yet, because the cached copy still gives
            // 45.
            Assert.Equal(45f, zone.m_lastSpawnList[0].m_spawnInterval);
            World.Wait(60);
            // Sixty seconds later the cache is rebuilt: 180 / 2 = 90.
            Assert.Equal(90f, zone.m_lastSpawnList[0].m_spawnInterval);
        }

        [Fact]
        public void Console_ShowsTheBuffAndTheBiomeMultipliers()
        {
            Load();
            World.Drink(Player, "BattleMead");
            World.Terminal.TryRunCommand("battlepotion");
            string shown = Output;
            Assert.Contains("Battle Fury active, 303s left", shown);
            // These are the default Meadows multipliers that the spawn tests above work with.
            Assert.Contains("Biome Meadows: frequency x3, chance x3, cap x3, level-up x2", shown);
            Assert.DoesNotContain("disabled", shown);

            // After 310 s, the 303 s buff has run out.
            World.Wait(310);
            Set("0 - General", "Enabled", "false");
            _ = Output;
            World.Terminal.TryRunCommand("battlepotion");
            shown = Output;
            Assert.Contains("Battle Fury inactive", shown);
            Assert.Contains("Spawn boost is disabled in the config.", shown);
        }
    }
}

/*
 * Binds every BepInEx setting of the mod and turns the per-biome entries into multiplier sets.
 * Bind must run before any entry field or lookup is read. It fills the public entries, creates one
 * Frequency/Chance/Cap/Level group per row of Defaults, and hooks a change counter. ForSpawner
 * reads live entry values on each call, so edits take effect without rebinding. ParseRecipe turns
 * the recipe string into item/amount pairs for the item registration code.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace BattlePotion
{
    internal static class BattlePotionConfig
    {
        /// <summary>
        /// One row per biome with its default frequency, chance, cap and level-up multipliers. Each
        /// row becomes its own "4 - Biome &lt;name&gt;" section. A biome not listed here gets no
        /// entries and never matches in ForSpawner.
        /// </summary>
        private static readonly (Heightmap.Biome biome, float frequency, float chance, float cap, float level)[] Defaults =
        {
            (Heightmap.Biome.Meadows, 3f, 3f, 3f, 2f),
            (Heightmap.Biome.BlackForest, 2.5f, 2.5f, 2.5f, 2f),
            (Heightmap.Biome.Swamp, 2f, 2f, 2f, 1.75f),
            (Heightmap.Biome.Mountain, 2f, 2f, 2f, 1.75f),
            (Heightmap.Biome.Plains, 1.75f, 1.75f, 2f, 1.5f),
            (Heightmap.Biome.Mistlands, 1.5f, 1.5f, 1.75f, 1.5f),
            (Heightmap.Biome.AshLands, 1.5f, 1.5f, 1.5f, 1.25f),
            (Heightmap.Biome.DeepNorth, 1.5f, 1.5f, 1.5f, 1.25f),
            (Heightmap.Biome.Ocean, 1f, 1f, 1f, 1f),
        };

        /// <summary>
        /// Filled only by Bind, with one single-biome key per row of Defaults.
        /// </summary>
        private static readonly Dictionary<Heightmap.Biome, BiomeEntries> Biomes = new Dictionary<Heightmap.Biome, BiomeEntries>();

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<string> Recipe;
        public static ConfigEntry<string> CraftingStation;
        public static ConfigEntry<int> MinStationLevel;
        public static ConfigEntry<float> Duration;
        public static ConfigEntry<int> AbsoluteMaxPerSpawner;
        public static ConfigEntry<float> StackBonusPerExtraPlayer;
        public static ConfigEntry<int> GroupSizeBonus;
        public static ConfigEntry<float> LevelUpChanceCap;
        public static ConfigEntry<int> MaxLevelBonus;
        public static ConfigEntry<bool> AffectRaids;
        public static ConfigEntry<bool> DebugLogging;

        /// Incremented whenever any setting changes.
        public static int Version { get; private set; }

        /// All biomes that have their own multiplier entries.
        public static IEnumerable<Heightmap.Biome> ConfiguredBiomes => Biomes.Keys;

        public static void Bind(ConfigFile config)
        {
            // These defaults are also what AddItems registers the Mead Base with, before
            // ApplyRecipe applies the live values.
            Enabled = config.Bind("0 - General", "Enabled", true,
                AdminOnly("Master switch for the spawn boost. The item stays craftable when disabled."));
            Recipe = config.Bind("1 - Item", "Recipe", "Honey:20,Chitin:10,BoneFragments:20",
                AdminOnly("Cost of Mead Base: Battle Potion as Item:Amount pairs separated by commas, e.g. Wood:5,Resin:2."));
            CraftingStation = config.Bind("1 - Item", "CraftingStation", "piece_MeadCauldron",
                AdminOnly("Prefab name of the station that makes the Mead Base (piece_MeadCauldron, piece_workbench, forge, ...). Empty = craft by hand."));
            MinStationLevel = config.Bind("1 - Item", "MinStationLevel", 1,
                AdminOnly("Required crafting station level for the Mead Base.", new AcceptableValueRange<int>(1, 10)));
            Duration = config.Bind("1 - Item", "Duration", 300f,
                AdminOnly("Buff duration in seconds. Applies to newly drunk potions.", new AcceptableValueRange<float>(10f, 3600f)));
            AbsoluteMaxPerSpawner = config.Bind("2 - Spawning", "AbsoluteMaxPerSpawner", 12,
                AdminOnly("Hard ceiling for any single spawner's max simultaneous creatures after scaling. Never lowers vanilla values.", new AcceptableValueRange<int>(1, 100)));
            StackBonusPerExtraPlayer = config.Bind("2 - Spawning", "StackBonusPerExtraPlayer", 0f,
                AdminOnly("Added to frequency/chance/cap multipliers per additional buffed player in the same zone. 0 = buffed players share one cap.", new AcceptableValueRange<float>(0f, 2f)));
            GroupSizeBonus = config.Bind("2 - Spawning", "GroupSizeBonus", 0,
                AdminOnly("Extra creatures added to the maximum pack size of boosted spawners (still limited by the cap).", new AcceptableValueRange<int>(0, 10)));
            AffectRaids = config.Bind("2 - Spawning", "AffectRaids", false, AdminOnly("Also boost raid/event spawns."));
            LevelUpChanceCap = config.Bind("3 - Stars", "LevelUpChanceCap", 50f,
                AdminOnly("Upper limit (percent) for the boosted star level-up chance, before the game's own world and location modifiers. Never lowers a spawner's vanilla chance.", new AcceptableValueRange<float>(0f, 100f)));
            MaxLevelBonus = config.Bind("3 - Stars", "MaxLevelBonus", 0,
                AdminOnly("Extra star levels allowed above the spawner's vanilla maximum.", new AcceptableValueRange<int>(0, 3)));

            foreach ((Heightmap.Biome biome, float frequency, float chance, float cap, float level) in Defaults)
            {
                string section = $"4 - Biome {biome}";
                Biomes[biome] = new BiomeEntries
                {
                    Frequency = config.Bind(section, "SpawnFrequencyMultiplier", frequency,
                        AdminOnly("Divides the spawn interval: 2 = spawn attempts twice as often. 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                    Chance = config.Bind(section, "SpawnChanceMultiplier", chance,
                        AdminOnly("Multiplies each attempt's spawn chance (capped at 100%). 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                    Cap = config.Bind(section, "MaxSpawnedMultiplier", cap, AdminOnly("Multiplies each spawner's max simultaneous creatures. 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                    Level = config.Bind(section, "LevelUpChanceMultiplier", level,
                        AdminOnly("Multiplies the star level-up chance. 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                };
            }

            // Not wrapped in AdminOnly, so unlike the other entries it carries no admin-only
            // marking.
            DebugLogging = config.Bind("9 - Debug", "DebugLogging", false, "Log every scaled spawn list (local only).");

            // Fires for any entry bound to this config file, so Version grows on every change,
            // whichever setting it was.
            config.SettingChanged += (_, __) => Version++;
        }

        /// Highest multipliers among the configured biomes shared by the
        /// spawner's biomes and the zone's biomes.
        public static Logic.BiomeMultipliers ForSpawner(Heightmap.Biome spawnerBiomes, Heightmap.Biome zoneBiomes)
        {
            // Starts from None, so a spawner whose biomes share no configured biome with the zone
            // gets None back.
            Logic.BiomeMultipliers highest = Logic.BiomeMultipliers.None;
            foreach (KeyValuePair<Heightmap.Biome, BiomeEntries> configured in Biomes)
            {
                // Biomes are bit flags, and a configured biome counts only if its bit is set in
                // both masks. Example: a Meadows|BlackForest spawner in a Meadows zone matches
                // only Meadows, so only the Meadows entries are folded in.
                if ((spawnerBiomes & configured.Key) != 0 && (zoneBiomes & configured.Key) != 0)
                {
                    highest = Logic.BiomeMultipliers.Max(highest, configured.Value.Value);
                }
            }

            return highest;
        }

        /// <summary>
        /// Lazily splits "Item:Amount" pairs, so each enumeration re-parses and re-logs warnings.
        /// Example: "Honey:20,Chitin:10,BoneFragments:20" yields three pairs.
        /// </summary>
        public static IEnumerable<(string item, int amount)> ParseRecipe(string recipe)
        {
            // RemoveEmptyEntries drops the gap in "Wood:5,,Resin:2". A blank like " " survives the
            // split, though, and is then rejected with a warning.
            foreach (string entry in recipe.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Trim().Split(':');
                // An entry is kept only with exactly one colon and a positive integer. "Wood",
                // "Wood:0", "Wood:-1" and "a:b:c" are each logged and skipped. "Wood : 5" passes
                // because int.TryParse accepts surrounding spaces and the name is trimmed.
                if (parts.Length == 2 && int.TryParse(parts[1], out int amount) && amount > 0)
                {
                    yield return (parts[0].Trim(), amount);
                }
                else
                {
                    BattlePotionPlugin.Log.LogWarning($"Ignoring invalid recipe entry '{entry}'");
                }
            }
        }

        /// <summary>
        /// Attaches the range, if any, plus a ConfigurationManagerAttributes with IsAdminOnly set,
        /// which marks the entry as admin-only.
        /// </summary>
        private static ConfigDescription AdminOnly(string description, AcceptableValueBase range = null)
        {
            return new ConfigDescription(description, range, new ConfigurationManagerAttributes { IsAdminOnly = true });
        }

        /// <summary>
        /// Holds the four entries bound for one biome section.
        /// </summary>
        private sealed class BiomeEntries
        {
            public ConfigEntry<float> Frequency;
            public ConfigEntry<float> Chance;
            public ConfigEntry<float> Cap;
            public ConfigEntry<float> Level;

            /// <summary>
            /// Built on each read from the current entry values, so it always reflects the latest
            /// config.
            /// </summary>
            public Logic.BiomeMultipliers Value => new Logic.BiomeMultipliers(Frequency.Value, Chance.Value, Cap.Value, Level.Value);
        }
    }
}

using System.Collections.Generic;
using BattlePotion.Logic;
using BepInEx.Configuration;

namespace BattlePotion
{
    /// <summary>
    /// Admin-only entries are enforced by the server; biome multipliers are read live, while item
    /// entries are pushed into the recipe and status effect by the plugin.
    /// </summary>
    internal static class BattlePotionConfig
    {
        public static ConfigEntry<bool> Enabled;

        public static ConfigEntry<string> Recipe;
        public static ConfigEntry<string> CraftingStation;
        public static ConfigEntry<int> MinStationLevel;

        public static ConfigEntry<float> Duration;

        public static ConfigEntry<int> AbsoluteMaxPerSpawner;
        public static ConfigEntry<float> StackBonusPerExtraPlayer;
        public static ConfigEntry<int> GroupSizeBonus;
        public static ConfigEntry<bool> AffectRaids;

        public static ConfigEntry<float> LevelUpChanceCap;
        public static ConfigEntry<int> MaxLevelBonus;

        public static ConfigEntry<bool> DebugLogging;

        // Default multipliers per spawner biome group: {frequency, chance, cap, level-up}.
        private static readonly (Heightmap.Biome biome, float frequency, float chance, float cap, float level)[] Defaults =
        {
            (Heightmap.Biome.Meadows, 3.00f, 3.00f, 3.00f, 2.00f),
            (Heightmap.Biome.BlackForest, 2.50f, 2.50f, 2.50f, 2.00f),
            (Heightmap.Biome.Swamp, 2.00f, 2.00f, 2.00f, 1.75f),
            (Heightmap.Biome.Mountain, 2.00f, 2.00f, 2.00f, 1.75f),
            (Heightmap.Biome.Plains, 1.75f, 1.75f, 2.00f, 1.50f),
            (Heightmap.Biome.Mistlands, 1.50f, 1.50f, 1.75f, 1.50f),
            (Heightmap.Biome.AshLands, 1.50f, 1.50f, 1.50f, 1.25f),
            (Heightmap.Biome.DeepNorth, 1.50f, 1.50f, 1.50f, 1.25f),
            (Heightmap.Biome.Ocean, 1.00f, 1.00f, 1.00f, 1.00f),
        };

        private sealed class BiomeEntries
        {
            public ConfigEntry<float> Frequency;
            public ConfigEntry<float> Chance;
            public ConfigEntry<float> Cap;
            public ConfigEntry<float> Level;

            public BiomeMultipliers Value =>
                new BiomeMultipliers(Frequency.Value, Chance.Value, Cap.Value, Level.Value);
        }

        /// <summary>
        /// Filled once in Bind; its keys are the only biomes the spawn patch tests a heightmap for.
        /// </summary>
        private static readonly Dictionary<Heightmap.Biome, BiomeEntries> Biomes =
            new Dictionary<Heightmap.Biome, BiomeEntries>();

        // Incremented on every config change so cached spawn lists rebuild.
        public static int Version { get; private set; }

        public static IEnumerable<Heightmap.Biome> ConfiguredBiomes => Biomes.Keys;

        public static void Bind(ConfigFile config)
        {
            Enabled = config.Bind("0 - General", "Enabled", true,
                AdminOnly("Master switch for the spawn boost. The item stays craftable when disabled."));

            Recipe = config.Bind("1 - Item", "Recipe", "Wood:5",
                AdminOnly("Crafting cost as Item:Amount pairs separated by commas, e.g. Wood:5,Resin:2."));
            CraftingStation = config.Bind("1 - Item", "CraftingStation", "piece_workbench",
                AdminOnly("Prefab name of the crafting station (piece_workbench, forge, piece_cauldron, ...). Empty = craft by hand."));
            MinStationLevel = config.Bind("1 - Item", "MinStationLevel", 1,
                AdminOnly("Required crafting station level.", new AcceptableValueRange<int>(1, 10)));

            Duration = config.Bind("1 - Item", "Duration", 300f,
                AdminOnly("Buff duration in seconds. Applies to newly drunk meads.", new AcceptableValueRange<float>(10, 3600)));

            AbsoluteMaxPerSpawner = config.Bind("2 - Spawning", "AbsoluteMaxPerSpawner", 12,
                AdminOnly("Hard ceiling for any single spawner's max simultaneous creatures after scaling. Never lowers vanilla values.",
                    new AcceptableValueRange<int>(1, 100)));
            StackBonusPerExtraPlayer = config.Bind("2 - Spawning", "StackBonusPerExtraPlayer", 0f,
                AdminOnly("Added to frequency/chance/cap multipliers per additional buffed player in the same zone. 0 = buffed players share one cap.",
                    new AcceptableValueRange<float>(0f, 2f)));
            GroupSizeBonus = config.Bind("2 - Spawning", "GroupSizeBonus", 0,
                AdminOnly("Extra creatures added to the maximum pack size of boosted spawners (still limited by the cap).",
                    new AcceptableValueRange<int>(0, 10)));
            AffectRaids = config.Bind("2 - Spawning", "AffectRaids", false,
                AdminOnly("Also boost raid/event spawns."));

            LevelUpChanceCap = config.Bind("3 - Stars", "LevelUpChanceCap", 50f,
                AdminOnly("Upper limit (percent) for the boosted star level-up chance, before the game's own world and location modifiers. Never lowers a spawner's vanilla chance.",
                    new AcceptableValueRange<float>(0f, 100f)));
            MaxLevelBonus = config.Bind("3 - Stars", "MaxLevelBonus", 0,
                AdminOnly("Extra star levels allowed above the spawner's vanilla maximum.",
                    new AcceptableValueRange<int>(0, 3)));

            // Each biome gets its own section, so the same four key names repeat per biome without
            // colliding.
            foreach (var (biome, frequency, chance, cap, level) in Defaults)
            {
                string section = "4 - Biome " + biome;
                Biomes[biome] = new BiomeEntries
                {
                    Frequency = config.Bind(section, "SpawnFrequencyMultiplier", frequency,
                        AdminOnly("Divides the spawn interval: 2 = spawn attempts twice as often. 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                    Chance = config.Bind(section, "SpawnChanceMultiplier", chance,
                        AdminOnly("Multiplies each attempt's spawn chance (capped at 100%). 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                    Cap = config.Bind(section, "MaxSpawnedMultiplier", cap,
                        AdminOnly("Multiplies each spawner's max simultaneous creatures. 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                    Level = config.Bind(section, "LevelUpChanceMultiplier", level,
                        AdminOnly("Multiplies the star level-up chance. 1 = vanilla.", new AcceptableValueRange<float>(1f, 10f))),
                };
            }

            // Not admin-only: logging is a per-machine choice.
            DebugLogging = config.Bind("9 - Debug", "DebugLogging", false, "Log every scaled spawn list (local only).");

            // Any change in this file, including unrelated entries, bumps Version; the spawn cache
            // only compares it, so spurious bumps cost a rebuild and nothing more.
            config.SettingChanged += (_, __) => Version++;
        }

        /// <summary>
        /// Biome is a flags enum: a spawner may list several biomes and a zone may contain several.
        /// Only biomes present in both count, and each multiplier takes its highest value among
        /// them. Example: spawner Meadows|BlackForest in a zone with both gives frequency 3.0; with
        /// no overlap the result is None, which leaves the spawner vanilla.
        /// </summary>
        public static BiomeMultipliers ForSpawner(Heightmap.Biome spawnerBiomes, Heightmap.Biome zoneBiomes)
        {
            BiomeMultipliers combined = BiomeMultipliers.None;
            foreach (KeyValuePair<Heightmap.Biome, BiomeEntries> entry in Biomes)
            {
                if ((spawnerBiomes & entry.Key) != 0 && (zoneBiomes & entry.Key) != 0)
                {
                    combined = BiomeMultipliers.Max(combined, entry.Value.Value);
                }
            }
            return combined;
        }

        /// <summary>Parses "Wood:5,Resin:2" into prefab/amount pairs; skips invalid entries.</summary>
        public static IEnumerable<(string prefab, int amount)> ParseRecipe(string recipe)
        {
            // Empty pieces from doubled or trailing commas are dropped; a null recipe string would
            // throw here.
            foreach (string entry in recipe.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Trim().Split(':');
                // Exactly one colon and a positive amount; "Wood:0" and "Wood" are both rejected.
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

        private static ConfigDescription AdminOnly(string description, AcceptableValueBase range = null)
        {
            return new ConfigDescription(description, range, new ConfigurationManagerAttributes { IsAdminOnly = true });
        }
    }
}

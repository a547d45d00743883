// Stand-in for the game world and its start, shared by the example and the tests: the vanilla
// prefabs the mod looks up, a zone per biome with a few spawners, a raid spawn list, the local
// player, and the game's clock. Its values are its own. A plain stand-in that lets the mod run.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimHost
{
    public class World
    {
        private static readonly (Heightmap.Biome zone, string name, Heightmap.Biome biomes, float interval, float chance, int max, int groupMax, int maxLevel, float levelUp)[] Spawners =
        {
            (Heightmap.Biome.Meadows, "Boar", Heightmap.Biome.Meadows, 90f, 20f, 3, 2, 3, 0f),
            (Heightmap.Biome.Meadows, "Deer", Heightmap.Biome.Meadows, 120f, 50f, 2, 1, 1, 0f),
            (Heightmap.Biome.BlackForest, "Greydwarf", Heightmap.Biome.BlackForest, 60f, 40f, 4, 3, 3, 0f),
            (Heightmap.Biome.BlackForest, "Forest wolf", Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest, 150f, 30f, 2, 2, 3, 15f),
            (Heightmap.Biome.Swamp, "Draugr", Heightmap.Biome.Swamp, 100f, 40f, 3, 2, 3, 0f),
            (Heightmap.Biome.Swamp, "Leech", Heightmap.Biome.Swamp, 200f, 60f, 10, 1, 2, 0f),
            (Heightmap.Biome.Mountain, "Wolf", Heightmap.Biome.Mountain, 150f, 30f, 4, 3, 3, 0f),
            (Heightmap.Biome.Plains, "Goblin", Heightmap.Biome.Plains, 200f, 25f, 3, 3, 3, 0f),
            (Heightmap.Biome.Mistlands, "Seeker", Heightmap.Biome.Mistlands, 180f, 30f, 2, 2, 3, 0f),
            (Heightmap.Biome.AshLands, "Charred", Heightmap.Biome.AshLands, 120f, 40f, 3, 2, 3, 0f),
            (Heightmap.Biome.DeepNorth, "Ice troll", Heightmap.Biome.DeepNorth, 300f, 20f, 1, 1, 3, 0f),
            (Heightmap.Biome.Ocean, "Serpent", Heightmap.Biome.Ocean, 600f, 10f, 1, 1, 1, 0f),
        };

        public World()
        {
            // Time.time is assigned directly here. In Unity it is read-only and moved by the
            // engine, so this host's clock is only what Wait adds.
            Time.time = 0f;
            ZNet.instance = new ZNet();
            ZNetScene.instance = new ZNetScene();
            ObjectDB.instance = null;
            Player.m_localPlayer = null;
            Player.s_players.Clear();
            Terminal.commands.Clear();
            PrefabManager.Reset();
            ItemManager.Reset();

            AddItem("Honey", "Honey");
            AddItem("Chitin", "Chitin");
            AddItem("BoneFragments", "Bone fragments");
            AddItem("Wood", "Wood");
            AddItem("Resin", "Resin");
            AddItem("MeadPoisonResist", "Poison resistance mead");
            ItemDrop frostBase = AddItem("MeadBaseFrostResist", "Mead base: Frost resistance");
            ItemDrop frostMead = AddItem("MeadFrostResist", "Frost resistance mead");
            foreach (string station in new[] { "piece_MeadCauldron", "piece_workbench", "forge" })
            {
                AddPrefab(station).AddComponent<CraftingStation>();
            }
            AddPrefab("fermenter").AddComponent<Fermenter>().m_conversion.Add(new Fermenter.ItemConversion { m_from = frostBase, m_to = frostMead, m_producedItems = 5 });

            foreach (Heightmap.Biome biome in Enum.GetValues(typeof(Heightmap.Biome)).Cast<Heightmap.Biome>().Where(biome => biome != Heightmap.Biome.None))
            {
                GameObject zone = new GameObject("Zone " + biome);
                zone.AddComponent<Heightmap>().m_biome = biome;
                SpawnSystem spawnSystem = zone.AddComponent<SpawnSystem>();
                spawnSystem.m_spawners = Spawners.Where(row => row.zone == biome).Select(row => new SpawnSystem.SpawnData
                {
                    m_name = row.name,
                    m_biome = row.biomes,
                    m_spawnInterval = row.interval,
                    m_spawnChance = row.chance,
                    m_maxSpawned = row.max,
                    m_groupSizeMax = row.groupMax,
                    m_maxLevel = row.maxLevel,
                    m_overrideLevelupChance = row.levelUp,
                }).ToList();
                Zones[biome] = spawnSystem;
            }
        }

        public Dictionary<Heightmap.Biome, SpawnSystem> Zones { get; } = new Dictionary<Heightmap.Biome, SpawnSystem>();

        /// The spawn list of a raid, in whichever zone it runs.
        public List<SpawnSystem.SpawnData> RaidSpawners { get; } = new List<SpawnSystem.SpawnData>
        {
            new SpawnSystem.SpawnData { m_name = "Raiding boar", m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest, m_spawnInterval = 30f, m_spawnChance = 50f, m_maxSpawned = 4, m_groupSizeMax = 2, m_maxLevel = 2 },
            new SpawnSystem.SpawnData { m_name = "Raiding neck", m_biome = Heightmap.Biome.Meadows, m_spawnInterval = 40f, m_spawnChance = 40f, m_maxSpawned = 3, m_groupSizeMax = 2, m_maxLevel = 2 },
        };

        public Terminal Terminal { get; } = new Terminal();

        /// The game's start: its prefabs exist, ObjectDB comes up, and the local player stands in the Meadows.
        public void Start()
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            new GameObject("_GameMain").AddComponent<ObjectDB>();
            Player.m_localPlayer = AddPlayer("Player");
        }

        /// A player owned here, standing in the Meadows.
        public Player AddPlayer(string name)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.AddComponent<ZNetView>();
            Player player = gameObject.AddComponent<Player>();
            player.m_zone = Zones[Heightmap.Biome.Meadows];
            return player;
        }

        public void Drink(Player player, string itemName)
        {
            player.ConsumeItem(ObjectDB.instance.GetItemPrefab(itemName).GetComponent<ItemDrop>().m_itemData);
        }

        public void Enter(Player player, Heightmap.Biome biome) => player.m_zone = Zones[biome];

        /// A raid starts or ends in the local player's zone.
        public void Raid(bool on) => Player.m_localPlayer.m_zone.m_raidSpawners = on ? RaidSpawners : null;

        /// Game time passes a second at a time: the clocks move, status effects update, zones update.
        public void Wait(float seconds)
        {
            // Ticks are one second long, with a shorter last tick: Wait(2.5) runs 1, 1 and 0.5,
            // and Wait(0) runs none. Unity instead advances time frame by frame.
            for (float left = seconds; left > 0f; left -= 1f)
            {
                float dt = Math.Min(1f, left);
                Time.time += dt;
                ZNet.instance.m_time = ZNet.instance.m_time.AddSeconds(dt);
                foreach (Player player in Player.s_players)
                {
                    player.UpdateStatusEffects(dt);
                }
                foreach (SpawnSystem zone in Zones.Values)
                {
                    zone.UpdateSpawning();
                }
            }
        }

        /// The recipes as the crafting screen shows them, then the fermenter's conversions.
        public IEnumerable<string> Recipes()
        {
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                string resources = string.Join(", ", recipe.m_resources.Select(resource => $"{resource.m_amount} {Name(resource.m_resItem)}"));
                string station = recipe.m_craftingStation ? recipe.m_craftingStation.name : "by hand";
                yield return $"{Name(recipe.m_item)}: {resources}; {station}, level {recipe.m_minStationLevel}; icon {Icon(recipe.m_item)}";
            }
            foreach (Fermenter.ItemConversion conversion in ZNetScene.instance.GetPrefab("fermenter").GetComponent<Fermenter>().m_conversion)
            {
                yield return $"Fermenter: {Name(conversion.m_from)} -> {conversion.m_producedItems} {Name(conversion.m_to)}; icon {Icon(conversion.m_to)}";
            }
        }

        private static string Name(ItemDrop item) => Localization.instance.Localize(item.m_itemData.m_shared.m_name);

        private static string Icon(ItemDrop item)
        {
            Sprite icon = item.m_itemData.m_shared.m_icons.FirstOrDefault();
            return icon ? $"{icon.rect.width}x{icon.rect.height}" : "none";
        }

        private static GameObject AddPrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            ZNetScene.instance.m_prefabs.Add(prefab);
            return prefab;
        }

        private static ItemDrop AddItem(string name, string displayName)
        {
            ItemDrop item = AddPrefab(name).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = displayName;
            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            item.m_itemData.m_shared.m_icons = new[] { Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f)) };
            return item;
        }
    }
}

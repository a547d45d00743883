// The start: does the host's part (BepInEx's chainloader and the game) and reads game actions from
// standard input; see README.
using System;
using System.Linq;
using BattlePotion;
using UnityEngine;
using ValheimHost;

World world = new World();
// The plug-in is created before world.Start, which raises the vanilla-prefabs event, creates
// ObjectDB and adds the local player, so whatever the plug-in hooks at load is already in place.
BattlePotionPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<BattlePotionPlugin>();
world.Start();
// Read only after Start, because Start is what assigns m_localPlayer.
Player player = Player.m_localPlayer;

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splitting into at most two parts keeps spaces inside the argument, as in "set 2 -
    // Spawning/GroupSizeBonus = 2".
    string[] words = line.Trim().Split(' ', 2);
    string argument = words.Length > 1 ? words[1].Trim() : "";
    switch (words[0])
    {
        case "drink":
            world.Drink(player, argument);
            break;
        case "wait":
            // The invariant culture makes "2.5" parse the same on any system locale.
            world.Wait(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
            SpawnSystem zone = world.Zones[player.GetCurrentBiome()];
            Console.WriteLine($"Spawn list of {zone.name}:");
            // The raid list is appended only while a raid runs, meaning m_raidSpawners is not
            // null.
            foreach (SpawnSystem.SpawnData spawner in zone.m_lastSpawnList.Concat(zone.m_raidSpawners != null ? zone.m_lastRaidSpawnList : new()))
            {
                Console.WriteLine("  " + spawner);
            }
            break;
        case "biome":
            world.Enter(player, Enum.Parse<Heightmap.Biome>(argument));
            break;
        case "raid":
            world.Raid(argument == "on");
            break;
        case "set":
            string[] setting = argument.Split('=', 2);
            string[] path = setting[0].Split('/', 2);
            // "2 - Spawning/GroupSizeBonus = 2" gives section "2 - Spawning", key "GroupSizeBonus"
            // and text "2". An unbound path gets null from the indexer, and a line without '=' has
            // no setting[1].
            plugin.Config[path[0].Trim(), path[1].Trim()].SetSerializedValue(setting[1].Trim());
            break;
        case "recipes":
            world.Recipes().ToList().ForEach(Console.WriteLine);
            break;
        default:
            // Any other line goes whole to the terminal, so "battlepotion" runs the plug-in's
            // command.
            world.Terminal.TryRunCommand(line);
            break;
    }
}

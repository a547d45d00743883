/*
 * Implements the "battlepotion" console command. For the local player it reports whether Battle
 * Fury is active, judged by the expiry timestamp stored on the player's network object, and which
 * multipliers apply in the biome the player stands in.
 */
using System;
using Jotunn.Entities;

namespace BattlePotion
{
    internal class BattlePotionCommand : ConsoleCommand
    {
        public override string Name => "battlepotion";

        public override string Help => "Show Battle Potion buff state and multipliers for the current biome";

        public override void Run(string[] args, Terminal context)
        {
            Player player = Player.m_localPlayer;
            if (player == null || ZNet.instance == null)
            {
                context?.AddString("No local player.");
                return;
            }

            DateTime now = ZNet.instance.GetTime();
            long until = BuffState.ReadUntil(player);
            // Expiry and network time are both in ticks. A past or unset expiry (0) gives 0
            // seconds, which prints as inactive.
            double remaining = until > now.Ticks ? TimeSpan.FromTicks(until - now.Ticks).TotalSeconds : 0d;

            Heightmap.Biome biome = player.GetCurrentBiome();
            // The current biome serves as both spawner and zone biome, so the result is what a
            // spawner of that biome would get here.
            Logic.BiomeMultipliers multipliers = BattlePotionConfig.ForSpawner(biome, biome);
            context?.AddString(remaining > 0d
                ? string.Format("Battle Fury active, {0:0}s left", remaining)
                : "Battle Fury inactive");
            context?.AddString(string.Format("Biome {0}: frequency x{1}, chance x{2}, cap x{3}, level-up x{4}",
                biome, multipliers.Frequency, multipliers.Chance, multipliers.Cap, multipliers.Level));
            if (!BattlePotionConfig.Enabled.Value)
            {
                context?.AddString("Spawn boost is disabled in the config.");
            }
        }
    }
}

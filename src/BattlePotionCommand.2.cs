using Jotunn.Entities;
using Jotunn.Managers;

namespace BattlePotion
{
    internal class BattlePotionCommand : ConsoleCommand
    {
        public override string Name => "battlepotion";

        public override string Help => "Show Battle Mead buff state and multipliers for the current biome";

        public override void Run(string[] args, Terminal context)
        {
            Player player = Player.m_localPlayer;
            if (player == null || ZNet.instance == null)
            {
                context?.AddString("No local player.");
                return;
            }

            // Network time in ticks, the same clock SE_BattleFury writes the expiry with, so the
            // remaining time is comparable across peers.
            long now = ZNet.instance.GetTime().Ticks;
            long until = BuffState.ReadUntil(player);
            double remaining = until > now ? System.TimeSpan.FromTicks(until - now).TotalSeconds : 0;
            Heightmap.Biome biome = player.GetCurrentBiome();
            // Passing the biome as both spawner and zone mask shows the single configured biome's
            // multipliers, without the per-player stack bonus.
            Logic.BiomeMultipliers m = BattlePotionConfig.ForSpawner(biome, biome);

            context?.AddString(remaining > 0
                ? $"Battle Fury active, {remaining:0}s left"
                : "Battle Fury inactive");
            context?.AddString($"Biome {biome}: frequency x{m.Frequency}, chance x{m.Chance}, cap x{m.Cap}, level-up x{m.Level}");

            if (!BattlePotionConfig.Enabled.Value)
            {
                context?.AddString("Spawn boost is disabled in the config.");
            }
        }
    }
}

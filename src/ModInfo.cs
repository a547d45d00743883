/*
 * Holds the constant identifier, display name and version string for the plugin.
 */
namespace BattlePotion
{
    internal static class ModInfo
    {
        public const string Guid = "com.altalix.battlepotion";
        public const string Name = "BattlePotion";
        public const string Version = "0.2.6";
    }
}

using HarmonyLib;

namespace BattlePotion
{
    /// <summary>
    /// Shares one integer over the buffed player's ZDO so every peer's spawn logic
    /// can tell whether that player currently has the buff.
    /// </summary>
    internal static class BuffState
    {
        /// <summary>
        /// The key hash has to match on every peer, hence the stable hash and not
        /// string.GetHashCode.
        /// </summary>
        private static readonly int UntilHash = "BattlePotion_until".GetStableHashCode();

        /// <summary>
        /// Only the ZDO owner may write; on other peers this does nothing.
        /// </summary>
        public static void Write(Character character, long untilTicks)
        {
            var view = character ? character.GetComponent<ZNetView>() : null;
            if (view != null && view.IsValid() && view.IsOwner())
            {
                view.GetZDO().Set(UntilHash, untilTicks);
            }
        }

        /// <summary>
        /// 0 means no buff; any time before now reads as inactive.
        /// </summary>
        public static long ReadUntil(Player player)
        {
            var view = player ? player.GetComponent<ZNetView>() : null;
            return view != null && view.IsValid() ? view.GetZDO().GetLong(UntilHash, 0) : 0;
        }

        public static bool IsActive(Player player, long nowTicks)
        {
            return ReadUntil(player) > nowTicks;
        }
    }
}

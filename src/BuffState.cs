namespace BattlePotion
{
    /// Shared buff state through ZDOs instead of code that runs only on a client or only on a server.
    internal static class BuffState
    {
        /// <summary>
        /// The stored expiry is keyed by this hash, so renaming the string makes earlier values
        /// unreadable.
        /// </summary>
        private static readonly int UntilHash = "BattlePotion_until".GetStableHashCode();

        public static void Write(Character character, long untilTicks)
        {
            // Only the ZDO owner writes. Calls from non-owners do nothing.
            ZNetView view = character ? character.GetComponent<ZNetView>() : null;
            if (view != null && view.IsValid() && view.IsOwner())
            {
                view.GetZDO().Set(UntilHash, untilTicks);
            }
        }

        public static long ReadUntil(Player player)
        {
            ZNetView view = player ? player.GetComponent<ZNetView>() : null;
            // Returns 0 for an invalid view or a missing key. Any real time is greater than 0, so
            // 0 always reads as inactive.
            return view != null && view.IsValid()
                ? view.GetZDO().GetLong(UntilHash, 0)
                : 0;
        }

        public static bool IsActive(Player player, long nowTicks)
        {
            return ReadUntil(player) > nowTicks;
        }
    }
}

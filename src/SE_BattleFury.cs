namespace BattlePotion
{
    /// Buff from the Battle Potion. Drinking refreshes the remaining duration.
    public class SE_BattleFury : StatusEffect
    {
        /// <summary>
        /// The sync interval is shorter than ExpiryGrace, so the published expiry stays ahead of
        /// the real one between syncs.
        /// </summary>
        private const float SyncInterval = 2f;
        /// Seconds added to the published expiry timestamp.
        private const float ExpiryGrace = 3f;
        private float _syncTimer;

        public override void Setup(Character character)
        {
            base.Setup(character);
            Sync();
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            _syncTimer += dt;
            if (_syncTimer >= SyncInterval)
            {
                _syncTimer = 0f;
                Sync();
            }
        }

        public override void ResetTime()
        {
            base.ResetTime();
            // Publishes the refreshed expiry right away instead of waiting up to SyncInterval.
            Sync();
        }

        public override void Stop()
        {
            base.Stop();
            if (m_character)
            {
                // Writing 0 ends the buff for readers at once rather than after the grace period.
                BuffState.Write(m_character, 0);
            }
        }

        /// Publish the remaining time as an absolute network timestamp,
        /// recomputed every interval so the buff's countdown tracks the ZDO clock.
        private void Sync()
        {
            if (!m_character || ZNet.instance == null)
            {
                return;
            }
            // With a 300 s duration and 100 s elapsed, this gives 203 s, so the expiry is now +
            // 203 s.
            double remainingSeconds = m_ttl - m_time + ExpiryGrace;
            BuffState.Write(m_character, ZNet.instance.GetTime().AddSeconds(remainingSeconds).Ticks);
        }
    }
}

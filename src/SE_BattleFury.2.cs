using UnityEngine;

namespace BattlePotion
{
    public class SE_BattleFury : StatusEffect
    {
        /// <summary>
        /// The expiry is re-published every 2 s with a 3 s grace, so a peer keeps seeing it as
        /// active between writes even with some delay.
        /// </summary>
        private const float SyncInterval = 2f;
        private const float ExpiryGrace = 3f;

        private float m_syncTimer;

        public override void Setup(Character character)
        {
            base.Setup(character);
            Sync();
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            m_syncTimer += dt;
            if (m_syncTimer >= SyncInterval)
            {
                m_syncTimer = 0f;
                Sync();
            }
        }

        public override void ResetTime()
        {
            base.ResetTime();
            Sync();
        }

        /// <summary>
        /// Clears the expiry at once, so the boost does not linger through the grace time.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            if (m_character)
            {
                BuffState.Write(m_character, 0);
            }
        }

        private void Sync()
        {
            if (!m_character || ZNet.instance == null)
            {
                return;
            }
            // Expiry = network now + seconds left + grace. Example: ttl 300, 100 s elapsed, gives
            // now + 203 s.
            double remaining = m_ttl - m_time + ExpiryGrace;
            BuffState.Write(m_character, ZNet.instance.GetTime().AddSeconds(remaining).Ticks);
        }
    }
}

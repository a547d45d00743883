// Stand-in for the game's (Valheim's) characters and status effects: Character, Humanoid, Player
// and StatusEffect. A plain stand-in: the player drinks items and runs its status effects;
// messages go to the console in English.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        Console.WriteLine(Localization.instance.Localize(msg));
    }
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    internal static readonly List<Player> s_players = new List<Player>();

    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    /// The zone the player stands in.
    internal SpawnSystem m_zone;

    private void Awake() => s_players.Add(this);

    public Heightmap.Biome GetCurrentBiome() => m_zone ? m_zone.GetComponent<Heightmap>().m_biome : Heightmap.Biome.None;

    /// Applies the item's consume effect: a copy is set up on the player, or the running one of
    /// that name starts over.
    public void ConsumeItem(ItemDrop.ItemData item)
    {
        StatusEffect effect = item.m_shared.m_consumeStatusEffect;
        if (effect == null)
        {
            return;
        }
        StatusEffect running = m_statusEffects.Find(candidate => candidate.name == effect.name);
        if (running)
        {
            running.ResetTime();
            return;
        }
        running = UnityEngine.Object.Instantiate(effect);
        m_statusEffects.Add(running);
        running.Setup(this);
    }

    /// Updates each running status effect, then stops and removes the ones whose time is up.
    public void UpdateStatusEffects(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects.ToArray())
        {
            effect.UpdateStatusEffect(dt);
            if (effect.m_ttl > 0f && effect.m_time >= effect.m_ttl)
            {
                effect.Stop();
                m_statusEffects.Remove(effect);
            }
        }
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    public string m_startMessage = "";
    public MessageHud.MessageType m_stopMessageType = MessageHud.MessageType.TopLeft;
    public string m_stopMessage = "";
    public float m_ttl;
    protected internal float m_time;
    protected Character m_character;

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (m_startMessage.Length > 0)
        {
            m_character.Message(m_startMessageType, m_startMessage);
        }
    }

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;

    public virtual void ResetTime() => m_time = 0f;

    public virtual void Stop()
    {
        if (m_stopMessage.Length > 0)
        {
            m_character.Message(m_stopMessageType, m_stopMessage);
        }
    }
}

// Stand-in for the game's (Valheim's) SpawnSystem: a zone's spawn lists, the players near it and
// the private UpdateSpawnList that the mod patches. It spawns nothing: it keeps the list it was
// handed, for the host to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpawnSystem : MonoBehaviour
{
    /// Refilled with the players near the zone before each UpdateSpawnList.
    private static readonly List<Player> m_tempNearPlayers = new List<Player>();

    private Heightmap m_heightmap;

    public List<SpawnData> m_spawners = new List<SpawnData>();

    /// The raid's spawn list while a raid runs in this zone, else null.
    public List<SpawnData> m_raidSpawners;

    /// The lists UpdateSpawnList was last handed, for the zone and for a raid.
    public List<SpawnData> m_lastSpawnList;
    public List<SpawnData> m_lastRaidSpawnList;

    private void Awake() => m_heightmap = GetComponent<Heightmap>();

    /// The zone's update: the zone's list, then the raid's while one runs.
    public void UpdateSpawning()
    {
        m_tempNearPlayers.Clear();
        m_tempNearPlayers.AddRange(Player.s_players.Where(player => player.m_zone == this));
        UpdateSpawnList(m_spawners, ZNet.instance.GetTime(), false);
        if (m_raidSpawners != null)
        {
            UpdateSpawnList(m_raidSpawners, ZNet.instance.GetTime(), true);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateSpawnList(List<SpawnData> spawners, DateTime currentTime, bool eventSpawners)
    {
        if (eventSpawners)
        {
            m_lastRaidSpawnList = spawners;
        }
        else
        {
            m_lastSpawnList = spawners;
        }
    }

    public class SpawnData
    {
        public string m_name = "";
        public Heightmap.Biome m_biome;
        public int m_maxSpawned = 1;
        public float m_spawnInterval = 4f;
        public float m_spawnChance = 100f;
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public int m_maxLevel = 1;
        public float m_overrideLevelupChance = -1f;

        public SpawnData Clone() => (SpawnData)MemberwiseClone();

        public override string ToString()
        {
            return $"{m_name}: interval {m_spawnInterval:0.##}, chance {m_spawnChance:0.##}, max spawned {m_maxSpawned}, group max {m_groupSizeMax}, level-up chance {m_overrideLevelupChance:0.##}, max level {m_maxLevel}";
        }
    }
}

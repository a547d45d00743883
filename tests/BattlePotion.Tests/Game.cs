using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using ValheimHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BattlePotion.Tests
{
    /// The host's part for a test: a config folder of its own, the stand-in world, the plug-in
    /// loaded as the chainloader does, and what the game prints.
    public class Game : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "battlepotion-" + Guid.NewGuid());
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public World World;
        public BattlePotionPlugin Plugin;

        public Game()
        {
            Paths.ConfigPath = _folder;
            Console.SetOut(_output);
        }

        public string ConfigFile => Path.Combine(_folder, "com.altalix.battlepotion.cfg");

        /// Everything printed since the last call.
        public string Output
        {
            get
            {
                string text = _output.ToString();
                _output.GetStringBuilder().Clear();
                return text;
            }
        }

        public Player Player => Player.m_localPlayer;

        public long Now => ZNet.instance.GetTime().Ticks;

        /// Loads the plug-in into a new world, then starts the game unless told not to.
        public Game Load(bool start = true, Action<World> before = null)
        {
            World = new World();
            before?.Invoke(World);
            Plugin = new GameObject("BepInEx_Manager").AddComponent<BattlePotionPlugin>();
            if (start)
            {
                World.Start();
            }
            return this;
        }

        public void Set(string section, string key, string value) => Plugin.Config[section, key].SetSerializedValue(value);

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Plugin?.gameObject);
            Console.SetOut(_console);
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }
    }
}

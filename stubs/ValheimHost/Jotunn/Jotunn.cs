// Stand-in for Jotunn's attributes, configs and entities that the mod uses: Main.ModGuid,
// NetworkCompatibility (there is no network here), ConfigurationManagerAttributes, ConsoleCommand,
// ItemConfig, RequirementConfig, FermenterConversionConfig, CustomItem, CustomStatusEffect and
// CustomItemConversion. The managers that put them into the game are in Managers.cs.
using System;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

/// Tags a config entry for the configuration manager; admin-only entries would be synced by the server.
public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod,
    }

    public enum VersionStrictness
    {
        Minor,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforce, VersionStrictness strictness)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// Prefab name of the station; empty or null means by hand.
        public string CraftingStation { get; set; }

        public int MinStationLevel { get; set; } = 1;

        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount)
        {
            Item = item;
            Amount = amount;
        }

        public string Item { get; }

        public int Amount { get; }
    }

    public class FermenterConversionConfig
    {
        public string FromItem { get; set; }

        public string ToItem { get; set; }

        public int ProducedItems { get; set; } = 1;
    }
}

namespace Jotunn.Entities
{
    /// A console command that the game's console runs when its Name is typed.
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }

        public virtual string Help => "";

        public abstract void Run(string[] args, Terminal context);
    }

    public class CustomItem
    {
        /// Clones the vanilla prefab under the new name, with its own copy of the item data, and
        /// takes the name and description from the config.
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab(basePrefabName));
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData = ItemDrop.m_itemData.Clone();
            ItemDrop.m_itemData.m_shared = ItemDrop.m_itemData.m_shared.Clone();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
            ItemConfig = itemConfig;
        }

        public GameObject ItemPrefab { get; }

        public ItemDrop ItemDrop { get; }

        public ItemConfig ItemConfig { get; }
    }

    public class CustomStatusEffect
    {
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
        }

        public StatusEffect StatusEffect { get; }
    }

    public class CustomItemConversion
    {
        public CustomItemConversion(FermenterConversionConfig config)
        {
            Config = config;
        }

        public FermenterConversionConfig Config { get; }
    }
}

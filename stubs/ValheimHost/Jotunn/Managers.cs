// Stand-in for Jotunn's managers: PrefabManager, ItemManager, CommandManager and
// LocalizationManager. They do the real work against the stand-in game: prefab lookup, putting
// items, recipes, status effects and fermenter conversions into ObjectDB when it comes up,
// console commands and English texts. The stand-in game calls them where Jotunn hooks the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; private set; } = new PrefabManager();

        /// Raised once the game's prefabs exist.
        public static event Action OnVanillaPrefabsAvailable;

        public GameObject GetPrefab(string name) => ZNetScene.instance.GetPrefab(name);

        internal static void Reset()
        {
            Instance = new PrefabManager();
            OnVanillaPrefabsAvailable = null;
        }

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public static class Cache
        {
            /// The component T of the prefab of that name, or null.
            public static T GetPrefab<T>(string name) where T : class => Instance.GetPrefab(name)?.GetComponent<T>();
        }
    }

    public class ItemManager
    {
        private readonly List<CustomItem> _items = new List<CustomItem>();
        private readonly List<CustomStatusEffect> _statusEffects = new List<CustomStatusEffect>();
        private readonly List<CustomItemConversion> _conversions = new List<CustomItemConversion>();

        public static ItemManager Instance { get; private set; } = new ItemManager();

        /// Raised after the custom items, recipes, status effects and conversions are in ObjectDB.
        public static event Action OnItemsRegistered;

        public void AddItem(CustomItem item) => _items.Add(item);

        public void AddStatusEffect(CustomStatusEffect statusEffect) => _statusEffects.Add(statusEffect);

        public void AddItemConversion(CustomItemConversion conversion) => _conversions.Add(conversion);

        internal static void Reset()
        {
            Instance = new ItemManager();
            OnItemsRegistered = null;
        }

        /// Called by the game as ObjectDB comes up.
        internal void RegisterInto(ObjectDB objectDB)
        {
            objectDB.m_StatusEffects.AddRange(_statusEffects.Select(custom => custom.StatusEffect));
            objectDB.m_items.AddRange(_items.Select(custom => custom.ItemPrefab));
            foreach (CustomItem item in _items.Where(custom => custom.ItemConfig.Requirements.Length > 0))
            {
                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + item.ItemPrefab.name;
                recipe.m_item = item.ItemDrop;
                recipe.m_resources = item.ItemConfig.Requirements.Select(requirement => new Piece.Requirement
                {
                    m_resItem = objectDB.GetItemPrefab(requirement.Item)?.GetComponent<ItemDrop>(),
                    m_amount = requirement.Amount,
                }).ToArray();
                recipe.m_craftingStation = string.IsNullOrEmpty(item.ItemConfig.CraftingStation)
                    ? null
                    : PrefabManager.Cache.GetPrefab<CraftingStation>(item.ItemConfig.CraftingStation);
                recipe.m_minStationLevel = item.ItemConfig.MinStationLevel;
                objectDB.m_recipes.Add(recipe);
            }
            Fermenter fermenter = PrefabManager.Cache.GetPrefab<Fermenter>("fermenter");
            foreach (CustomItemConversion conversion in _conversions)
            {
                fermenter.m_conversion.Add(new Fermenter.ItemConversion
                {
                    m_from = objectDB.GetItemPrefab(conversion.Config.FromItem).GetComponent<ItemDrop>(),
                    m_to = objectDB.GetItemPrefab(conversion.Config.ToItem).GetComponent<ItemDrop>(),
                    m_producedItems = conversion.Config.ProducedItems,
                });
            }
            OnItemsRegistered?.Invoke();
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        /// The game's console runs the command when its name is typed.
        public void AddConsoleCommand(ConsoleCommand command)
        {
            Terminal.commands[command.Name] = command.Run;
        }
    }

    public class LocalizationManager
    {
        private readonly CustomLocalization _localization = new CustomLocalization();

        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public CustomLocalization GetLocalization() => _localization;
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        /// The stand-in game is in English, so only English texts reach it.
        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            if (language == "English")
            {
                foreach (KeyValuePair<string, string> translation in translations)
                {
                    Localization.instance.AddWord(translation.Key, translation.Value);
                }
            }
        }
    }
}

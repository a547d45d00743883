using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Linq;
using UnityEngine;

namespace BattlePotion
{
    [BepInPlugin(ModInfo.Guid, ModInfo.Name, ModInfo.Version)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class BattlePotionPlugin : BaseUnityPlugin
    {
        private const string ItemName = "BattleMead";
        private const string BasePrefab = "MeadTasty";

        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony _harmony;
        private SE_BattleFury _statusEffect;

        /// <summary>
        /// Config must be bound before the handlers below subscribe and before the patches can read
        /// it.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            BattlePotionConfig.Bind(Config);

            BattlePotionConfig.Duration.SettingChanged += (_, __) => ApplyDuration();
            BattlePotionConfig.Recipe.SettingChanged += (_, __) => ApplyRecipe();
            BattlePotionConfig.CraftingStation.SettingChanged += (_, __) => ApplyRecipe();
            BattlePotionConfig.MinStationLevel.SettingChanged += (_, __) => ApplyRecipe();

            AddLocalizations();
            // Vanilla prefabs must exist before cloning the base mead; AddItems unsubscribes
            // itself so it runs once.
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
            // Recipes only exist after item registration, so the configured recipe is re-applied
            // on top of the default one used at creation.
            ItemManager.OnItemsRegistered += ApplyRecipe;
            CommandManager.Instance.AddConsoleCommand(new BattlePotionCommand());

            _harmony = new Harmony(ModInfo.Guid);
            _harmony.PatchAll(typeof(BattlePotionPlugin).Assembly);
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        private void AddItems()
        {
            try
            {
                _statusEffect = ScriptableObject.CreateInstance<SE_BattleFury>();
                _statusEffect.name = "SE_BattleFury";
                _statusEffect.m_name = "$se_battlefury";
                _statusEffect.m_category = "battlepotion";
                _statusEffect.m_tooltip = "$se_battlefury_tooltip";
                _statusEffect.m_startMessageType = MessageHud.MessageType.Center;
                _statusEffect.m_startMessage = "$se_battlefury_start";
                _statusEffect.m_stopMessage = "$se_battlefury_stop";
                ApplyDuration();

                var itemConfig = new ItemConfig
                {
                    Name = "$item_battlemead",
                    Description = "$item_battlemead_desc",
                    CraftingStation = (string)BattlePotionConfig.CraftingStation.DefaultValue,
                    MinStationLevel = (int)BattlePotionConfig.MinStationLevel.DefaultValue,
                    Requirements = BattlePotionConfig.ParseRecipe((string)BattlePotionConfig.Recipe.DefaultValue)
                        .Select(r => new RequirementConfig(r.prefab, r.amount)).ToArray(),
                };

                var customItem = new CustomItem(ItemName, BasePrefab, itemConfig);
                ItemDrop.ItemData.SharedData shared = customItem.ItemDrop.m_itemData.m_shared;
                // The status effect borrows the cloned mead's first icon, or has none if the base
                // has none.
                _statusEffect.m_icon = shared.m_icons.Length > 0 ? shared.m_icons[0] : null;
                // Drinking the item applies this status effect, which in turn publishes the buff
                // to the ZDO.
                shared.m_consumeStatusEffect = _statusEffect;

                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(_statusEffect, false));
                ItemManager.Instance.AddItem(customItem);
                Log.LogInfo($"Registered {ItemName}");
            }
            catch (Exception ex)
            {
                Log.LogError($"Failed to register {ItemName}: {ex}");
            }
            finally
            {
                // In finally so a failed registration is not retried on every later vanilla-prefab
                // event.
                PrefabManager.OnVanillaPrefabsAvailable -= AddItems;
            }
        }

        /// <summary>
        /// Only affects the shared status effect template, so already active buffs keep their time;
        /// before AddItems it does nothing.
        /// </summary>
        private void ApplyDuration()
        {
            if (_statusEffect != null)
            {
                _statusEffect.m_ttl = BattlePotionConfig.Duration.Value;
            }
        }

        private static void ApplyRecipe()
        {
            // Can fire from a config change at the main menu, where there is no ObjectDB yet; the
            // recipe is applied later by OnItemsRegistered.
            if (ObjectDB.instance == null)
            {
                return;
            }

            // Every recipe producing the item is updated, in case more than one exists.
            Recipe[] recipes = ObjectDB.instance.m_recipes.Where(r => r != null && r.m_item != null && r.m_item.name == ItemName).ToList().ToArray();
            if (recipes.Length == 0)
            {
                return;
            }

            var requirements = new System.Collections.Generic.List<Piece.Requirement>();
            foreach ((string prefab, int amount) in BattlePotionConfig.ParseRecipe(BattlePotionConfig.Recipe.Value))
            {
                ItemDrop item = ObjectDB.instance.GetItemPrefab(prefab)?.GetComponent<ItemDrop>();
                if (item == null)
                {
                    // All or nothing: one unknown item leaves the previous recipe fully in place
                    // instead of a partial one.
                    Log.LogWarning($"Recipe item '{prefab}' not found, keeping the current {ItemName} recipe");
                    return;
                }
                requirements.Add(new Piece.Requirement { m_resItem = item, m_amount = amount, m_amountPerLevel = 0, m_recover = false });
            }
            if (requirements.Count == 0)
            {
                Log.LogWarning($"Recipe '{BattlePotionConfig.Recipe.Value}' has no valid entries, keeping the current {ItemName} recipe");
                return;
            }

            string stationPrefab = BattlePotionConfig.CraftingStation.Value?.Trim();
            CraftingStation station = null;
            if (!string.IsNullOrEmpty(stationPrefab))
            {
                // An empty station name means craft by hand (null station); a name that does not
                // resolve aborts instead of silently making it hand-craftable.
                station = PrefabManager.Cache.GetPrefab<CraftingStation>(stationPrefab);
                if (station == null)
                {
                    Log.LogWarning($"Crafting station '{stationPrefab}' not found, keeping the current {ItemName} recipe");
                    return;
                }
            }

            foreach (Recipe recipe in recipes)
            {
                recipe.m_resources = requirements.ToArray();
                recipe.m_craftingStation = station;
                recipe.m_minStationLevel = BattlePotionConfig.MinStationLevel.Value;
            }
            Log.LogInfo($"Applied {ItemName} recipe: {BattlePotionConfig.Recipe.Value} at {station?.name ?? "hand"} lvl {BattlePotionConfig.MinStationLevel.Value}");
        }

        private static void AddLocalizations()
        {
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            string lang = "English";
            localization.AddTranslation(ref lang, new System.Collections.Generic.Dictionary<string, string>
            {
                { "item_battlemead", "Battle Mead" },
                { "item_battlemead_desc", "A bitter brew that calls out to every creature nearby. Monsters come faster, in greater numbers and stronger." },
                { "se_battlefury", "Battle Fury" },
                { "se_battlefury_tooltip", "Nearby enemies spawn faster, in greater numbers and with a higher chance of stars. Strength depends on the biome." },
                { "se_battlefury_start", "The wilds answer your challenge" },
                { "se_battlefury_stop", "The battle fury fades" },
            });
        }
    }
}

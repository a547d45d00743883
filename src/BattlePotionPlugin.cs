/*
 * Registers the Battle Potion content with Jotunn and keeps its Mead Base recipe in line with the
 * config. Awake binds the config, wires change handlers, adds translations and the console
 * command, and applies Harmony patches from this assembly. When vanilla prefabs become available,
 * AddItems builds the Battle Fury status effect, clones two items from vanilla prefabs, and adds a
 * fermenter conversion from the Mead Base to the potion. ApplyRecipe then rewrites the Mead Base
 * recipe in ObjectDB once items are registered, and again after each cost, station or level
 * change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace BattlePotion
{
    [BepInPlugin("com.altalix.battlepotion", "BattlePotion", "0.3.2")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class BattlePotionPlugin : BaseUnityPlugin
    {
        private const string BattlePotionItemName = "BattleMead";
        private const string SourceItemName = "MeadBaseBattlePotion";
        private const string SourcePrefab = "MeadBaseFrostResist";
        private const string FermenterPrefab = "fermenter";
        /// <summary>
        /// Used by GetVanillaFermenterYield when the fermenter's own output for SourcePrefab cannot
        /// be found.
        /// </summary>
        private const int FallbackFermenterYield = 6;

        internal static BepInEx.Logging.ManualLogSource Log;

        private Harmony _harmony;
        private SE_BattleFury _statusEffect;

        private void Awake()
        {
            Log = Logger;
            BattlePotionConfig.Bind(Config);
            // Subscribed after Bind because these entries are null until then.
            BattlePotionConfig.Duration.SettingChanged += (_, __) => ApplyDuration();
            BattlePotionConfig.Recipe.SettingChanged += (_, __) => ApplyRecipe();
            BattlePotionConfig.CraftingStation.SettingChanged += (_, __) => ApplyRecipe();
            BattlePotionConfig.MinStationLevel.SettingChanged += (_, __) => ApplyRecipe();
            AddLocalizations();

            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
            ItemManager.OnItemsRegistered += ApplyRecipe;
            CommandManager.Instance.AddConsoleCommand(new BattlePotionCommand());

            _harmony = new Harmony("com.altalix.battlepotion");
            // Patches every Harmony-annotated class in this assembly. OnDestroy removes them again
            // through the same Harmony instance.
            _harmony.PatchAll(typeof(BattlePotionPlugin).Assembly);
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        /// <summary>
        /// Runs its body at most once: the handler unsubscribes itself in finally, so a failed
        /// attempt is logged and not retried.
        /// </summary>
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
                // Sets m_ttl now that the effect exists, because earlier Duration changes found it
                // null.
                ApplyDuration();

                CustomItem item = new CustomItem(BattlePotionItemName, "MeadPoisonResist", new ItemConfig
                {
                    Name = "$item_battlepotion",
                    Description = "$item_battlepotion_desc",
                });
                ItemDrop.ItemData.SharedData sharedData = item.ItemDrop.m_itemData.m_shared;
                SetIcon(sharedData, "BattlePotion.png");
                // SetIcon keeps the cloned icons when loading fails, so the buff takes the first
                // icon either way, or none if the array is empty.
                _statusEffect.m_icon = sharedData.m_icons.Length != 0 ? sharedData.m_icons[0] : null;
                sharedData.m_consumeStatusEffect = _statusEffect;

                // Uses the entries' default values, not the live ones. ApplyRecipe later
                // overwrites cost, station and level in ObjectDB.
                CustomItem source = new CustomItem(SourceItemName, SourcePrefab, new ItemConfig
                {
                    Name = "$item_meadbase_battlepotion",
                    Description = "$item_meadbase_battlepotion_desc",
                    CraftingStation = (string)BattlePotionConfig.CraftingStation.DefaultValue,
                    MinStationLevel = (int)BattlePotionConfig.MinStationLevel.DefaultValue,
                    Requirements = BattlePotionConfig.ParseRecipe((string)BattlePotionConfig.Recipe.DefaultValue)
                        .Select(entry => new RequirementConfig(entry.item, entry.amount)).ToArray(),
                });
                ItemDrop.ItemData.SharedData sharedSource = source.ItemDrop.m_itemData.m_shared;
                SetIcon(sharedSource, "MeadBaseBattlePotion.png");
                // Clears any consume effect inherited from the cloned prefab, so the base itself
                // carries none.
                sharedSource.m_consumeStatusEffect = null;

                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(_statusEffect, false));
                ItemManager.Instance.AddItem(item);
                ItemManager.Instance.AddItem(source);
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(new FermenterConversionConfig
                {
                    FromItem = SourceItemName,
                    ToItem = BattlePotionItemName,
                    ProducedItems = GetVanillaFermenterYield(),
                }));
                Log.LogInfo("Registered MeadBaseBattlePotion and BattleMead");
            }
            catch (Exception ex)
            {
                Log.LogError($"Failed to register {BattlePotionItemName}: {ex}");
            }
            finally
            {
                PrefabManager.OnVanillaPrefabsAvailable -= AddItems;
            }
        }

        private static int GetVanillaFermenterYield()
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(FermenterPrefab);
            Fermenter fermenter = prefab?.GetComponent<Fermenter>();
            // Any gap in the chain (no prefab, no Fermenter, or no conversion whose input name
            // equals SourcePrefab) collapses to null, and the fallback of 6 applies.
            Fermenter.ItemConversion conversion = fermenter?.m_conversion.FirstOrDefault(candidate => candidate.m_from != null && candidate.m_from.name == SourcePrefab);
            return conversion?.m_producedItems ?? FallbackFermenterYield;
        }

        /// <summary>
        /// Catches and logs any loading error, so a bad or absent resource keeps the cloned icons
        /// rather than aborting AddItems.
        /// </summary>
        private static void SetIcon(ItemDrop.ItemData.SharedData shared, string fileName)
        {
            try
            {
                shared.m_icons = new[] { LoadIcon(fileName) };
            }
            catch (Exception ex)
            {
                Log.LogError($"Failed to load icon {fileName}, keeping the vanilla icon: {ex}");
            }
        }

        /// <summary>
        /// Loads a manifest resource by its bare file name. If none exists, the stream is null and
        /// CopyTo throws, which SetIcon catches.
        /// </summary>
        private static Sprite LoadIcon(string fileName)
        {
            using Stream stream = typeof(BattlePotionPlugin).Assembly.GetManifestResourceStream(fileName);
            using MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            // The 2x2 size is a placeholder: decoding replaces it with the PNG's own dimensions,
            // which the sprite rect then uses with a centered pivot.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = fileName };
            if (!DecodePng(texture, memory.ToArray()))
            {
                throw new InvalidDataException("Could not decode icon " + fileName);
            }
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// Calls ImageConversion.LoadImage by reflection, with or without
        /// the trailing markNonReadable flag.
        private static bool DecodePng(Texture2D texture, byte[] png)
        {
            // throwOnError true makes an absent module throw instead of returning null, which
            // again ends in SetIcon's catch.
            Type conversion = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule", true);
            System.Reflection.MethodInfo method = conversion.GetMethods()
                .First(m => m.Name == "LoadImage" && m.GetParameters().Length >= 2 && m.GetParameters()[1].ParameterType == typeof(byte[]));
            // The three-parameter overload gets false for markNonReadable, keeping the texture
            // readable.
            object[] args = method.GetParameters().Length == 2
                ? new object[] { texture, png }
                : new object[] { texture, png, false };
            return (bool)method.Invoke(null, args);
        }

        /// <summary>
        /// Changes the template effect's m_ttl. Before AddItems has created the effect, this does
        /// nothing.
        /// </summary>
        private void ApplyDuration()
        {
            if (_statusEffect != null)
            {
                _statusEffect.m_ttl = BattlePotionConfig.Duration.Value;
            }
        }

        /// Applies the configured cost, crafting station and station level
        /// to the Mead Base recipe.
        private static void ApplyRecipe()
        {
            // With no ObjectDB there is nothing to patch, so the call does nothing.
            if (ObjectDB.instance == null)
            {
                return;
            }

            // Every recipe that produces the Mead Base is updated, matched by prefab name.
            List<Recipe> recipes = ObjectDB.instance.m_recipes
                .Where(recipe => recipe != null && recipe.m_item != null
                    && recipe.m_item.name == SourceItemName).ToList();
            if (recipes.Count == 0)
            {
                return;
            }

            // Validation is all-or-nothing: one unknown item, an empty list or an unknown station
            // returns before any recipe is touched. Example: "Honey:20,Nope:5" logs a warning and
            // leaves the previous recipe in place.
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            foreach ((string item, int amount) in BattlePotionConfig.ParseRecipe(BattlePotionConfig.Recipe.Value))
            {
                ItemDrop drop = ObjectDB.instance.GetItemPrefab(item)?.GetComponent<ItemDrop>();
                if (drop == null)
                {
                    Log.LogWarning($"Recipe item '{item}' not found, keeping the current MeadBaseBattlePotion recipe");
                    return;
                }
                // Amounts come straight from the parsed pairs, with no per-level extra.
                requirements.Add(new Piece.Requirement { m_resItem = drop, m_amount = amount, m_amountPerLevel = 0, m_recover = false });
            }

            if (requirements.Count == 0)
            {
                Log.LogWarning($"Recipe '{BattlePotionConfig.Recipe.Value}' has no valid entries, keeping the current MeadBaseBattlePotion recipe");
                return;
            }

            // A null, empty or whitespace-only station name leaves station null, which makes the
            // recipe craftable by hand.
            string stationName = BattlePotionConfig.CraftingStation.Value?.Trim();
            CraftingStation station = null;
            if (!string.IsNullOrEmpty(stationName))
            {
                // Looked up among cached prefabs by CraftingStation component and name, for
                // example piece_MeadCauldron or forge.
                station = PrefabManager.Cache.GetPrefab<CraftingStation>(stationName);
                if (station == null)
                {
                    Log.LogWarning($"Crafting station '{stationName}' not found, keeping the current MeadBaseBattlePotion recipe");
                    return;
                }
            }

            // Each matching recipe gets its own copy of the requirement array.
            foreach (Recipe recipe in recipes)
            {
                recipe.m_resources = requirements.ToArray();
                recipe.m_craftingStation = station;
                recipe.m_minStationLevel = BattlePotionConfig.MinStationLevel.Value;
            }

            Log.LogInfo($"Applied {SourceItemName} recipe: {BattlePotionConfig.Recipe.Value} at {(station != null ? station.name : "hand")} lvl {BattlePotionConfig.MinStationLevel.Value}");
        }

        /// <summary>
        /// Registers the English strings behind the $ tokens used by the items and the status
        /// effect.
        /// </summary>
        private static void AddLocalizations()
        {
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", new Dictionary<string, string>
            {
                { "item_battlepotion", "Battle Potion" },
                { "item_battlepotion_desc", "A bitter brew that calls out to every creature nearby. Monsters come faster, in greater numbers and stronger." },
                { "item_meadbase_battlepotion", "Mead Base: Battle Potion" },
                { "item_meadbase_battlepotion_desc", "Needs to ferment in a fermenter before it can be drunk." },
                { "se_battlefury", "Battle Fury" },
                { "se_battlefury_tooltip", "Nearby enemies spawn faster, in greater numbers and with a higher chance of stars. Strength depends on the biome." },
                { "se_battlefury_start", "The wilds answer your challenge" },
                { "se_battlefury_stop", "The battle fury fades" },
            });
        }
    }
}

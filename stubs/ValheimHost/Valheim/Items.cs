// Stand-in for the game's (Valheim's) item types that the mod and Jotunn's stand-in use: ItemDrop
// with its item data, ObjectDB, Recipe, Piece.Requirement, CraftingStation and Fermenter. Plain
// data holders; ObjectDB takes the game's items when it comes up.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public StatusEffect m_consumeStatusEffect;

            public SharedData Clone() => (SharedData)MemberwiseClone();
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    /// Takes the game's items, then Jotunn adds the custom ones (the real Jotunn hooks in here).
    private void Awake()
    {
        instance = this;
        m_items.AddRange(ZNetScene.instance.m_prefabs.Where(prefab => prefab.GetComponent<ItemDrop>() != null));
        ItemManager.Instance.RegisterInto(this);
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public class CraftingStation : MonoBehaviour
{
}

public class Fermenter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }
}

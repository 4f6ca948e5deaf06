// Stand-in for the game Valheim's own classes (in the global namespace, as src/ uses them), which
// this machine lacks. It holds only the members that src/ and the stand-in game call. Where the
// plug-in patches a method, the original does the game's plain default, so that a pass-through is
// seen. Patched methods are kept from being inlined, so that every call reaches the patch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same in every run, unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) hash = hash * 33 ^ c;
            return hash;
        }
    }
}

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class ObjectDB : MonoBehaviour
{
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    public static ObjectDB instance { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (var item in m_items) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => m_itemByHash.TryGetValue(name.GetStableHashCode(), out var prefab) ? prefab : null;
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public static ZNetScene instance { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out var prefab) ? prefab : null;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;
        public float m_durability = 100f;
        public bool m_equipped;
        public Vector2i m_gridPos;

        public enum ItemType { None, Material, Misc, Shoulder }

        /// <summary>Its own copy of the item; the shared data stays shared.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public float GetMaxDurability() => m_shared.m_maxDurability + Math.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel) => item.m_shared.m_name + "\n" + item.m_shared.m_description;

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public float m_equipDuration = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_armor;
            public float m_armorPerLevel;
            public float m_movementModifier;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
        }
    }
}

public class StatusEffect : ScriptableObject { }

public class CraftingStation : MonoBehaviour { }

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        /// <summary>m_amount at quality 1, and m_amountPerLevel for each quality above it.</summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width;
    private int m_height;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;

    public int GetHeight() => m_height;

    public void SetHeight(int height) => m_height = height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public bool HaveEmptySlot() => BosHucre() != null;

    /// <summary>Puts the item in the first free cell, row by row; false when there is none.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        var hucre = BosHucre();
        if (hucre == null) return false;
        item.m_gridPos = hucre.Value;
        m_inventory.Add(item);
        return true;
    }

    private Vector2i? BosHucre()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return null;
    }

    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            int alinan = Math.Min(amount, item.m_stack);
            item.m_stack -= alinan;
            amount -= alinan;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (var item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab.name);
            pkg.Write(item.m_stack);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
        }
    }

    /// <summary>
    /// Makes each saved item anew from its ObjectDB prefab and puts it back in its saved cell, even
    /// one below the current height; an item that ObjectDB does not know is dropped.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg, bool fromSave)
    {
        m_inventory.Clear();
        int adet = pkg.ReadInt();
        for (int i = 0; i < adet; i++)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(pkg.ReadString());
            int stack = pkg.ReadInt(), quality = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            bool equipped = pkg.ReadBool();
            var hucre = new Vector2i(pkg.ReadInt(), pkg.ReadInt());
            if (prefab == null) continue;
            var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack;
            item.m_quality = quality;
            item.m_durability = durability;
            item.m_equipped = equipped;
            item.m_gridPos = hucre;
            m_inventory.Add(item);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public void Write(int value) => m_writer.Write(value);

    public void Write(float value) => m_writer.Write(value);

    public void Write(bool value) => m_writer.Write(value);

    public void Write(string value) => m_writer.Write(value);

    public void SetPos(int pos) => m_stream.Position = pos;

    public int ReadInt() => m_reader.ReadInt32();

    public float ReadSingle() => m_reader.ReadSingle();

    public bool ReadBool() => m_reader.ReadBoolean();

    public string ReadString() => m_reader.ReadString();
}

public class ZDO
{
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();

    public int GetInt(string name, int defaultValue = 0) => m_ints.TryGetValue(name, out int value) ? value : defaultValue;

    public void Set(string name, int value) => m_ints[name] = value;
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;
}

public class ZSyncAnimation : MonoBehaviour
{
    /// <summary>The last trigger sent to the animator.</summary>
    public string m_sonTetik;

    public void SetTrigger(string name) => m_sonTetik = name;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center }
}

// Effects are sound and particles, which nothing here plays; each Create is counted.
[Serializable]
public class EffectList
{
    public int m_oynatmaSayisi;

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale)
    {
        m_oynatmaSayisi++;
        return new GameObject[0];
    }
}

public class Localization
{
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public static Localization instance { get; } = new Localization();

    /// <summary>Replaces each $key with its translation; a key without one stays as it is.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var ceviri) ? ceviri : m.Value);
}

public class InventoryGrid : MonoBehaviour
{
    public float m_elementSpace = 70f;
    /// <summary>The size of the grid that UpdateInventory last built.</summary>
    public int m_width;
    public int m_height;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_width = inventory.GetWidth();
        m_height = inventory.GetHeight();
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public InventoryGrid m_playerGrid;
    public RectTransform m_player;
    /// <summary>What the crafting panel has selected: the recipe, and the item to upgrade.</summary>
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;
    public EffectList m_craftEffects = new EffectList();
    /// <summary>How many times the crafting panel was rebuilt.</summary>
    public int m_panelYenileme;

    private void Awake() => instance = this;

    /// <summary>
    /// The game's own crafting: with what the recipe asks for, a new item at quality 1, or the
    /// upgrade item one quality up; the requirements are then consumed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        int kalite = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        if (m_craftRecipe == null || !player.HaveRequirements(m_craftRecipe, false, kalite, 1)) return;
        if (m_craftUpgradeItem != null) m_craftUpgradeItem.m_quality = kalite;
        else
        {
            var yeni = m_craftRecipe.m_item.m_itemData.Clone();
            yeni.m_dropPrefab = m_craftRecipe.m_item.gameObject;
            yeni.m_stack = m_craftRecipe.m_amount;
            yeni.m_durability = yeni.GetMaxDurability();
            if (!player.GetInventory().AddItem(yeni)) return;
        }
        player.ConsumeResources(m_craftRecipe.m_resources, kalite, -1, 1);
        UpdateCraftingPanel(false);
    }

    private void UpdateCraftingPanel(bool focusView) => m_panelYenileme++;
}

public class Character : MonoBehaviour
{
    /// <summary>Set by the stand-in game's frame.</summary>
    public Vector3 m_hiz;

    public Vector3 GetVelocity() => m_hiz;
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory(8, 4);

    public Inventory GetInventory() => m_inventory;

    /// <summary>The game's own use: gear for the shoulders is put on or taken off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shoulder) item.m_equipped = !item.m_equipped;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public bool m_noPlacementCost;
    /// <summary>The messages shown to this player, oldest first.</summary>
    public readonly List<string> m_mesajlar = new List<string>();

    public bool NoCostCheat() => m_noPlacementCost;

    public void Message(MessageHud.MessageType type, string msg) => m_mesajlar.Add(msg);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight() => 300f;

    // The game's frame moves and animates the player; nothing of that is read by the plug-in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    public bool HaveRequirements(Recipe piece, bool discover, int qualityLevel, int amount) =>
        piece.m_resources.All(r => m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) >= r.GetAmount(qualityLevel) * amount);

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
    {
        foreach (var r in requirements) m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.GetAmount(qualityLevel) * multiplier);
    }
}

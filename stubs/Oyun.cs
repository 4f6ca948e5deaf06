// The stand-in game's start, for a game and a mod loader that this machine lacks. It does what
// BepInEx and Valheim do when a player starts the game: BepInEx loads the plug-ins of an assembly
// (once per process), then the game builds its item and piece data, its inventory screen and two
// players: the local one, and the copy of it that another client sees. Its methods are the game's
// part of what a player does: each one ends in the game's own call, which the plug-in may patch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

public class Oyun
{
    /// <summary>Materials come in stacks of 50.</summary>
    public static readonly string[] Malzemeler =
    {
        "LeatherScraps", "DeerHide", "TrollHide", "BoneFragments", "Bronze", "FineWood", "Iron", "Root",
        "WolfPelt", "Silver", "WolfFang", "LoxPelt", "BlackMetal", "LinenThread"
    };

    public static readonly string[] Donanim =
    {
        "CapeDeerHide", "ShieldWood", "Hammer", "Club", "Tankard", "TrophyWolf", "TrophyLox", "ShieldIronBuckler",
        "AxeStone", "PickaxeBronze", "KnifeFlint", "PickaxeIron", "Torch", "KnifeSilver", "MeadHealthMedium",
        "PickaxeBlackMetal", "KnifeBlackMetal", "MeadHealthMajor"
    };

    private static readonly HashSet<Assembly> yuklenenler = new HashSet<Assembly>();
    private static Oyun onceki;
    private static readonly MethodInfo update = AccessTools.Method(typeof(Player), "Update");

    public ObjectDB ObjectDB;
    public ZNetScene ZNetScene;
    public InventoryGui Gui;
    public Player Oyuncu;
    /// <summary>The local player as another client sees it: its ZNetView shares the same ZDO.</summary>
    public Player Uzak;

    public static Oyun Baslat(Assembly eklentiler)
    {
        if (yuklenenler.Add(eklentiler))
        {
            var yonetici = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(yonetici);
            foreach (var tip in eklentiler.GetTypes().Where(t => t.IsDefined(typeof(BepInPlugin))))
                yonetici.AddComponent(tip);
        }

        // Leaving a world destroys its scene, so a new game first closes the one before.
        if (onceki != null)
        {
            foreach (var b in new Component[] { onceki.ObjectDB, onceki.ZNetScene, onceki.Gui, onceki.Oyuncu, onceki.Uzak })
                UnityEngine.Object.Destroy(b.gameObject);
        }
        var oyun = onceki = new Oyun();
        var sahneNesnesi = new GameObject("_NetScene");
        sahneNesnesi.SetActive(false);
        oyun.ZNetScene = sahneNesnesi.AddComponent<ZNetScene>();
        foreach (var istasyon in new[] { "piece_workbench", "forge" })
        {
            var nesne = new GameObject(istasyon);
            nesne.AddComponent<CraftingStation>();
            oyun.ZNetScene.m_prefabs.Add(nesne);
        }

        var odbNesnesi = new GameObject("_ObjectDB");
        odbNesnesi.SetActive(false);
        oyun.ObjectDB = odbNesnesi.AddComponent<ObjectDB>();
        foreach (var ad in Malzemeler.Concat(Donanim)) oyun.ObjectDB.m_items.Add(EsyaPrefabi(ad));
        var pelerin = ScriptableObject.CreateInstance<Recipe>();
        pelerin.name = "Recipe_CapeDeerHide";
        pelerin.m_item = oyun.ObjectDB.m_items.Find(e => e.name == "CapeDeerHide").GetComponent<ItemDrop>();
        var deri = oyun.ObjectDB.m_items.Find(e => e.name == "DeerHide").GetComponent<ItemDrop>();
        pelerin.m_resources = new[] { new Piece.Requirement { m_resItem = deri, m_amount = 4 } };
        oyun.ObjectDB.m_recipes.Add(pelerin);

        // The net scene wakes first, so that the plug-in's ObjectDB.Awake postfix finds it awake,
        // with its stations named, when it registers the backpacks.
        sahneNesnesi.SetActive(true);
        odbNesnesi.SetActive(true);

        var guiNesnesi = new GameObject("InventoryGui");
        guiNesnesi.SetActive(false);
        oyun.Gui = guiNesnesi.AddComponent<InventoryGui>();
        oyun.Gui.m_playerGrid = new GameObject("PlayerGrid").AddComponent<InventoryGrid>();
        oyun.Gui.m_player = new GameObject("Player").AddComponent<RectTransform>();
        oyun.Gui.m_player.offsetMin = new Vector2(0f, 20f);
        guiNesnesi.SetActive(true);

        var zdo = new ZDO();
        oyun.Oyuncu = OyuncuKur("Player", zdo);
        Player.m_localPlayer = oyun.Oyuncu;
        oyun.Uzak = OyuncuKur("Player(Uzak)", zdo);
        oyun.Kare(0f, 0f);
        return oyun;
    }

    private static GameObject EsyaPrefabi(string ad)
    {
        var prefab = new GameObject(ad);
        var drop = prefab.AddComponent<ItemDrop>();
        drop.m_itemData.m_dropPrefab = prefab;
        var ortak = drop.m_itemData.m_shared;
        ortak.m_name = "$item_" + ad.ToLowerInvariant();
        ortak.m_description = ortak.m_name + "_description";
        bool malzeme = Malzemeler.Contains(ad);
        ortak.m_maxStackSize = malzeme ? 50 : 1;
        ortak.m_itemType = malzeme ? ItemDrop.ItemData.ItemType.Material
            : ad == "CapeDeerHide" ? ItemDrop.ItemData.ItemType.Shoulder : ItemDrop.ItemData.ItemType.Misc;

        // The model that is drawn when the item is held, with a colour of its own.
        var ek = new GameObject("attach");
        ek.transform.SetParent(prefab.transform, false);
        int h = ad.GetStableHashCode();
        ek.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"))
        {
            name = ad,
            color = new Color((h & 255) / 255f, (h >> 8 & 255) / 255f, (h >> 16 & 255) / 255f)
        };
        ek.AddComponent<Collider>();
        if (ad == "Torch") ek.AddComponent<Light>();
        return prefab;
    }

    private static Player OyuncuKur(string ad, ZDO zdo)
    {
        var nesne = new GameObject(ad);
        var oyuncu = nesne.AddComponent<Player>();
        nesne.AddComponent<ZNetView>().m_zdo = zdo;
        nesne.AddComponent<ZSyncAnimation>();
        // The model's bones; the armature is drawn at a hundredth of its size.
        Transform ust = nesne.transform;
        foreach (var kemik in new[] { "Visual", "Armature", "Hips", "Spine", "Spine1", "Spine2" })
        {
            var yeni = new GameObject(kemik).transform;
            yeni.SetParent(ust, false);
            if (kemik == "Armature") yeni.localScale = Vector3.one * 0.01f;
            ust = yeni;
        }
        return oyuncu;
    }

    /// <summary>One frame: the local player moves at that speed, then both players update.</summary>
    public void Kare(float saniye, float hiz)
    {
        Time.deltaTime = saniye;
        Oyuncu.m_hiz = new Vector3(hiz, 0f, 0f);
        update.Invoke(Oyuncu, null);
        update.Invoke(Uzak, null);
    }

    /// <summary>The spawn command: the items in full stacks; false for an unknown item.</summary>
    public bool Ver(string prefabAdi, int adet)
    {
        var prefab = ObjectDB.GetItemPrefab(prefabAdi);
        if (prefab == null) return false;
        var veri = prefab.GetComponent<ItemDrop>().m_itemData;
        for (; adet > 0; adet -= veri.m_shared.m_maxStackSize)
        {
            var item = veri.Clone();
            item.m_stack = Math.Min(adet, veri.m_shared.m_maxStackSize);
            item.m_durability = item.GetMaxDurability();
            Oyuncu.GetInventory().AddItem(item);
        }
        return true;
    }

    public ItemDrop.ItemData Bul(string prefabAdi) =>
        Oyuncu.GetInventory().GetAllItems().Find(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefabAdi);

    /// <summary>Selects the item's recipe, with that item to upgrade or none, and presses craft.</summary>
    public bool Uret(string prefabAdi, ItemDrop.ItemData yukseltilecek = null)
    {
        var tarif = ObjectDB.m_recipes.Find(r => r.m_item.name == prefabAdi);
        if (tarif == null) return false;
        Gui.m_craftRecipe = tarif;
        Gui.m_craftUpgradeItem = yukseltilecek;
        Gui.DoCrafting(Oyuncu);
        return true;
    }

    public bool Yukselt(string prefabAdi)
    {
        var item = Bul(prefabAdi);
        return item != null && Uret(prefabAdi, item);
    }

    public bool Kullan(string prefabAdi)
    {
        var item = Bul(prefabAdi);
        if (item == null) return false;
        Oyuncu.UseItem(Oyuncu.GetInventory(), item, true);
        return true;
    }

    /// <summary>Drags the item to a free cell of the grid.</summary>
    public bool Tasi(string prefabAdi, int x, int y)
    {
        var item = Bul(prefabAdi);
        var envanter = Oyuncu.GetInventory();
        if (item == null || x < 0 || y < 0 || x >= envanter.GetWidth() || y >= envanter.GetHeight() || envanter.GetItemAt(x, y) != null) return false;
        item.m_gridPos = new Vector2i(x, y);
        return true;
    }

    /// <summary>
    /// Logging out and in: the inventory is saved and the player destroyed; a new player then loads
    /// the inventory into a new 8 by 4 one before its first frame.
    /// </summary>
    public void Yeniden()
    {
        var paket = new ZPackage();
        Oyuncu.GetInventory().Save(paket);
        paket.SetPos(0);
        var zdo = Oyuncu.GetComponent<ZNetView>().m_zdo;
        UnityEngine.Object.Destroy(Oyuncu.gameObject);
        Oyuncu = Player.m_localPlayer = OyuncuKur("Player", zdo);
        var yeni = new Inventory(8, 4);
        yeni.Load(paket, true);
        Oyuncu.m_inventory = yeni;
    }

    /// <summary>The backpack model on a player's back, or null.</summary>
    public static Transform SirtModeli(Player oyuncu) =>
        oyuncu.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.StartsWith("QuaveMex3D_"));
}

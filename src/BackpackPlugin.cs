/*
 * Adds six backpack items that, when equipped, enlarge the player's inventory grid and raise carry
 * weight. Patches on ObjectDB and ZNetScene startup clone a cape or belt prefab into each tier and
 * add a recipe for it. Further patches take over crafting and item use for these items, and one
 * adds backpack lines to tooltips. Every frame, Player.Update resizes the grid and panel and
 * publishes the equipped tier through the player's ZDO so every client can attach a back model.
 * The tier is read back from an item's prefab or shared name and used as Cantalar[tier - 1], so
 * each entry's Seviye must equal its list position plus one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Dorvovik_Core;
using UnityEngine;
using static ItemDrop.ItemData;

namespace QuaveMex
{
    /// <summary>
    /// Plugin entry point; it depends on com.dorvovik.core because Awake calls CorePlugin.AyarEkle.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core")]
    public class BackpackPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id; the tooltip patch uses this id plus ".tooltip".
        /// </summary>
        public const string ModGUID = "com.dorvovik.backpack";
        public const string ModName = "QuaveMex";
        public const string ModVersion = "5.0.0";

        /// <summary>
        /// Every patch checks this first; when it is false, prefixes return true and postfixes
        /// return early, so the game's own behaviour runs unchanged.
        /// </summary>
        public static ConfigEntry<bool> ModAktif;

        /// <summary>
        /// Data for one backpack tier; one instance per entry in Cantalar.
        /// </summary>
        public class CantaTanimi
        {
            public int Seviye;
            public string PrefabAdi;
            public string TurkceAd;
            public string Aciklama;
            /// <summary>
            /// Each extra row holds 8 slots; carry weight and tooltips use EkSatir * 8 as the added
            /// slot count.
            /// </summary>
            public int EkSatir;
            public float TemelDayaniklilik;
            public float SeviyeBasiDayaniklilik;
            public string UretimIstasyonu;
            public int IstasyonSeviyesi;
            /// <summary>
            /// Only keys listed here become recipe requirements; each key's per-level amount is
            /// looked up in YukseltmeMalzemeleri, and 2 is used when it is missing. Example: Lv2's
            /// BoneFragments has no upgrade entry, so it costs 10 at first and 2 per level.
            /// </summary>
            public Dictionary<string, int> Malzemeler;
            public Dictionary<string, int> YukseltmeMalzemeleri;
        }

        /// <summary>
        /// Order matters: code indexes this list with tier - 1, so Seviye 1 must come first and the
        /// tiers must stay contiguous.
        /// </summary>
        public static readonly List<CantaTanimi> Cantalar = new List<CantaTanimi>
        {
            new CantaTanimi { Seviye = 1, PrefabAdi = "QuaveMex_Lv1", TurkceAd = "1. Sv Yolcu Heybesi", Aciklama = "Envantere +1 ek satir (8 kutu) ve rulo uyku tulumu saglar. Kemer ve pelerinle ayni anda takilir.",
                EkSatir = 1, TemelDayaniklilik = 300f, SeviyeBasiDayaniklilik = 150f,
                UretimIstasyonu = "piece_workbench", IstasyonSeviyesi = 1,
                Malzemeler = new Dictionary<string, int> { { "LeatherScraps", 10 }, { "DeerHide", 4 } },
                YukseltmeMalzemeleri = new Dictionary<string, int> { { "LeatherScraps", 5 }, { "DeerHide", 2 } }
            },
            new CantaTanimi { Seviye = 2, PrefabAdi = "QuaveMex_Lv2", TurkceAd = "2. Sv Deri Sirt Cantasi", Aciklama = "Envantere +2 ek satir (16 kutu) ve alt kamp rulosu saglar.",
                EkSatir = 2, TemelDayaniklilik = 500f, SeviyeBasiDayaniklilik = 200f,
                UretimIstasyonu = "piece_workbench", IstasyonSeviyesi = 2,
                Malzemeler = new Dictionary<string, int> { { "DeerHide", 10 }, { "TrollHide", 4 }, { "BoneFragments", 10 } },
                YukseltmeMalzemeleri = new Dictionary<string, int> { { "DeerHide", 5 }, { "TrollHide", 2 } }
            },
            new CantaTanimi { Seviye = 3, PrefabAdi = "QuaveMex_Lv3", TurkceAd = "3. Sv Kesifci Cantasi", Aciklama = "Envantere +3 ek satir (24 kutu), ust kamp mati ve yan kazma askisi saglar.",
                EkSatir = 3, TemelDayaniklilik = 750f, SeviyeBasiDayaniklilik = 250f,
                UretimIstasyonu = "forge", IstasyonSeviyesi = 1,
                Malzemeler = new Dictionary<string, int> { { "TrollHide", 8 }, { "Bronze", 6 }, { "FineWood", 10 } },
                YukseltmeMalzemeleri = new Dictionary<string, int> { { "TrollHide", 4 }, { "Bronze", 3 } }
            },
            new CantaTanimi { Seviye = 4, PrefabAdi = "QuaveMex_Lv4", TurkceAd = "4. Sv Demir Takviyeli Canta", Aciklama = "Envantere +4 ek satir (32 kutu) ve demir cerceveli yuksek kapasite saglar.",
                EkSatir = 4, TemelDayaniklilik = 1000f, SeviyeBasiDayaniklilik = 300f,
                UretimIstasyonu = "forge", IstasyonSeviyesi = 2,
                Malzemeler = new Dictionary<string, int> { { "Iron", 10 }, { "DeerHide", 12 }, { "Root", 4 } },
                YukseltmeMalzemeleri = new Dictionary<string, int> { { "Iron", 5 }, { "DeerHide", 6 } }
            },
            new CantaTanimi { Seviye = 5, PrefabAdi = "QuaveMex_Lv5", TurkceAd = "5. Sv Gumus & Kurt Kurku Canta", Aciklama = "Envantere +5 ek satir (40 kutu) ve soguga dayanikli kurt kurku omuzluk saglar.",
                EkSatir = 5, TemelDayaniklilik = 1350f, SeviyeBasiDayaniklilik = 350f,
                UretimIstasyonu = "forge", IstasyonSeviyesi = 3,
                Malzemeler = new Dictionary<string, int> { { "WolfPelt", 10 }, { "Silver", 8 }, { "WolfFang", 6 } },
                YukseltmeMalzemeleri = new Dictionary<string, int> { { "WolfPelt", 5 }, { "Silver", 4 } }
            },
            new CantaTanimi { Seviye = 6, PrefabAdi = "QuaveMex_Lv6", TurkceAd = "6. Sv Siyah Metal & Lox Cantasi", Aciklama = "Envantere +6 ek satir (48 kutu) ve maksimum tasima kapasitesi saglar.",
                EkSatir = 6, TemelDayaniklilik = 1800f, SeviyeBasiDayaniklilik = 450f,
                UretimIstasyonu = "forge", IstasyonSeviyesi = 4,
                Malzemeler = new Dictionary<string, int> { { "LoxPelt", 10 }, { "BlackMetal", 12 }, { "LinenThread", 15 } },
                YukseltmeMalzemeleri = new Dictionary<string, int> { { "LoxPelt", 5 }, { "BlackMetal", 6 } }
            }
        };

        private void Awake()
        {
            ModAktif = Config.Bind("Genel", "ModAktif", true, "6 seviyeli 3D sirt cantasi ve envanter genisletme sistemini acar");

            CorePlugin.AyarEkle("Sirt Cantasi (6 Sv)", "Mod Aktif", "6 seviyeli 3D sirt cantasi ve ek envanter satirlarini acar.", ModAktif);

            // PatchAll(typeof(BackpackPlugin)) applies the attributed patch methods declared on
            // this class; the nested TooltipYama class is patched separately under its own Harmony
            // id.
            Harmony harmony = new Harmony(ModGUID);
            harmony.PatchAll(typeof(BackpackPlugin));
            Harmony tooltipHarmony = new Harmony(ModGUID + ".tooltip");
            tooltipHarmony.PatchAll(typeof(TooltipYama));
        }

        /// <summary>
        /// Weight added per extra slot, chosen by item quality. Any value not matched by a case,
        /// including 5 and also 0 or below, falls to 20. Example: a Lv3 backpack (24 slots) at
        /// quality 2 adds 24 * 11 = 264.
        /// </summary>
        public static float KutuBasiAgirlik(int quality)
        {
            switch (quality)
            {
                case 1: return 10f;
                case 2: return 11f;
                case 3: return 13f;
                case 4: return 16f;
                default: return 20f;
            }
        }

        /// <summary>
        /// Returns the tier number, or 0 for anything that is not a backpack. It first strips
        /// "QuaveMex_Lv" from the drop prefab name, so "QuaveMex_Lv4" gives 4. It then tries the
        /// shared name, so "$dorvovik_bp_4" also gives 4. A suffix that does not parse as an
        /// integer yields 0.
        /// </summary>
        public static int CantaSeviyesiBul(ItemDrop.ItemData item)
        {
            if (item == null) return 0;
            // A null drop prefab becomes an empty name, so only the shared-name check can succeed.
            var prefabAdi = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";

            if (prefabAdi.StartsWith("QuaveMex_Lv") && int.TryParse(prefabAdi.Replace("QuaveMex_Lv", ""), out int s1))
            {
                return s1;
            }
            if (item.m_shared != null && item.m_shared.m_name != null && item.m_shared.m_name.StartsWith("$dorvovik_bp_"))
            {
                if (int.TryParse(item.m_shared.m_name.Replace("$dorvovik_bp_", ""), out int s2))
                {
                    return s2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the first equipped backpack in inventory order, or null. CantaKusanVeyaCikar
        /// unequips the others when one is equipped, so for the local player there is at most one.
        /// </summary>
        public static ItemDrop.ItemData KusanilmisCantayiBul(Player p)
        {
            if (p == null || p.GetInventory() == null) return null;
            foreach (var item in p.GetInventory().GetAllItems())
            {
                if (item != null && CantaSeviyesiBul(item) > 0 && item.m_equipped)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Inactive parent for the cloned prefabs. Clones made under it stay inactive in the
        /// hierarchy, so their components do not start as live world objects, and DontDestroyOnLoad
        /// keeps them across scene loads.
        /// </summary>
        private static GameObject cantaHavuzu;

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPrefix]
        static void DunyaAcilirkenCantalariHazirla(ZNetScene __instance)
        {
            // Registration is attempted from both startup patches because either object may be
            // created first. Each call needs the other instance to exist, and CantalariKaydet is
            // built to run more than once.
            if (!ModAktif.Value || __instance == null || ObjectDB.instance == null) return;
            CantalariKaydet(ObjectDB.instance, __instance);
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        static void ObjectDBCantaKaydet(ObjectDB __instance)
        {
            if (!ModAktif.Value || __instance == null || ZNetScene.instance == null) return;
            CantalariKaydet(__instance, ZNetScene.instance);
        }

        /// <summary>
        /// Builds each tier's prefab and recipe once, then on every call writes the prefab into the
        /// game's lookup tables. Finally it adds display names.
        /// </summary>
        private static void CantalariKaydet(ObjectDB odb, ZNetScene zns)
        {
            // The cape is the preferred template and the belt is the fallback; if neither exists,
            // nothing is registered and no names are added.
            GameObject kaynakPrefab = odb.GetItemPrefab("CapeDeerHide") ?? odb.GetItemPrefab("BeltStrength");
            if (kaynakPrefab == null) return;

            if (cantaHavuzu == null)
            {
                cantaHavuzu = new GameObject("QuaveMex_Prefabs");
                cantaHavuzu.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(cantaHavuzu);
            }

            // Private hash-to-prefab dictionaries are read with Traverse so the clones can be
            // inserted directly; either one may come back null, and that table is then skipped.
            var namedPrefabs = Traverse.Create(zns).Field("m_namedPrefabs").GetValue<Dictionary<int, GameObject>>();
            var itemByHash = Traverse.Create(odb).Field("m_itemByHash").GetValue<Dictionary<int, GameObject>>();

            foreach (var canta in Cantalar)
            {
                // If the prefab already exists from an earlier call, creation and recipe setup are
                // skipped, so a second call adds no duplicate items or recipes.
                GameObject cantaPrefab = odb.GetItemPrefab(canta.PrefabAdi);
                if (cantaPrefab == null)
                {
                    cantaPrefab = UnityEngine.Object.Instantiate(kaynakPrefab, cantaHavuzu.transform);
                    cantaPrefab.name = canta.PrefabAdi;
                    var itemDrop = cantaPrefab.GetComponent<ItemDrop>();
                    // Pointing the drop prefab at the clone lets CantaSeviyesiBul find the tier
                    // from the prefab name.
                    itemDrop.m_itemData.m_dropPrefab = cantaPrefab;

                    var shared = itemDrop.m_itemData.m_shared;
                    // This key is used to look up the display name, and it is also the fallback
                    // that CantaSeviyesiBul parses for the tier.
                    shared.m_name = $"$dorvovik_bp_{canta.Seviye}";
                    shared.m_description = canta.Aciklama;
                    // As Misc the item is not equipped through gear slots; CantaKusanVeyaCikar
                    // sets m_equipped itself.
                    shared.m_itemType = ItemType.Misc;
                    shared.m_equipDuration = 0.5f;
                    shared.m_maxStackSize = 1;
                    // Quality runs 1 to 5, matching the KutuBasiAgirlik cases plus its default of
                    // 20 for 5.
                    shared.m_maxQuality = 5;
                    // Example: Lv4 weighs 2 + 4 * 0.5 = 4.
                    shared.m_weight = 2.0f + (canta.Seviye * 0.5f);
                    shared.m_useDurability = true;
                    shared.m_maxDurability = canta.TemelDayaniklilik;
                    shared.m_durabilityPerLevel = canta.SeviyeBasiDayaniklilik;
                    shared.m_armor = 0f;
                    shared.m_armorPerLevel = 0f;
                    shared.m_movementModifier = 0f;
                    shared.m_setName = "";
                    shared.m_setSize = 0;
                    shared.m_setStatusEffect = null;
                    shared.m_equipStatusEffect = null;
                    shared.m_icons = new Sprite[] { BackpackAssets.IkonOlustur(canta.Seviye) };

                    odb.m_items.Add(cantaPrefab);

                    var recipe = ScriptableObject.CreateInstance<Recipe>();
                    recipe.name = "Recipe_" + canta.PrefabAdi;
                    recipe.m_item = itemDrop;
                    // m_amount 1 together with m_maxStackSize 1 gives one backpack per craft.
                    recipe.m_amount = 1;
                    recipe.m_enabled = true;
                    recipe.m_minStationLevel = canta.IstasyonSeviyesi;

                    // The station is found by prefab name in ZNetScene; if it is missing, the
                    // recipe is left with no crafting station.
                    GameObject istasyonPrefab = zns.GetPrefab(canta.UretimIstasyonu);
                    if (istasyonPrefab != null)
                    {
                        recipe.m_craftingStation = istasyonPrefab.GetComponent<CraftingStation>();
                    }

                    var reqs = new List<Piece.Requirement>();
                    foreach (var kvp in canta.Malzemeler)
                    {
                        GameObject resPrefab = odb.GetItemPrefab(kvp.Key);
                        // Materials that ObjectDB does not know are skipped, so the recipe can end
                        // up with fewer requirements than listed.
                        if (resPrefab == null) continue;
                        int perLevel = canta.YukseltmeMalzemeleri.ContainsKey(kvp.Key) ? canta.YukseltmeMalzemeleri[kvp.Key] : 2;
                        reqs.Add(new Piece.Requirement
                        {
                            m_resItem = resPrefab.GetComponent<ItemDrop>(),
                            m_amount = kvp.Value,
                            m_amountPerLevel = perLevel,
                            m_recover = true
                        });
                    }
                    recipe.m_resources = reqs.ToArray();
                    odb.m_recipes.Add(recipe);
                }

                // The same stable hash of the prefab name is the key in both dictionaries; entries
                // are overwritten on each call.
                int hash = canta.PrefabAdi.GetStableHashCode();
                if (itemByHash != null) itemByHash[hash] = cantaPrefab;
                // The Contains check keeps repeated calls from adding the prefab to m_prefabs more
                // than once.
                if (!zns.m_prefabs.Contains(cantaPrefab)) zns.m_prefabs.Add(cantaPrefab);
                if (namedPrefabs != null) namedPrefabs[hash] = cantaPrefab;
            }

            TurkceIsimleriKaydet();
        }

        /// <summary>
        /// Writes each tier's TurkceAd into the game's translation table through reflection. The
        /// key is the shared name without its leading "$". If the type, the instance or the field
        /// is missing, it returns silently.
        /// </summary>
        private static void TurkceIsimleriKaydet()
        {
            Type locType = AccessTools.TypeByName("Localization");
            if (locType == null) return;
            var instanceProp = Traverse.Create(locType).Property("instance");
            var loc = instanceProp.GetValue();
            if (loc == null) return;
            var translations = Traverse.Create(loc).Field("m_translations").GetValue<Dictionary<string, string>>();
            if (translations == null) return;

            foreach (var canta in Cantalar)
            {
                translations[$"dorvovik_bp_{canta.Seviye}"] = canta.TurkceAd;
            }
        }

        /// <summary>
        /// Replaces DoCrafting completely for backpack recipes and returns true for all other
        /// recipes. reqLevel is 1 for a new craft, or the current quality plus 1 for an upgrade;
        /// for example, upgrading quality 2 checks and consumes the resources for level 3.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        [HarmonyPrefix]
        static bool CantaUretimGaranti(InventoryGui __instance, Player player)
        {
            if (!ModAktif.Value || __instance == null || player == null) return true;

            var recipe = Traverse.Create(__instance).Field("m_craftRecipe").GetValue<Recipe>();
            if (recipe == null || recipe.m_item == null) return true;

            int seviye = CantaSeviyesiBul(recipe.m_item.m_itemData);
            if (seviye == 0) return true;

            var upgradeItem = Traverse.Create(__instance).Field("m_craftUpgradeItem").GetValue<ItemDrop.ItemData>();
            int reqLevel = upgradeItem != null ? upgradeItem.m_quality + 1 : 1;

            // With the no-cost cheat on, the requirement check is skipped; otherwise missing
            // materials cancel the craft and nothing is consumed.
            if (!player.NoCostCheat() && !player.HaveRequirements(recipe, false, reqLevel, 1))
            {
                return false;
            }

            if (upgradeItem != null)
            {
                // Upgrades happen in place: quality is raised and durability refilled to the new
                // maximum.
                upgradeItem.m_quality = reqLevel;
                upgradeItem.m_durability = upgradeItem.GetMaxDurability();
            }
            else
            {
                // A new backpack needs a free slot; if there is none, the player sees a message
                // and resources are left untouched.
                if (!player.GetInventory().HaveEmptySlot())
                {
                    player.Message(MessageHud.MessageType.Center, "Envanterde bos yer yok!");
                    return false;
                }
                // The clone's drop prefab is set to the recipe prefab so that the new item is
                // detected as a backpack by its name.
                var newItem = recipe.m_item.m_itemData.Clone();
                newItem.m_dropPrefab = recipe.m_item.gameObject;
                newItem.m_quality = 1;
                newItem.m_durability = newItem.GetMaxDurability();
                player.GetInventory().AddItem(newItem);
            }

            if (!player.NoCostCheat())
            {
                // Resources are taken only after the item has been created or upgraded, at the
                // same reqLevel used for the check.
                player.ConsumeResources(recipe.m_resources, reqLevel, -1, 1);
            }

            var effects = Traverse.Create(__instance).Field("m_craftEffects").GetValue<EffectList>();
            if (effects != null)
            {
                effects.Create(player.transform.position, Quaternion.identity, null, 1f);
            }

            // The crafting panel is refreshed through reflection, and returning false keeps the
            // game's DoCrafting from running a second time.
            Traverse.Create(__instance).Method("UpdateCraftingPanel", new object[] { false }).GetValue();
            return false;
        }

        /// <summary>
        /// Toggles a backpack for the local player only; other humanoids and other items go through
        /// the game's UseItem. Unequipping is refused while any item sits in a row past the base 4,
        /// and equipping while any sits past the new backpack's rows. Equipping clears m_equipped on
        /// every other backpack first, and the grid is resized right away rather than waiting for
        /// the next Update.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        [HarmonyPrefix]
        static bool CantaKusanVeyaCikar(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
        {
            if (!ModAktif.Value || __instance != Player.m_localPlayer || item == null) return true;

            int seviye = CantaSeviyesiBul(item);
            if (seviye == 0) return true;

            if (item.m_equipped)
            {
                Player p = __instance as Player;
                // 4 is the base row count, the same value EnvanterBoyutunuGuncelle uses.
                if (p != null && AltSatirlardaEsyaVarMi(p.GetInventory(), 4))
                {
                    p.Message(MessageHud.MessageType.Center, "Cantayi cikarmak icin once ek satirlardaki esyalari bosaltin!");
                    return false;
                }
                item.m_equipped = false;
            }
            else
            {
                Player p = __instance as Player;
                // The new backpack's rows must still hold every item, as when unequipping.
                if (p != null && AltSatirlardaEsyaVarMi(p.GetInventory(), 4 + Cantalar[seviye - 1].EkSatir))
                {
                    p.Message(MessageHud.MessageType.Center, "Cantayi cikarmak icin once ek satirlardaki esyalari bosaltin!");
                    return false;
                }
                foreach (var i in inventory.GetAllItems())
                {
                    if (i != item && CantaSeviyesiBul(i) > 0 && i.m_equipped)
                    {
                        i.m_equipped = false;
                    }
                }
                item.m_equipped = true;
            }

            EnvanterBoyutunuGuncelle(__instance as Player);

            var anim = __instance.GetComponent<ZSyncAnimation>();
            if (anim != null) anim.SetTrigger("equip_hip");

            return false;
        }

        /// <summary>
        /// Checks for items in rows at or past normalSatirSayisi and below 20. Example: with 4 base
        /// rows, an item at y = 4 or y = 5 returns true and an item at y = 3 does not. A null
        /// inventory returns false.
        /// </summary>
        private static bool AltSatirlardaEsyaVarMi(Inventory env, int normalSatirSayisi)
        {
            if (env == null) return false;
            foreach (var item in env.GetAllItems())
            {
                if (item != null && item.m_gridPos.y > (normalSatirSayisi - 1) && item.m_gridPos.y < 20)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// NaN means the panel's starting bottom offset has not been captured yet; it is stored the
        /// first time the panel is seen, before this code moves it.
        /// </summary>
        private static float varsayilanPanelAltOffset = float.NaN;
        /// <summary>
        /// -1 can never equal a real height, so the first call always refreshes the grid UI.
        /// </summary>
        private static int sonGuncellenenSatir = -1;

        /// <summary>
        /// Sets the grid height to 4 + EkSatir of the equipped backpack and moves the inventory
        /// panel's bottom edge down to make room. It runs every frame for the local player, so each
        /// write happens only when a value differs. Example: EkSatir 3 with element spacing 70 puts
        /// the bottom offset at baseline - 210; with no backpack it goes back to the baseline. The
        /// grid never shrinks past a row that holds an item.
        /// </summary>
        private static void EnvanterBoyutunuGuncelle(Player p)
        {
            if (p == null || p.GetInventory() == null) return;
            var cantaItem = KusanilmisCantayiBul(p);
            int ekSatir = 0;
            if (cantaItem != null)
            {
                int seviye = CantaSeviyesiBul(cantaItem);
                if (seviye > 0) ekSatir = Cantalar[seviye - 1].EkSatir;
            }

            int normal = 4;
            int hedef = normal + ekSatir;

            var inv = p.GetInventory();
            // Rows that still hold items stay, such as after the backpack left the inventory, so no
            // item ends up outside the grid.
            if (hedef < inv.GetHeight() && AltSatirlardaEsyaVarMi(inv, hedef))
            {
                hedef = inv.GetHeight();
                ekSatir = hedef - normal;
            }
            // Setting the height only when it differs avoids repeated SetHeight calls, since this
            // runs every frame.
            if (inv.GetHeight() != hedef)
            {
                inv.SetHeight(hedef);
            }

            if (InventoryGui.instance != null && InventoryGui.instance.m_playerGrid != null)
            {
                // The grid widget is rebuilt only when the target row count changes.
                if (sonGuncellenenSatir != hedef)
                {
                    sonGuncellenenSatir = hedef;
                    InventoryGui.instance.m_playerGrid.UpdateInventory(inv, p, null);
                }

                var playerRoot = InventoryGui.instance.m_player;
                if (playerRoot != null)
                {
                    if (float.IsNaN(varsayilanPanelAltOffset))
                    {
                        varsayilanPanelAltOffset = playerRoot.offsetMin.y;
                    }

                    float elementSpace = InventoryGui.instance.m_playerGrid.m_elementSpace;
                    // A spacing of 10 or less is replaced with 70 so the panel still moves.
                    if (elementSpace <= 10f) elementSpace = 70f;

                    float kaydirmaMiktari = ekSatir * elementSpace;

                    Vector2 currentMin = playerRoot.offsetMin;
                    float hedefY = varsayilanPanelAltOffset - kaydirmaMiktari;
                    // The 0.5 tolerance stops the offset from being reassigned every frame once it
                    // is in place.
                    if (Mathf.Abs(currentMin.y - hedefY) > 0.5f)
                    {
                        currentMin.y = hedefY;
                        playerRoot.offsetMin = currentMin;
                    }
                }
            }
        }

        /// <summary>
        /// Adds extra slots times the per-slot weight for the equipped backpack's quality. Example:
        /// Lv6 (48 slots) at quality 5 adds 48 * 20 = 960; Lv1 (8 slots) at quality 1 adds 80.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
        [HarmonyPostfix]
        static void MaksimumAgirlikEkle(Player __instance, ref float __result)
        {
            if (!ModAktif.Value) return;
            if (__instance == null) return;

            var cantaItem = KusanilmisCantayiBul(__instance);
            if (cantaItem == null) return;

            int seviye = CantaSeviyesiBul(cantaItem);
            if (seviye <= 0) return;

            int ekSatir = Cantalar[seviye - 1].EkSatir;
            int ekKutu = ekSatir * 8;
            float kutuBasiAgirlik = KutuBasiAgirlik(cantaItem.m_quality);

            __result += (ekKutu * kutuBasiAgirlik);
        }

        /// <summary>
        /// Tier of the model attached to the local player, with 0 meaning none; the model is
        /// rebuilt when the equipped tier differs from this, or when it went with the player object
        /// it was on, such as after logging in again.
        /// </summary>
        private static int aktifSirtSeviyesi = 0;
        private static GameObject aktifSirtModeli;

        /// <summary>
        /// Searches the hierarchy, including inactive children, in GetComponentsInChildren order
        /// and returns the first Spine2 or Spine1 found. If neither exists, it falls back to the
        /// root.
        /// </summary>
        private static Transform SirtKemigiBul(Transform kok)
        {
            var kemikler = kok.GetComponentsInChildren<Transform>(true);
            foreach (var t in kemikler)
            {
                if (t.name == "Spine2" || t.name == "Spine1") return t;
            }
            return kok;
        }

        /// <summary>
        /// Remote players' last seen tier and attached model, both keyed by Unity instance ID.
        /// </summary>
        private static readonly Dictionary<int, int> uzakOyuncuSeviyeleri = new Dictionary<int, int>();
        private static readonly Dictionary<int, GameObject> uzakOyuncuModelleri = new Dictionary<int, GameObject>();

        [HarmonyPatch(typeof(Player), "Update")]
        [HarmonyPostfix]
        static void SirtModeliniGuncelle(Player __instance)
        {
            if (!ModAktif.Value || __instance == null) return;

            if (__instance != Player.m_localPlayer)
            {
                var zNet = __instance.GetComponent<ZNetView>();
                if (zNet == null || !zNet.IsValid() || zNet.GetZDO() == null) return;

                int oyuncuId = __instance.GetInstanceID();
                int ag_seviye = zNet.GetZDO().GetInt("Dorvovik_CantaSv", 0);

                // An unseen player reads as 0, so a remote player without a backpack triggers no
                // work.
                uzakOyuncuSeviyeleri.TryGetValue(oyuncuId, out int yerel_seviye);
                if (ag_seviye != yerel_seviye)
                {
                    uzakOyuncuSeviyeleri[oyuncuId] = ag_seviye;

                    if (uzakOyuncuModelleri.TryGetValue(oyuncuId, out var eskiModel) && eskiModel != null)
                    {
                        UnityEngine.Object.Destroy(eskiModel);
                        // The entry is set to null instead of removed; the TryGetValue check above
                        // tolerates that.
                        uzakOyuncuModelleri[oyuncuId] = null;
                    }

                    if (ag_seviye > 0)
                    {
                        Transform hedef = SirtKemigiBul(__instance.transform);
                        uzakOyuncuModelleri[oyuncuId] = BackpackAssets.SirtModeliOlustur(ag_seviye, hedef);
                    }
                }
                return;
            }

            EnvanterBoyutunuGuncelle(__instance);

            var cantaItem = KusanilmisCantayiBul(__instance);
            int seviye = cantaItem != null ? CantaSeviyesiBul(cantaItem) : 0;

            var netView = __instance.GetComponent<ZNetView>();
            if (netView != null && netView.IsValid() && netView.GetZDO() != null)
            {
                // The tier is written only when it differs, so the ZDO is not changed every frame.
                if (netView.GetZDO().GetInt("Dorvovik_CantaSv", 0) != seviye)
                {
                    netView.GetZDO().Set("Dorvovik_CantaSv", seviye);
                }
            }

            if (seviye != aktifSirtSeviyesi || (seviye > 0 && aktifSirtModeli == null))
            {
                aktifSirtSeviyesi = seviye;
                if (aktifSirtModeli != null)
                {
                    UnityEngine.Object.Destroy(aktifSirtModeli);
                    aktifSirtModeli = null;
                }
                if (seviye > 0)
                {
                    Transform hedef = SirtKemigiBul(__instance.transform);
                    aktifSirtModeli = BackpackAssets.SirtModeliOlustur(seviye, hedef);
                }
            }

            // Wear applies only while speed is above 1 and durability is above 0, at 0.05 per
            // second. For example, 60 seconds of movement costs 3 points. The result is clamped at
            // 0, and nothing here unequips a worn-out backpack.
            if (cantaItem != null && __instance.GetVelocity().magnitude > 1.0f && cantaItem.m_durability > 0f)
            {
                cantaItem.m_durability = Mathf.Max(0f, cantaItem.m_durability - (Time.deltaTime * 0.05f));
            }
        }

        /// <summary>
        /// After an inventory loads, raises its height to at least 4 + EkSatir of the first
        /// equipped backpack. This gives saved items in the extra rows room before the next Update
        /// resizes the grid. It never lowers the height.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), "Load", new Type[] { typeof(ZPackage), typeof(bool) })]
        [HarmonyPostfix]
        static void YuklemedeCantaYuksekliginiKoru(Inventory __instance)
        {
            if (!ModAktif.Value || __instance == null) return;
            foreach (var item in __instance.GetAllItems())
            {
                if (item != null && CantaSeviyesiBul(item) > 0 && item.m_equipped)
                {
                    int seviye = CantaSeviyesiBul(item);
                    int hedefSatir = 4 + Cantalar[seviye - 1].EkSatir;
                    if (__instance.GetHeight() < hedefSatir)
                    {
                        __instance.SetHeight(hedefSatir);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Picks the target at patch time: the public static GetTooltip overload with the most
        /// parameters. Harmony binds the postfix's item and qualityLevel by parameter name, so the
        /// chosen overload must have parameters with those names.
        /// </summary>
        [HarmonyPatch]
        static class TooltipYama
        {
            static MethodBase TargetMethod()
            {
                return typeof(ItemDrop.ItemData).GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(m => m.Name == "GetTooltip")
                    .OrderByDescending(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }

            /// <summary>
            /// Swaps the unresolved key for the tier's TurkceAd and appends the extra rows, the
            /// per-slot weight for the quality shown and the total added weight. Example: Lv2 at
            /// quality 3 shows 16 slots, 13 kg each and 208 kg in total.
            /// </summary>
            static void Postfix(ItemDrop.ItemData item, int qualityLevel, ref string __result)
            {
                if (!ModAktif.Value || item == null) return;

                int seviye = CantaSeviyesiBul(item);
                if (seviye == 0) return;

                var c = Cantalar[seviye - 1];
                float kg = KutuBasiAgirlik(qualityLevel);
                int ekKutu = c.EkSatir * 8;
                float toplamKg = ekKutu * kg;

                __result = __result.Replace($"$dorvovik_bp_{seviye}", c.TurkceAd);
                __result += $"\n\n<color=orange>Ek Envanter Alani:</color> +{c.EkSatir} Satir ({ekKutu} Kutu)";
                __result += $"\n<color=orange>Kutu Basi Kapasite:</color> +{kg} kg (Kalite {qualityLevel}/5)";
                __result += $"\n<color=green>Toplam Ek Tasima Gucu:</color> +{toplamKg} kg";
                __result += "\n<color=yellow>Kemer ve Pelerin ile ayni anda takilir.</color>";
            }
        }
    }
}

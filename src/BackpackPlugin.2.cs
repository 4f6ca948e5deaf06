using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Dorvovik_Core;
using UnityEngine;

namespace QuaveMex
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core")]
    public class BackpackPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.dorvovik.backpack";
        public const string ModName = "QuaveMex";
        public const string ModVersion = "1.3.2";

        public static ConfigEntry<bool> ModAktif;

        // 6 seviyeli sirt cantasi, pelerin ve kemer ile ayni anda takilabiliyor
        public class CantaTanimi
        {
            public int Seviye;
            public string PrefabAdi;
            public string TurkceAd;
            public string Aciklama;
            public int EkSatir;
            public float TemelDayaniklilik;
            public float SeviyeBasiDayaniklilik;
            public string UretimIstasyonu;
            public int IstasyonSeviyesi;
            public Dictionary<string, int> Malzemeler;
            public Dictionary<string, int> YukseltmeMalzemeleri;
        }

        /// <summary>
        /// Callers index this list with Seviye - 1, so entries must stay in tier order with Seviye
        /// 1 to 6.
        /// </summary>
        public static readonly List<CantaTanimi> Cantalar = new List<CantaTanimi>
        {
           new CantaTanimi
            {
               Seviye = 1, PrefabAdi = "QuaveMex_Lv1", TurkceAd = "1. Sv Yolcu Heybesi",
               Aciklama = "Envantere +1 ek satir (8 kutu) ve rulo uyku tulumu saglar. Kemer ve pelerinle ayni anda takilir.", EkSatir = 1,
               TemelDayaniklilik = 300f, SeviyeBasiDayaniklilik = 150f, UretimIstasyonu = "piece_workbench", IstasyonSeviyesi = 1,
               Malzemeler = new Dictionary<string, int> { { "LeatherScraps", 10 }, { "DeerHide", 4 } },
               YukseltmeMalzemeleri = new Dictionary<string, int> { { "LeatherScraps", 5 }, { "DeerHide", 2 } } },
            new CantaTanimi
            {
               Seviye = 2, PrefabAdi = "QuaveMex_Lv2", TurkceAd = "2. Sv Deri Sirt Cantasi",
               Aciklama = "Envantere +2 ek satir (16 kutu) ve alt kamp rulosu saglar.", EkSatir = 2,
               TemelDayaniklilik = 500f, SeviyeBasiDayaniklilik = 200f, UretimIstasyonu = "piece_workbench", IstasyonSeviyesi = 2,
               Malzemeler = new Dictionary<string, int> { { "DeerHide", 10 }, { "TrollHide", 4 }, { "BoneFragments", 10 } },
               YukseltmeMalzemeleri = new Dictionary<string, int> { { "DeerHide", 5 }, { "TrollHide", 2 } } },
            new CantaTanimi
            {
               Seviye = 3, PrefabAdi = "QuaveMex_Lv3", TurkceAd = "3. Sv Kesifci Cantasi",
               Aciklama = "Envantere +3 ek satir (24 kutu), ust kamp mati ve yan kazma askisi saglar.", EkSatir = 3,
               TemelDayaniklilik = 750f, SeviyeBasiDayaniklilik = 250f, UretimIstasyonu = "forge", IstasyonSeviyesi = 1,
               Malzemeler = new Dictionary<string, int> { { "TrollHide", 8 }, { "Bronze", 6 }, { "FineWood", 10 } },
               YukseltmeMalzemeleri = new Dictionary<string, int> { { "TrollHide", 4 }, { "Bronze", 3 } } },
            new CantaTanimi
            {
               Seviye = 4, PrefabAdi = "QuaveMex_Lv4", TurkceAd = "4. Sv Demir Takviyeli Canta",
               Aciklama = "Envantere +4 ek satir (32 kutu) ve demir cerceveli yuksek kapasite saglar.", EkSatir = 4,
               TemelDayaniklilik = 1000f, SeviyeBasiDayaniklilik = 300f, UretimIstasyonu = "forge", IstasyonSeviyesi = 2,
               Malzemeler = new Dictionary<string, int> { { "Iron", 10 }, { "DeerHide", 12 }, { "Root", 4 } },
               YukseltmeMalzemeleri = new Dictionary<string, int> { { "Iron", 5 }, { "DeerHide", 6 } } },
            new CantaTanimi
            {
               Seviye = 5, PrefabAdi = "QuaveMex_Lv5", TurkceAd = "5. Sv Gumus & Kurt Kurku Canta",
               Aciklama = "Envantere +5 ek satir (40 kutu) ve soguga dayanikli kurt kurku omuzluk saglar.", EkSatir = 5,
               TemelDayaniklilik = 1350f, SeviyeBasiDayaniklilik = 350f, UretimIstasyonu = "forge", IstasyonSeviyesi = 3,
               Malzemeler = new Dictionary<string, int> { { "WolfPelt", 10 }, { "Silver", 8 }, { "WolfFang", 6 } },
               YukseltmeMalzemeleri = new Dictionary<string, int> { { "WolfPelt", 5 }, { "Silver", 4 } } },
            new CantaTanimi
            {
               Seviye = 6, PrefabAdi = "QuaveMex_Lv6", TurkceAd = "6. Sv Siyah Metal & Lox Cantasi",
               Aciklama = "Envantere +6 ek satir (48 kutu) ve maksimum tasima kapasitesi saglar.", EkSatir = 6,
               TemelDayaniklilik = 1800f, SeviyeBasiDayaniklilik = 450f, UretimIstasyonu = "forge", IstasyonSeviyesi = 4,
               Malzemeler = new Dictionary<string, int> { { "LoxPelt", 10 }, { "BlackMetal", 12 }, { "LinenThread", 15 } },
               YukseltmeMalzemeleri = new Dictionary<string, int> { { "LoxPelt", 5 }, { "BlackMetal", 6 } } }
        };

        /// <summary>
        /// Carry weight added per bonus slot, by quality. Any quality outside 1 to 4 gets 20.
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
        /// Returns the tier 1 to 6, or 0 for anything that is not a backpack. A non-zero result is
        /// used as an index into Cantalar.
        /// </summary>
        public static int CantaSeviyesiBul(ItemDrop.ItemData item)
        {
            if (item == null) return 0;
            // An empty string stands in for a missing drop prefab so StartsWith has something to
            // test.
            string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
            if (prefab.StartsWith("QuaveMex_Lv") && int.TryParse(prefab.Replace("QuaveMex_Lv", ""), out int seviye)) return seviye;
            // This falls back to the token name set at registration, for items whose drop prefab
            // is missing or named differently.
            if (item.m_shared != null && item.m_shared.m_name != null && item.m_shared.m_name.StartsWith("$dorvovik_bp_"))
            {
                if (int.TryParse(item.m_shared.m_name.Replace("$dorvovik_bp_", ""), out int s)) return s;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first equipped backpack, or null when none is worn.
        /// </summary>
        public static ItemDrop.ItemData KusaniilmisCantayiBul(Player p)
        {
            if (p == null || p.GetInventory() == null) return null;
            foreach (var i in p.GetInventory().GetAllItems())
            {
                if (i != null && CantaSeviyesiBul(i) > 0 && i.m_equipped) return i;
            }
            return null;
        }

        private void Awake()
        {
            ModAktif = Config.Bind("Genel", "ModAktif", true, "6 seviyeli 3D sirt cantasi ve envanter genisletme sistemini acar");
            CorePlugin.AyarEkle("Sirt Cantasi (6 Sv)", "Mod Aktif", "6 seviyeli 3D sirt cantasi ve ek envanter satirlarini acar.", ModAktif);

            new Harmony(ModGUID).PatchAll(typeof(BackpackPlugin));
            // The tooltip patch resolves its target at runtime, so it is applied on its own.
            new Harmony(ModGUID + ".tooltip").PatchAll(typeof(TooltipYama));
        }

        /// <summary>
        /// Registration runs from both Awake hooks because either may come first. Each hook waits
        /// until the other object exists.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake"), HarmonyPrefix]
        static void DunyaAcilirkenCantalariHazirla(ZNetScene __instance)
        {
            if (!ModAktif.Value || __instance == null || ObjectDB.instance == null) return;
            CantalariKaydet(ObjectDB.instance, __instance);
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake"), HarmonyPostfix]
        static void ObjectDBCantaKaydet(ObjectDB __instance)
        {
            if (!ModAktif.Value || __instance == null || ZNetScene.instance == null) return;
            CantalariKaydet(__instance, ZNetScene.instance);
        }

        private static GameObject cantaHavuzu;
        private static GameObject aktifSirtModeli;

        private static void CantalariKaydet(ObjectDB odb, ZNetScene zns)
        {
            // The cape is the template to clone, with the belt as a fallback. If neither exists,
            // nothing is registered.
            GameObject kemerPrefab = odb.GetItemPrefab("CapeDeerHide") ?? odb.GetItemPrefab("BeltStrength");
            if (kemerPrefab == null) return;

            // Clones sit under one inactive parent so they stay out of the live scene.
            // DontDestroyOnLoad keeps them across scene loads.
            if (cantaHavuzu == null)
            {
                cantaHavuzu = new GameObject("QuaveMex_Prefabs");
                cantaHavuzu.SetActive(false);
                Object.DontDestroyOnLoad(cantaHavuzu);
            }

            // These private lookup maps are filled directly so that hash lookups by prefab name
            // find the clones.
            var namedPrefabs = Traverse.Create(zns).Field("m_namedPrefabs").GetValue<Dictionary<int, GameObject>>();
            var odbItemByHash = Traverse.Create(odb).Field("m_itemByHash").GetValue<Dictionary<int, GameObject>>();

            foreach (var cantaTanimi in Cantalar)
            {
                // A prefab that already exists is reused, so repeated calls do not add a second
                // item or recipe. The hash maps below are still refreshed every time.
                GameObject cantaPrefab = odb.GetItemPrefab(cantaTanimi.PrefabAdi);
                if (cantaPrefab == null)
                {
                    cantaPrefab = Object.Instantiate(kemerPrefab, cantaHavuzu.transform);
                    cantaPrefab.name = cantaTanimi.PrefabAdi;

                    ItemDrop drop = cantaPrefab.GetComponent<ItemDrop>();
                    // Pointing the drop prefab at the clone lets CantaSeviyesiBul recognise the
                    // item by name, and drops spawn the backpack rather than the template.
                    drop.m_itemData.m_dropPrefab = cantaPrefab;
                    
                    var s = drop.m_itemData.m_shared;
                    s.m_name = $"$dorvovik_bp_{cantaTanimi.Seviye}";
                    s.m_description = cantaTanimi.Aciklama;
                    // Equipping goes through CantaKusanVeyaCikar, which only sets m_equipped, so
                    // the shoulder type does not take the cape slot.
                    s.m_itemType = ItemDrop.ItemData.ItemType.Shoulder;
                    s.m_equipDuration = 0.5f;
                    s.m_maxStackSize = 1;
                    s.m_maxQuality = 5;
                    // Weight rises by 0.5 per tier: 2.5 at tier 1 and 5 at tier 6.
                    s.m_weight = 2f + (cantaTanimi.Seviye * 0.5f);
                    s.m_useDurability = true;
                    s.m_maxDurability = cantaTanimi.TemelDayaniklilik;
                    s.m_durabilityPerLevel = cantaTanimi.SeviyeBasiDayaniklilik;
                    s.m_armor = 0f;
                    s.m_armorPerLevel = 0f;
                    s.m_movementModifier = 0f;
                    s.m_setName = "";
                    s.m_setSize = 0;
                    s.m_setStatusEffect = null;
                    s.m_equipStatusEffect = null;

                    s.m_icons = new[] { BackpackAssets.IkonOlustur(cantaTanimi.Seviye) };

                    odb.m_items.Add(cantaPrefab);

                    Recipe r = ScriptableObject.CreateInstance<Recipe>();
                    r.name = "Recipe_" + cantaTanimi.PrefabAdi;
                    r.m_item = drop;
                    r.m_amount = 1;
                    r.m_enabled = true;
                    r.m_minStationLevel = cantaTanimi.IstasyonSeviyesi;
                    
                    GameObject stationPrefab = zns.GetPrefab(cantaTanimi.UretimIstasyonu);
                    if (stationPrefab != null) r.m_craftingStation = stationPrefab.GetComponent<CraftingStation>();

                    var mals = new List<Piece.Requirement>();
                    foreach (var kv in cantaTanimi.Malzemeler)
                    {
                        GameObject iObj = odb.GetItemPrefab(kv.Key);
                        // An ingredient whose prefab is not found is left out of the recipe.
                        if (iObj == null) continue;
                        // An ingredient with no upgrade entry costs 2 per level. For example,
                        // BoneFragments at tier 2 and FineWood at tier 3.
                        int amp = cantaTanimi.YukseltmeMalzemeleri.ContainsKey(kv.Key) ? cantaTanimi.YukseltmeMalzemeleri[kv.Key] : 2;
                        mals.Add(new Piece.Requirement { m_resItem = iObj.GetComponent<ItemDrop>(), m_amount = kv.Value, m_amountPerLevel = amp, m_recover = true });
                    }
                    r.m_resources = mals.ToArray();
                    odb.m_recipes.Add(r);
                }

                // This is the same stable name hash used as the key in both lookup maps.
                int h = cantaTanimi.PrefabAdi.GetStableHashCode();
                if (odbItemByHash != null) odbItemByHash[h] = cantaPrefab;
                // The Contains check keeps repeat calls from adding duplicates.
                if (!zns.m_prefabs.Contains(cantaPrefab)) zns.m_prefabs.Add(cantaPrefab);
                if (namedPrefabs != null) namedPrefabs[h] = cantaPrefab;
            }
            TurkceIsimleriKaydet();
        }

        private static void TurkceIsimleriKaydet()
        {
            // Localization is found by name, and this returns quietly if it or its table is
            // absent.
            var locType = AccessTools.TypeByName("Localization");
            if (locType == null) return;
            object locInst = Traverse.Create(locType).Property("instance").GetValue();
            if (locInst == null) return;
            var trans = Traverse.Create(locInst).Field("m_translations").GetValue<Dictionary<string, string>>();
            if (trans == null) return;

            foreach (var t in Cantalar)
            {
                // Keys omit the leading $ that the item name carries.
                trans[$"dorvovik_bp_{t.Seviye}"] = t.TurkceAd;
            }
        }

        /// <summary>
        /// This replaces crafting for backpacks. A new bag is made at quality 1, and an upgrade
        /// raises the existing bag by one level.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "DoCrafting"), HarmonyPrefix]
        static bool CantaUretimGaranti(InventoryGui __instance, Player player)
        {
            if (!ModAktif.Value || __instance == null || player == null) return true;
            Recipe r = Traverse.Create(__instance).Field("m_craftRecipe").GetValue<Recipe>();
            if (r == null || r.m_item == null) return true;

            int seviye = CantaSeviyesiBul(r.m_item.m_itemData);
            if (seviye == 0) return true;

            ItemDrop.ItemData existing = Traverse.Create(__instance).Field("m_craftUpgradeItem").GetValue<ItemDrop.ItemData>();
            int hedef = existing != null ? existing.m_quality + 1 : 1;

            // Requirements are checked for the target quality, so upgrade costs follow the
            // per-level amounts.
            if (!player.NoCostCheat() && !player.HaveRequirements(r, false, hedef, 1)) return false;

            if (existing != null)
            {
                existing.m_quality = hedef;
                // An upgrade refills durability to the new maximum.
                existing.m_durability = existing.GetMaxDurability();
            }
            else
            {
                // The free-slot check comes before anything is consumed, so a full inventory costs
                // nothing.
                if (!player.GetInventory().HaveEmptySlot()) { player.Message(MessageHud.MessageType.Center, "Envanterde bos yer yok!"); return false; }
                ItemDrop.ItemData cls = r.m_item.m_itemData.Clone();
                cls.m_dropPrefab = r.m_item.gameObject;
                cls.m_quality = 1;
                // Durability is set after the quality, so the maximum matches quality 1.
                cls.m_durability = cls.GetMaxDurability();
                player.GetInventory().AddItem(cls);
            }

            if (!player.NoCostCheat())
            {
                // Resources are consumed only after the item is added or upgraded.
                player.ConsumeResources(r.m_resources, hedef, -1, 1);
            }

            EffectList ef = Traverse.Create(__instance).Field("m_craftEffects").GetValue<EffectList>();
            if (ef != null) ef.Create(player.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
            Traverse.Create(__instance).Method("UpdateCraftingPanel", new object[] { false }).GetValue();
            return false;
        }


        /// <summary>
        /// For the local player this replaces the game's equip logic for backpacks. Returning false
        /// skips the original.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "UseItem"), HarmonyPrefix]
        static bool CantaKusanVeyaCikar(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
        {
            if (!ModAktif.Value || __instance != Player.m_localPlayer || item == null) return true;
            int seviye = CantaSeviyesiBul(item);
            if (seviye == 0) return true;

            if (item.m_equipped)
            {
                Player p = __instance as Player;
                // Unequipping is refused while rows below the base four hold items, because the
                // height would shrink under them.
                if (p != null && AltSatirlardaEsyaVarMi(p.GetInventory(), 4))
                {
                    p.Message(MessageHud.MessageType.Center, "Cantayi cikarmak icin once ek satirlardaki esyalari bosaltin!");
                    return false;
                }
                item.m_equipped = false;
            }
            else
            {
                // Baska bir canta takiliysa onu cikar
                foreach (var diger in inventory.GetAllItems())
                {
                    // Only one backpack stays equipped at a time.
                    if (diger != item && CantaSeviyesiBul(diger) > 0 && diger.m_equipped) diger.m_equipped = false;
                }
                item.m_equipped = true;
            }

            EnvanterBoyutunuGuncelle(__instance as Player);
            __instance.GetComponent<ZSyncAnimation>()?.SetTrigger("equip_hip");
            return false;
        }

        /// <summary>
        /// Rows with index from normalSatirSayisi upward belong to the backpack. With 4, that means
        /// y ≥ 4.
        /// </summary>
        private static bool AltSatirlardaEsyaVarMi(Inventory env, int normalSatirSayisi)
        {
            if (env == null) return false;
            foreach (var item in env.GetAllItems()) if (item != null && item.m_gridPos.y > normalSatirSayisi - 1) return true;
            return false;
        }

        private static int aktifSirtSeviyesi = 0;
        private static float varsayilanPanelAltOffset = float.NaN;
        private static int sonGuncellenenSatir = -1;

        private static void EnvanterBoyutunuGuncelle(Player p)
        {
            if (p == null || p.GetInventory() == null) return;
            ItemDrop.ItemData cant = KusaniilmisCantayiBul(p);

            int extraSatirler = 0;
            if (cant != null)
            {
                int seviye = CantaSeviyesiBul(cant);
                if (seviye > 0) extraSatirler = Cantalar[seviye - 1].EkSatir;
            }

            // Four base rows plus the tier's rows, so tier 6 gives 10.
            int yeniYukseklik = 4 + extraSatirler;
            var inv = p.GetInventory();
            if (inv.GetHeight() != yeniYukseklik)
            {
                inv.SetHeight(yeniYukseklik);
            }

            var instance = InventoryGui.instance;
            if (instance != null && instance.m_playerGrid != null)
            {
                // Sadece satir sayisi degistiyse UpdateInventory calisir
                if (sonGuncellenenSatir != yeniYukseklik)
                {
                    sonGuncellenenSatir = yeniYukseklik;
                    instance.m_playerGrid.UpdateInventory(inv, p, null);
                }

                RectTransform rect = instance.m_player;
                if (rect != null)
                {
                    // The bottom offset is captured once, before any shift, so each later shift is
                    // measured from the original layout and does not add up frame after frame.
                    if (float.IsNaN(varsayilanPanelAltOffset))
                    {
                        varsayilanPanelAltOffset = rect.offsetMin.y;
                    }
                    float elemSpace = instance.m_playerGrid.m_elementSpace;
                    // Spacing of 10 or less is treated as unset, and 70 is used instead.
                    if (elemSpace <= 10f) elemSpace = 70f;

                    Vector2 pos = rect.offsetMin;
                    // For example, tier 3 with spacing 70 moves the panel bottom down by 210.
                    float hedefY = varsayilanPanelAltOffset - (extraSatirler * elemSpace);
                    // The half-unit tolerance avoids rewriting the offset every frame.
                    if (Mathf.Abs(pos.y - hedefY) > 0.5f)
                    {
                        pos.y = hedefY;
                        rect.offsetMin = pos;
                    }
                }
            }
        }

        /// <summary>
        /// The bonus is rows × 8 slots × per-slot weight. For example, tier 6 at quality 5 gives 48
        /// × 20 = 960 kg.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetMaxCarryWeight"), HarmonyPostfix]
        static void MaksimumAgirlikEkle(Player __instance, ref float __result)
        {
            if (!ModAktif.Value || __instance == null) return;
            ItemDrop.ItemData cant = KusaniilmisCantayiBul(__instance);
            if (cant == null) return;

            int seviye = CantaSeviyesiBul(cant);
            if (seviye <= 0) return;

            int bonusKutu = Cantalar[seviye - 1].EkSatir * 8;
            float kutuBasiAgirlik = KutuBasiAgirlik(cant.m_quality);
            __result += (float)bonusKutu * kutuBasiAgirlik;
        }

        // Sirt kemigi bulucu
        private static Transform SirtKemigiBul(Transform kok)
        {
            // Finds the first Spine2 or Spine1 in hierarchy order, including inactive children.
            // Falls back to the root.
            foreach (Transform t in kok.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "Spine2" || t.name == "Spine1") return t;
            }
            return kok;
        }

        [HarmonyPatch(typeof(Player), "Update"), HarmonyPostfix]
        static void SirtModeliniGuncelle(Player __instance)
        {
            if (!ModAktif.Value || __instance != Player.m_localPlayer) return;

            // The inventory is resized every frame, so height follows the worn bag even if it
            // changed by other means.
            EnvanterBoyutunuGuncelle(__instance);

            ItemDrop.ItemData cant = KusaniilmisCantayiBul(__instance);
            int yeni = cant != null ? CantaSeviyesiBul(cant) : 0;

            // The back model is rebuilt only when the worn tier changes. The old one is destroyed
            // first.
            if (yeni != aktifSirtSeviyesi)
            {
                aktifSirtSeviyesi = yeni;
                if (aktifSirtModeli != null)
                {
                    Object.Destroy(aktifSirtModeli);
                    aktifSirtModeli = null;
                }
                if (yeni > 0)
                {
                    Transform arka = SirtKemigiBul(__instance.transform);
                    aktifSirtModeli = BackpackAssets.SirtModeliOlustur(yeni, arka);
                }
            }

            // Wear applies only above 1 unit/s, at 0.05 per second, and stops at 0. A 300-point
            // bag lasts 6000 s of movement.
            if (cant != null && __instance.GetVelocity().magnitude > 1f && cant.m_durability > 0f)
            {
                cant.m_durability = Mathf.Max(0f, cant.m_durability - Time.deltaTime * 0.05f);
            }
        }

        /// <summary>
        /// After loading, the height is raised to fit the first equipped backpack. This only ever
        /// grows the height.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), "Load", new System.Type[] { typeof(ZPackage), typeof(bool) }), HarmonyPostfix]
        static void YuklemedeCantaYuksekliginiKoru(Inventory __instance)
        {
            if (!ModAktif.Value || __instance == null) return;
            foreach (var i in __instance.GetAllItems())
            {
                if (i != null && CantaSeviyesiBul(i) > 0 && i.m_equipped)
                {
                    int sv = CantaSeviyesiBul(i);
                    int extra = 4 + Cantalar[sv - 1].EkSatir;
                    if (__instance.GetHeight() < extra)
                    {
                        __instance.SetHeight(extra);
                    }
                    break;
                }
            }
        }

        [HarmonyPatch]
        // GetTooltip imzalari oyun surumleriyle degisebiliyor; isim tabanli ve en cok
        // parametreli overload'u dinamik cozuyoruz.
        private static class TooltipYama
        {
            /// <summary>
            /// Picks the public static GetTooltip with the most parameters. The Postfix binds by
            /// the names item and qualityLevel, so that overload must use them.
            /// </summary>
            static System.Reflection.MethodBase TargetMethod()
            {
                return typeof(ItemDrop.ItemData)
                    .GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .Where(m => m.Name == "GetTooltip")
                    .OrderByDescending(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }
            static void Postfix(ItemDrop.ItemData item, int qualityLevel, ref string __result)
            {
                if (!ModAktif.Value || item == null) return;
                int seviye = CantaSeviyesiBul(item);
                if (seviye == 0) return;

                var tanim = Cantalar[seviye - 1];
                // This uses the tooltip's quality level rather than the item's, so an upgrade
                // preview shows the level being made.
                float kutuBasiAgirlik = KutuBasiAgirlik(qualityLevel);
                int toplamBonusKutu = tanim.EkSatir * 8;
                float toplamBonusAgirlik = (float)toplamBonusKutu * kutuBasiAgirlik;

                // The token is swapped here as well, in case the translation table was not filled.
                __result = __result.Replace($"$dorvovik_bp_{seviye}", tanim.TurkceAd);
                __result += $"\n\n<color=orange>Ek Envanter Alani:</color> +{tanim.EkSatir} Satir ({toplamBonusKutu} Kutu)";
                __result += $"\n<color=orange>Kutu Basi Kapasite:</color> +{kutuBasiAgirlik} kg (Kalite {qualityLevel}/5)";
                __result += $"\n<color=green>Toplam Ek Tasima Gucu:</color> +{toplamBonusAgirlik} kg";
                __result += $"\n<color=yellow>Kemer ve Pelerin ile ayni anda takilir.</color>";
            }
        }
    }
}

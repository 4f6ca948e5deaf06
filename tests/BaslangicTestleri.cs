/*
 * Starts the game with the backpack plug-in for each test and checks what loading leaves behind:
 * one setting, the patches and their owners, six registered backpacks with recipes, and an
 * unchanged cape. Other tests run ObjectDB.Awake again, or on a new ObjectDB with one item left
 * out, to check that registration adds no copies and handles a missing item.
 */
using System.Linq;
using Dorvovik_Core;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace QuaveMex.Tests
{
    public class BaslangicTestleri
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a freshly started game.
        /// </summary>
        private readonly Oyun oyun = Oyun.Baslat(typeof(BackpackPlugin).Assembly);

        [Fact]
        public void Eklenti_bir_kez_yuklenir_ayari_kaydeder_ve_her_yamayi_uygular()
        {
            // This second start runs on top of the one in the field, and the assertions below show
            // that it added no second setting and no second set of patches.
            Oyun.Baslat(typeof(BackpackPlugin).Assembly);

            Assert.True(BackpackPlugin.ModAktif.Value);
            var ayar = Assert.Single(CorePlugin.Ayarlar);
            Assert.Equal(("Sirt Cantasi (6 Sv)", "Mod Aktif"), (ayar.Kategori, ayar.Ad));
            Assert.Same(BackpackPlugin.ModAktif, ayar.Deger);
            var yamalar = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).ToList();
            // Seven methods carry patches owned by the plug-in's GUID alone, and one carries a
            // patch owned by the separate ".tooltip" owner; every patched method in the process
            // holds exactly one prefix or postfix.
            Assert.Equal(7, yamalar.Count(y => y.Owners.SequenceEqual(new[] { BackpackPlugin.ModGUID })));
            Assert.Single(yamalar, y => y.Owners.SequenceEqual(new[] { BackpackPlugin.ModGUID + ".tooltip" }));
            Assert.All(yamalar, y => Assert.Equal(1, y.Prefixes.Count + y.Postfixes.Count));
        }

        [Fact]
        public void Alti_canta_kendi_verisi_ve_tarifiyle_kaydedilir_pelerin_degismez()
        {
            for (int sv = 1; sv <= 6; sv++)
            {
                var prefab = oyun.ObjectDB.GetItemPrefab("QuaveMex_Lv" + sv);
                Assert.Same(prefab, oyun.ZNetScene.GetPrefab("QuaveMex_Lv" + sv));
                var veri = prefab.GetComponent<ItemDrop>().m_itemData;
                Assert.Same(prefab, veri.m_dropPrefab);
                var ortak = veri.m_shared;
                Assert.Equal("$dorvovik_bp_" + sv, ortak.m_name);
                Assert.Equal(BackpackPlugin.Cantalar[sv - 1].Aciklama, ortak.m_description);
                Assert.Equal((ItemDrop.ItemData.ItemType.Misc, 5, 1), (ortak.m_itemType, ortak.m_maxQuality, ortak.m_maxStackSize));
                // Weight grows by half a kilogram per level: 2.5 for Lv1 up to 5 for Lv6.
                Assert.Equal(2f + sv * 0.5f, ortak.m_weight);
                Assert.Equal(BackpackPlugin.Cantalar[sv - 1].TemelDayaniklilik, ortak.m_maxDurability);
                Assert.Equal(64, Assert.Single(ortak.m_icons).texture.width);
                Assert.Equal(BackpackPlugin.Cantalar[sv - 1].TurkceAd, Localization.instance.Localize(ortak.m_name));
                var tarif = Assert.Single(oyun.ObjectDB.m_recipes, r => r.m_item == prefab.GetComponent<ItemDrop>());
                Assert.Equal(BackpackPlugin.Cantalar[sv - 1].UretimIstasyonu, tarif.m_craftingStation.name);
                Assert.Equal(BackpackPlugin.Cantalar[sv - 1].IstasyonSeviyesi, tarif.m_minStationLevel);
            }
            // Each requirement is (item, amount at quality 1, amount per extra quality), taken
            // from the Lv2 recipe.
            var lv2 = oyun.ObjectDB.m_recipes.Find(r => r.name == "Recipe_QuaveMex_Lv2").m_resources;
            Assert.Equal(new[] { ("DeerHide", 10, 5), ("TrollHide", 4, 2), ("BoneFragments", 10, 2) },
                lv2.Select(r => (r.m_resItem.name, r.m_amount, r.m_amountPerLevel)));
            // Registering the backpacks must leave the cape's own shared data untouched: its name,
            // its Shoulder type and its single quality.
            var pelerin = oyun.ObjectDB.GetItemPrefab("CapeDeerHide").GetComponent<ItemDrop>().m_itemData;
            Assert.Equal(("$item_capedeerhide", ItemDrop.ItemData.ItemType.Shoulder, 1), (pelerin.m_shared.m_name, pelerin.m_shared.m_itemType, pelerin.m_shared.m_maxQuality));
        }

        [Fact]
        public void Ikinci_Awake_kopya_eklemez()
        {
            int esya = oyun.ObjectDB.m_items.Count, tarif = oyun.ObjectDB.m_recipes.Count, prefab = oyun.ZNetScene.m_prefabs.Count;

            // Calls the private Awake again by reflection; the counts taken before must not
            // change, so registering twice adds no item, recipe or prefab.
            AccessTools.Method(typeof(ObjectDB), "Awake").Invoke(oyun.ObjectDB, null);

            Assert.Equal((esya, tarif, prefab), (oyun.ObjectDB.m_items.Count, oyun.ObjectDB.m_recipes.Count, oyun.ZNetScene.m_prefabs.Count));
        }

        private ObjectDB YeniObjectDB(string eksikEsya)
        {
            var nesne = new GameObject("_ObjectDB2");
            // The object is kept inactive so that Awake does not run on AddComponent while m_items
            // is still empty; SetActive(true) below runs it once the list is filled.
            nesne.SetActive(false);
            var odb = nesne.AddComponent<ObjectDB>();
            odb.m_items.AddRange(Oyun.Malzemeler.Concat(Oyun.Donanim).Where(a => a != eksikEsya).Select(a => oyun.ObjectDB.GetItemPrefab(a)));
            nesne.SetActive(true);
            return odb;
        }

        [Fact]
        public void Bilinmeyen_malzeme_tariften_cikar()
        {
            var odb = YeniObjectDB("Root");

            var lv4 = odb.m_recipes.Find(r => r.name == "Recipe_QuaveMex_Lv4");
            // Without Root in ObjectDB, the Lv4 recipe keeps only its known ingredients, in their
            // order.
            Assert.Equal(new[] { "Iron", "DeerHide" }, lv4.m_resources.Select(r => r.m_resItem.name));
        }

        [Fact]
        public void Pelerin_yoksa_canta_kaydedilmez()
        {
            var odb = YeniObjectDB("CapeDeerHide");

            Assert.Null(odb.GetItemPrefab("QuaveMex_Lv1"));
            Assert.Empty(odb.m_recipes);
        }
    }
}

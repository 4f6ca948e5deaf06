/*
 * Checks what an equipped bag shows and does once a frame is run with Kare: the model on the spine
 * bone, wear while moving, the level that other players read from the ZDO, and the Mod Aktif
 * setting switching the plug-in off and on. A last test checks the drawn icon and that it is kept
 * between starts.
 */
using System.Linq;
using Dorvovik_Core;
using UnityEngine;
using Xunit;

namespace QuaveMex.Tests
{
    /// <summary>The model on the back, wear while moving, the other player's view, the setting, the icon.</summary>
    public class SirtTestleri
    {
        private readonly Oyun oyun = Oyun.Baslat(typeof(BackpackPlugin).Assembly);

        private Color OyunRengi(string prefabAdi) =>
            oyun.ObjectDB.GetItemPrefab(prefabAdi).GetComponentInChildren<MeshRenderer>(true).sharedMaterial.color;

        [Fact]
        public void Sirt_modeli_ilk_karede_omurgaya_kurulur_kademe_degisince_yenilenir_cikinca_kalkar()
        {
            oyun.Ver("QuaveMex_Lv4", 1);
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Kullan("QuaveMex_Lv4");
            // Equipping alone builds no model; the model appears on the next frame.
            Assert.Null(Oyun.SirtModeli(oyun.Oyuncu));

            oyun.Kare(0.02f, 0f);

            var model = Oyun.SirtModeli(oyun.Oyuncu);
            Assert.Equal(("QuaveMex3D_Lv4", "Spine1"), (model.name, model.parent.name));
            Assert.Equal(100f, model.localScale.y, 3);
            Assert.Empty(model.GetComponentsInChildren<Collider>(true));
            Assert.Empty(model.GetComponentsInChildren<Light>(true));
            var parcalar = Enumerable.Range(0, model.childCount).Select(model.GetChild).ToList();
            Assert.Equal(2, parcalar.Count(p => p.name == "attach(Clone)"));
            // The first part takes the ShieldWood colour blended 70% toward the level-4 colour.
            Assert.Equal(Color.Lerp(OyunRengi("ShieldWood"), BackpackAssets.SeviyeRengi(4), 0.7f), parcalar[0].GetComponent<Renderer>().material.color);
            Assert.Contains(parcalar, p => p.GetComponent<Renderer>()?.material.color.Equals(BackpackAssets.SeviyeMetalRengi(4)) == true);
            Assert.Contains(parcalar, p => p.GetComponent<Renderer>()?.material.color.Equals(OyunRengi("Club")) == true);

            oyun.Kullan("QuaveMex_Lv1");
            oyun.Kare(0.02f, 0f);
            // Unity's == on a destroyed object is true, so this shows that the Lv4 model was
            // destroyed when the level changed.
            Assert.True(model == null);
            Assert.Equal("QuaveMex3D_Lv1", Oyun.SirtModeli(oyun.Oyuncu).name);

            oyun.Kullan("QuaveMex_Lv1");
            oyun.Kare(0.02f, 0f);
            Assert.Null(Oyun.SirtModeli(oyun.Oyuncu));
        }

        [Fact]
        public void Omurga_kemigi_yoksa_model_oyuncunun_kendisine_takilir()
        {
            // With the Visual child gone there is no spine bone, so the model is parented to the
            // player itself.
            UnityEngine.Object.Destroy(oyun.Oyuncu.transform.Find("Visual").gameObject);
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Kullan("QuaveMex_Lv1");

            oyun.Kare(0.02f, 0f);

            Assert.Same(oyun.Oyuncu.transform, Oyun.SirtModeli(oyun.Oyuncu).parent);
        }

        [Fact]
        public void Hareket_dayanikliligi_asindirir_durmak_asindirmaz_sifirin_altina_inmez()
        {
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Kullan("QuaveMex_Lv1");
            var canta = oyun.Bul("QuaveMex_Lv1");

            oyun.Kare(60f, 5f);
            // A moving frame of Kare(60f, 5f) takes 3 off the full 300, and the same frame at rest
            // takes nothing.
            Assert.Equal(297f, canta.m_durability, 3);
            oyun.Kare(60f, 0f);
            Assert.Equal(297f, canta.m_durability, 3);

            canta.m_durability = 1f;
            oyun.Kare(60f, 5f);
            Assert.Equal(0f, canta.m_durability);
        }

        [Fact]
        public void Diger_oyuncu_kademeyi_ZDO_dan_okuyup_ayni_modeli_takar()
        {
            var zdo = oyun.Oyuncu.GetComponent<ZNetView>().GetZDO();
            oyun.Ver("QuaveMex_Lv2", 1);
            oyun.Ver("QuaveMex_Lv5", 1);

            oyun.Kullan("QuaveMex_Lv2");
            oyun.Kare(0.02f, 0f);
            var ilk = Oyun.SirtModeli(oyun.Uzak);
            // The level is written as the Dorvovik_CantaSv int of the player's ZDO, and oyun.Uzak
            // builds the matching model from it.
            Assert.Equal((2, "QuaveMex3D_Lv2", "Spine1"), (zdo.GetInt("Dorvovik_CantaSv"), ilk.name, ilk.parent.name));

            oyun.Kullan("QuaveMex_Lv5");
            oyun.Kare(0.02f, 0f);
            Assert.True(ilk == null);
            Assert.Equal((5, "QuaveMex3D_Lv5"), (zdo.GetInt("Dorvovik_CantaSv"), Oyun.SirtModeli(oyun.Uzak).name));

            oyun.Kullan("QuaveMex_Lv5");
            oyun.Kare(0.02f, 0f);
            Assert.Equal(0, zdo.GetInt("Dorvovik_CantaSv"));
            Assert.Null(Oyun.SirtModeli(oyun.Uzak));
        }

        [Fact]
        public void Mod_kapaliyken_oyunun_kendi_kodu_calisir_acilinca_eklenti_doner()
        {
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Kullan("QuaveMex_Lv1");
            try
            {
                // The setting stays off for the try block; finally turns it back on even when an
                // assertion fails, so it does not stay off.
                CorePlugin.AyarDegistir("Mod Aktif", false);

                oyun.Kare(0.02f, 0f);
                oyun.Kullan("QuaveMex_Lv1");
                oyun.Ver("LeatherScraps", 10);
                oyun.Ver("DeerHide", 4);
                oyun.Uret("QuaveMex_Lv1");

                Assert.Null(Oyun.SirtModeli(oyun.Oyuncu));
                // With the plug-in off, using the bag goes to the game's UseItem, which toggles
                // only Shoulder gear, so the bag stays on.
                Assert.True(oyun.Bul("QuaveMex_Lv1").m_equipped);
                Assert.Equal(0, oyun.Gui.m_craftEffects.m_oynatmaSayisi);
                // Crafting goes to the game's DoCrafting as well, which makes a second Lv1 and
                // plays no craft effect.
                Assert.Equal(2, oyun.Oyuncu.GetInventory().GetAllItems().Count(i => i.m_dropPrefab.name == "QuaveMex_Lv1"));
                Assert.Equal(300f, oyun.Oyuncu.GetMaxCarryWeight());
                Assert.StartsWith("$dorvovik_bp_1\n", ItemDrop.ItemData.GetTooltip(oyun.Bul("QuaveMex_Lv1"), 1));
            }
            finally
            {
                CorePlugin.AyarDegistir("Mod Aktif", true);
            }
            oyun.Kare(0.02f, 0f);
            // Once the setting is back on, the next frame builds the model again, and Lv1 at
            // quality 1 adds 8 cells at 10 kg, so 300 + 80 = 380.
            Assert.Equal((380f, "QuaveMex3D_Lv1"), (oyun.Oyuncu.GetMaxCarryWeight(), Oyun.SirtModeli(oyun.Oyuncu).name));
        }

        [Fact]
        public void Ikon_kademenin_renginde_rulo_ve_kurkle_cizilir_ve_saklanir()
        {
            // Reads the first icon texture of each level; kumas and kurk are the colours that the
            // assertions below look for.
            Texture2D Doku(int sv) => oyun.ObjectDB.GetItemPrefab("QuaveMex_Lv" + sv).GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0].texture;
            var kumas = new Color(0.55f, 0.5f, 0.34f, 1f);
            var kurk = new Color(0.82f, 0.84f, 0.88f, 1f);

            Assert.Equal((64, 64), (Doku(1).width, Doku(1).height));
            Assert.Equal(new Color(0f, 0f, 0f, 0f), Doku(1).GetPixel(5, 60));
            Assert.Equal(BackpackAssets.SeviyeRengi(1), Doku(1).GetPixel(18, 30));
            // Among levels 1 to 3, the kumas colour shows at (30, 6) only for Lv2 and at (30, 50)
            // only for Lv3.
            Assert.Equal((false, false), (Doku(1).GetPixel(30, 6).Equals(kumas), Doku(1).GetPixel(30, 50).Equals(kumas)));
            Assert.Equal((true, false), (Doku(2).GetPixel(30, 6).Equals(kumas), Doku(2).GetPixel(30, 50).Equals(kumas)));
            Assert.Equal((false, true), (Doku(3).GetPixel(30, 6).Equals(kumas), Doku(3).GetPixel(30, 50).Equals(kumas)));
            Assert.Equal((false, true), (Doku(4).GetPixel(30, 34).Equals(kurk), Doku(5).GetPixel(30, 34).Equals(kurk)));

            var ikon = oyun.ObjectDB.GetItemPrefab("QuaveMex_Lv3").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0];
            // A second start hands out the same Sprite object, so the icon is drawn once and then
            // kept.
            var ikinci = Oyun.Baslat(typeof(BackpackPlugin).Assembly);
            Assert.Same(ikon, ikinci.ObjectDB.GetItemPrefab("QuaveMex_Lv3").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0]);
        }
    }
}

/*
 * Drives the started game through its helpers to check the backpack's gameplay: crafting and
 * upgrading, putting a bag on and off, the extra rows and panel offset, the carry weight, the
 * tooltip and reloading. The asserted numbers fit one pattern: level N adds N rows of 8 cells, the
 * panel's bottom offset is 20 minus 70 per extra row, and the carry bonus is the cell count times
 * the per-cell weight for the quality. Items and characters that are not backpacks are expected to
 * reach the game's own code.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace QuaveMex.Tests
{
    /// <summary>Crafting, upgrading and wearing a backpack, the grid, the weight, the tooltip, logging in again.</summary>
    public class IsTestleri
    {
        private readonly Oyun oyun = Oyun.Baslat(typeof(BackpackPlugin).Assembly);

        private Inventory Envanter => oyun.Oyuncu.GetInventory();

        private int Say(string prefabAdi) => Envanter.GetAllItems().Where(i => i.m_dropPrefab.name == prefabAdi).Sum(i => i.m_stack);

        [Fact]
        public void Uretim_yeni_canta_yapar_ve_listedeki_malzemeyi_harcar()
        {
            oyun.Ver("LeatherScraps", 12);
            oyun.Ver("DeerHide", 5);

            oyun.Uret("QuaveMex_Lv1");

            var canta = oyun.Bul("QuaveMex_Lv1");
            // A new bag is quality 1 with full durability, which is 300 for Lv1.
            Assert.Equal((1, 300f), (canta.m_quality, canta.m_durability));
            // 12 LeatherScraps and 5 DeerHide go down to 2 and 1, so the Lv1 recipe costs 10 and
            // 4.
            Assert.Equal((2, 1), (Say("LeatherScraps"), Say("DeerHide")));
            // One craft effect and one panel rebuild show that the plug-in's crafting ran, since
            // the game's DoCrafting plays no effect.
            Assert.Equal((1, 1), (oyun.Gui.m_craftEffects.m_oynatmaSayisi, oyun.Gui.m_panelYenileme));
        }

        [Fact]
        public void Uretim_malzeme_ya_da_bos_yer_yoksa_hicbir_sey_harcamaz()
        {
            oyun.Ver("LeatherScraps", 10);
            oyun.Ver("DeerHide", 3);
            // 3 DeerHide is one short of the 4 that the recipe needs, so nothing is made.
            oyun.Uret("QuaveMex_Lv1");
            Assert.Null(oyun.Bul("QuaveMex_Lv1"));

            oyun.Ver("DeerHide", 1);
            // The Tankards take the remaining cells, so the craft now fails for want of space and
            // shows the message asserted below.
            oyun.Ver("Tankard", 29);
            oyun.Uret("QuaveMex_Lv1");

            Assert.Null(oyun.Bul("QuaveMex_Lv1"));
            Assert.Equal("Envanterde bos yer yok!", Assert.Single(oyun.Oyuncu.m_mesajlar));
            Assert.Equal((10, 4, 0), (Say("LeatherScraps"), Say("DeerHide"), oyun.Gui.m_craftEffects.m_oynatmaSayisi));
        }

        [Fact]
        public void Baska_tarif_oyunun_kendi_uretimine_gider()
        {
            oyun.Ver("DeerHide", 4);

            oyun.Uret("CapeDeerHide");

            Assert.NotNull(oyun.Bul("CapeDeerHide"));
            // The game's DoCrafting spends the cape's 4 DeerHide and plays no craft effect.
            Assert.Equal((0, 0), (Say("DeerHide"), oyun.Gui.m_craftEffects.m_oynatmaSayisi));
        }

        [Fact]
        public void Yukseltme_kaliteyi_artirir_dayanikliligi_doldurur_seviye_basi_malzemeyi_harcar()
        {
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Bul("QuaveMex_Lv1").m_durability = 10f;
            oyun.Ver("LeatherScraps", 6);
            oyun.Ver("DeerHide", 2);

            oyun.Yukselt("QuaveMex_Lv1");

            var canta = oyun.Bul("QuaveMex_Lv1");
            // A durability set low to 10 is filled up to 450, the maximum at quality 2.
            Assert.Equal((2, 450f), (canta.m_quality, canta.m_durability));
            // One level up costs 5 LeatherScraps and 2 DeerHide, so 6 and 2 leave 1 and 0.
            Assert.Equal((1, 0), (Say("LeatherScraps"), Say("DeerHide")));
        }

        [Fact]
        public void Yukseltme_miktari_olmayan_malzeme_seviye_basi_iki_tutar()
        {
            oyun.Ver("QuaveMex_Lv2", 1);
            oyun.Ver("DeerHide", 5);
            oyun.Ver("TrollHide", 2);
            oyun.Ver("BoneFragments", 3);

            oyun.Yukselt("QuaveMex_Lv2");

            // BoneFragments, listed as 10 at quality 1 and 2 per level, costs 2 for the step to
            // quality 2 and leaves 1 of 3.
            Assert.Equal((2, 1), (oyun.Bul("QuaveMex_Lv2").m_quality, Say("BoneFragments")));
        }

        [Fact]
        public void Kusanma_takar_ikinci_canta_ilkini_cikarir_takili_olan_cikar()
        {
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Ver("QuaveMex_Lv2", 1);

            oyun.Kullan("QuaveMex_Lv1");
            Assert.True(oyun.Bul("QuaveMex_Lv1").m_equipped);
            Assert.Equal("equip_hip", oyun.Oyuncu.GetComponent<ZSyncAnimation>().m_sonTetik);

            oyun.Kullan("QuaveMex_Lv2");
            Assert.Equal((false, true), (oyun.Bul("QuaveMex_Lv1").m_equipped, oyun.Bul("QuaveMex_Lv2").m_equipped));

            oyun.Kullan("QuaveMex_Lv2");
            Assert.False(oyun.Bul("QuaveMex_Lv2").m_equipped);
        }

        [Fact]
        public void Ek_satirda_esya_varken_canta_cikmaz()
        {
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Kullan("QuaveMex_Lv1");
            oyun.Ver("Tankard", 1);
            // Row 4 is the first extra row of Lv1, because the base rows are 0 to 3.
            oyun.Tasi("Tankard", 0, 4);

            oyun.Kullan("QuaveMex_Lv1");

            Assert.True(oyun.Bul("QuaveMex_Lv1").m_equipped);
            Assert.Equal("Cantayi cikarmak icin once ek satirlardaki esyalari bosaltin!", Assert.Single(oyun.Oyuncu.m_mesajlar));
        }

        [Fact]
        public void Ek_satirdaki_esyaya_yer_birakmayan_cantaya_gecilmez()
        {
            oyun.Ver("QuaveMex_Lv6", 1);
            oyun.Ver("QuaveMex_Lv1", 1);
            oyun.Ver("QuaveMex_Lv4", 1);
            oyun.Kullan("QuaveMex_Lv6");
            oyun.Ver("Tankard", 1);
            // Row 7 lies inside Lv6's 10 rows and Lv4's 8 rows, but outside Lv1's 5 rows, so only
            // the switch to Lv4 is allowed.
            oyun.Tasi("Tankard", 0, 7);

            oyun.Kullan("QuaveMex_Lv1");
            Assert.Equal((true, false, 10), (oyun.Bul("QuaveMex_Lv6").m_equipped, oyun.Bul("QuaveMex_Lv1").m_equipped, Envanter.GetHeight()));
            Assert.Equal("Cantayi cikarmak icin once ek satirlardaki esyalari bosaltin!", Assert.Single(oyun.Oyuncu.m_mesajlar));

            oyun.Kullan("QuaveMex_Lv4");
            Assert.Equal((true, 8), (oyun.Bul("QuaveMex_Lv4").m_equipped, Envanter.GetHeight()));
        }

        [Fact]
        public void Canta_envanterden_gidince_esyali_ek_satirlar_bosalana_dek_kalir()
        {
            oyun.Ver("QuaveMex_Lv2", 1);
            oyun.Kullan("QuaveMex_Lv2");
            oyun.Ver("Tankard", 1);
            oyun.Tasi("Tankard", 0, 5);

            // Removes the bag without unequipping it; the Tankard in row 5 keeps both extra rows,
            // and the panel offset stays at 20 - 2 * 70 = -120.
            Envanter.RemoveItem("$dorvovik_bp_2", 1);
            oyun.Kare(0.02f, 0f);
            Assert.Equal((6, 6, -120f), (Envanter.GetHeight(), oyun.Gui.m_playerGrid.m_height, oyun.Gui.m_player.offsetMin.y));

            // Once the Tankard is back in a base cell, the next frame shrinks the grid to 4 rows
            // and the offset to 20.
            oyun.Tasi("Tankard", 7, 0);
            oyun.Kare(0.02f, 0f);
            Assert.Equal((4, 4, 20f), (Envanter.GetHeight(), oyun.Gui.m_playerGrid.m_height, oyun.Gui.m_player.offsetMin.y));
        }

        [Fact]
        public void Diger_esya_ve_diger_karakter_oyunun_kendi_kullanimina_gider()
        {
            oyun.Ver("CapeDeerHide", 1);
            oyun.Ver("QuaveMex_Lv1", 1);

            oyun.Kullan("CapeDeerHide");
            // A bag used by the other character rather than the local player must not be put on,
            // and it sends no trigger.
            oyun.Uzak.UseItem(Envanter, oyun.Bul("QuaveMex_Lv1"), true);

            Assert.Equal((true, false), (oyun.Bul("CapeDeerHide").m_equipped, oyun.Bul("QuaveMex_Lv1").m_equipped));
            Assert.Null(oyun.Oyuncu.GetComponent<ZSyncAnimation>().m_sonTetik);
        }

        [Fact]
        public void Izgara_ve_panel_takili_cantanin_satirlari_kadar_buyur_cikinca_doner()
        {
            oyun.Ver("QuaveMex_Lv6", 1);

            oyun.Kullan("QuaveMex_Lv6");
            // Lv6 adds 6 rows, giving a height of 10 and an offset of 20 - 6 * 70 = -400.
            Assert.Equal((10, 10, -400f), (Envanter.GetHeight(), oyun.Gui.m_playerGrid.m_height, oyun.Gui.m_player.offsetMin.y));

            oyun.Kullan("QuaveMex_Lv6");
            Assert.Equal((4, 4, 20f), (Envanter.GetHeight(), oyun.Gui.m_playerGrid.m_height, oyun.Gui.m_player.offsetMin.y));
        }

        [Fact]
        public void Her_karede_panel_yeniden_yerlesir_dar_aralik_70_sayilir()
        {
            oyun.Ver("QuaveMex_Lv2", 1);
            oyun.Kullan("QuaveMex_Lv2");
            // A narrow element space of 10 still counts as 70 per row, so the frame resets the
            // zeroed offset to 20 - 2 * 70 = -100.
            oyun.Gui.m_playerGrid.m_elementSpace = 10f;
            oyun.Gui.m_player.offsetMin = new Vector2(0f, 0f);

            oyun.Kare(0.02f, 0f);

            Assert.Equal(20f - 2 * 70f, oyun.Gui.m_player.offsetMin.y);
        }

        [Fact]
        public void Tasima_kapasitesi_takili_cantanin_kutulari_ve_kalitesiyle_artar()
        {
            oyun.Ver("QuaveMex_Lv3", 1);
            oyun.Bul("QuaveMex_Lv3").m_quality = 2;
            Assert.Equal(300f, oyun.Oyuncu.GetMaxCarryWeight());

            oyun.Kullan("QuaveMex_Lv3");

            // Lv3 at quality 2 gives 3 rows of 8, which is 24 cells at 11 kg each, or 264 kg on
            // top of the base 300.
            Assert.Equal(300f + 264f, oyun.Oyuncu.GetMaxCarryWeight());
        }

        [Fact]
        public void Ipucu_turkce_adi_ve_istenen_kalitenin_kapasitesini_gosterir()
        {
            var canta = oyun.ObjectDB.GetItemPrefab("QuaveMex_Lv2").GetComponent<ItemDrop>().m_itemData;
            var pelerin = oyun.ObjectDB.GetItemPrefab("CapeDeerHide").GetComponent<ItemDrop>().m_itemData;

            // The capacity lines use the quality passed in: at quality 3, 16 cells at 13 kg give
            // 208 kg.
            var satirlar = ItemDrop.ItemData.GetTooltip(canta, 3).Split('\n');

            Assert.Equal("2. Sv Deri Sirt Cantasi", satirlar[0]);
            Assert.Equal(new[]
            {
                "<color=orange>Ek Envanter Alani:</color> +2 Satir (16 Kutu)",
                "<color=orange>Kutu Basi Kapasite:</color> +13 kg (Kalite 3/5)",
                "<color=green>Toplam Ek Tasima Gucu:</color> +208 kg",
                "<color=yellow>Kemer ve Pelerin ile ayni anda takilir.</color>"
            }, satirlar.Skip(3));
            Assert.Equal("$item_capedeerhide\n$item_capedeerhide_description", ItemDrop.ItemData.GetTooltip(pelerin, 1));
        }

        [Fact]
        public void Yeniden_giriste_takili_canta_ek_satirlara_yer_acar()
        {
            oyun.Ver("QuaveMex_Lv2", 1);
            oyun.Yeniden();
            Assert.Equal(4, Envanter.GetHeight());

            oyun.Kullan("QuaveMex_Lv2");
            oyun.Ver("Tankard", 1);
            oyun.Tasi("Tankard", 0, 5);
            oyun.Kare(0.02f, 0f);
            oyun.Yeniden();

            // Reloading with Lv2 on brings the height back to 6, so the Tankard keeps row 5, and
            // the next frame restores the Lv2 model.
            Assert.Equal(6, Envanter.GetHeight());
            Assert.Equal(new Vector2i(0, 5), oyun.Bul("Tankard").m_gridPos);
            oyun.Kare(0.02f, 0f);
            Assert.Equal("QuaveMex3D_Lv2", Oyun.SirtModeli(oyun.Oyuncu).name);
        }
    }
}

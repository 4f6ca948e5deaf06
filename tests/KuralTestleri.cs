/*
 * Checks two static rules of the plug-in against fixed inputs: the per-cell carry weight for each
 * quality, and the level read from an item.
 */
using QuaveMex;
using UnityEngine;
using Xunit;

// The game's objects are static singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaveMex.Tests
{
    public class KuralTestleri
    {
        /// <summary>
        /// From quality 1 the weight rises by 1, 2, 3 and 4 kg, giving 10, 11, 13, 16 and 20;
        /// quality 0 falls back to 20.
        /// </summary>
        [Theory]
        [InlineData(1, 10f)]
        [InlineData(2, 11f)]
        [InlineData(3, 13f)]
        [InlineData(4, 16f)]
        [InlineData(5, 20f)]
        [InlineData(0, 20f)]
        public void KutuBasiAgirlik_kaliteye_gore_ve_varsayilan(int kalite, float beklenen)
        {
            Assert.Equal(beklenen, BackpackPlugin.KutuBasiAgirlik(kalite));
        }

        /// <summary>
        /// A QuaveMex_Lv prefab name wins over the shared name, which is read only when no prefab
        /// is set; other names give 0.
        /// </summary>
        [Theory]
        [InlineData("QuaveMex_Lv4", "$item_cape", 4)]
        [InlineData(null, "$dorvovik_bp_3", 3)]
        [InlineData("QuaveMex_LvX", "$dorvovik_bp_X", 0)]
        [InlineData("CapeDeerHide", "$item_cape", 0)]
        public void CantaSeviyesiBul_prefab_adindan_sonra_ortak_addan(string prefab, string ortakAd, int beklenen)
        {
            var item = new ItemDrop.ItemData { m_dropPrefab = prefab == null ? null : new GameObject(prefab) };
            item.m_shared.m_name = ortakAd;
            Assert.Equal(beklenen, BackpackPlugin.CantaSeviyesiBul(item));
        }

        [Fact]
        public void CantaSeviyesiBul_esya_yoksa_sifir()
        {
            Assert.Equal(0, BackpackPlugin.CantaSeviyesiBul(null));
        }
    }
}

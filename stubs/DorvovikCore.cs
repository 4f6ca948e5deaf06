// Replacement for the core mod com.dorvovik.core, which can't be had: it keeps each setting that a
// plug-in registers, so that a settings menu can list and switch it.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Dorvovik_Core
{
    public static class CorePlugin
    {
        public class Ayar
        {
            public string Kategori;
            public string Ad;
            public string Aciklama;
            public ConfigEntry<bool> Deger;
        }

        public static readonly List<Ayar> Ayarlar = new List<Ayar>();

        public static void AyarEkle(string kategori, string ad, string aciklama, ConfigEntry<bool> deger) =>
            Ayarlar.Add(new Ayar { Kategori = kategori, Ad = ad, Aciklama = aciklama, Deger = deger });

        /// <summary>What the menu does when a setting is switched; false when no setting has that name.</summary>
        public static bool AyarDegistir(string ad, bool acik)
        {
            var ayar = Ayarlar.Find(a => a.Ad == ad);
            if (ayar == null) return false;
            ayar.Deger.Value = acik;
            return true;
        }
    }
}

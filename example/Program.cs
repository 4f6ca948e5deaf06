// The example: starts the stand-in game with the plug-in, then plays one command a line from
// standard input and prints what the game would show.
using System;
using System.Globalization;
using System.Linq;
using Dorvovik_Core;
using QuaveMex;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
var oyun = Oyun.Baslat(typeof(BackpackPlugin).Assembly);
Console.WriteLine("Oyun basladi. Komutlar: ver, uret, yukselt, kullan, tasi, kare, durum, ipucu, yeniden, ayar");

string satir;
while ((satir = Console.ReadLine()) != null)
{
    // Dropping empty entries skips blank lines and repeated spaces, so p[0] is always the command
    // word.
    var p = satir.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (p.Length == 0) continue;
    Console.WriteLine("> " + satir);
    int mesajSayisi = oyun.Oyuncu.m_mesajlar.Count;
    bool tamam = true;
    try
    {
        switch (p[0])
        {
            // The count defaults to 1; a non-numeric count throws FormatException, which the catch
            // below turns into the failure message.
            case "ver": tamam = p.Length > 1 && oyun.Ver(p[1], p.Length > 2 ? int.Parse(p[2]) : 1); break;
            case "uret": tamam = p.Length > 1 && oyun.Uret(p[1]); break;
            case "yukselt": tamam = p.Length > 1 && oyun.Yukselt(p[1]); break;
            case "kullan": tamam = p.Length > 1 && oyun.Kullan(p[1]); break;
            case "tasi": tamam = p.Length > 3 && oyun.Tasi(p[1], int.Parse(p[2]), int.Parse(p[3])); break;
            // The frame length defaults to 0.02 seconds and the speed to 0, so a bare "kare" runs
            // one frame with the player standing still.
            case "kare": oyun.Kare(p.Length > 1 ? Sayi(p[1]) : 0.02f, p.Length > 2 ? Sayi(p[2]) : 0f); break;
            case "durum": Durum(); break;
            case "ipucu": tamam = p.Length > 1 && Ipucu(p[1], p.Length > 2 ? int.Parse(p[2]) : 0); break;
            case "yeniden": oyun.Yeniden(); break;
            case "ayar":
                // The last word is the value and every word between the command and it forms the
                // setting's name, so names may contain spaces: "ayar A B acik" switches the
                // setting "A B" on.
                tamam = p.Length > 2 && (p[^1] == "acik" || p[^1] == "kapali")
                    && CorePlugin.AyarDegistir(string.Join(" ", p[1..^1]), p[^1] == "acik");
                break;
            // continue skips both the failure message and the message printout for an unknown
            // command.
            default: Console.WriteLine("Bilinmeyen komut: " + p[0]); continue;
        }
    }
    catch (FormatException)
    {
        tamam = false;
    }
    if (!tamam) Console.WriteLine("Olmadi: bilinmeyen esya, tarif ya da ayar, ya da eksik veya gecersiz deger.");
    foreach (var mesaj in oyun.Oyuncu.m_mesajlar.Skip(mesajSayisi)) Console.WriteLine("Mesaj: " + mesaj);
}

float Sayi(string metin) => float.Parse(metin, CultureInfo.InvariantCulture);

void Durum()
{
    var envanter = oyun.Oyuncu.GetInventory();
    var izgara = oyun.Gui.m_playerGrid;
    Console.WriteLine($"Envanter {envanter.GetWidth()}x{envanter.GetHeight()}, izgara {izgara.m_width}x{izgara.m_height}, panel alt kenari {oyun.Gui.m_player.offsetMin.y}");
    foreach (var i in envanter.GetAllItems())
    {
        Console.WriteLine($"  {Localization.instance.Localize(i.m_shared.m_name)} ({i.m_dropPrefab.name}) x{i.m_stack} [{i.m_gridPos.x},{i.m_gridPos.y}]"
            + $" kalite {i.m_quality}, dayaniklilik {i.m_durability:0.##}{(i.m_equipped ? ", kusanili" : "")}");
    }
    Console.WriteLine($"Tasima kapasitesi: {oyun.Oyuncu.GetMaxCarryWeight()}");
    // Both players are listed so the back model on the local player can be compared with the one
    // another client would see.
    foreach (var (ad, oyuncu) in new[] { ("Oyuncu", oyun.Oyuncu), ("Diger oyuncunun gordugu", oyun.Uzak) })
    {
        var model = Oyun.SirtModeli(oyuncu);
        Console.WriteLine($"{ad}: sirt modeli " + (model == null ? "yok" : $"{model.name} ({model.childCount} parca)"));
    }
}

bool Ipucu(string prefabAdi, int kalite)
{
    // The carried item comes first; otherwise the prefab's own item data is used, so a tooltip can
    // be shown for an item the player doesn't have, and an unknown prefab gives null.
    var item = oyun.Bul(prefabAdi) ?? oyun.ObjectDB.GetItemPrefab(prefabAdi)?.GetComponent<ItemDrop>().m_itemData;
    if (item == null) return false;
    // A quality of 0 or less means the item's own quality.
    Console.WriteLine(Localization.instance.Localize(ItemDrop.ItemData.GetTooltip(item, kalite > 0 ? kalite : item.m_quality)));
    return true;
}

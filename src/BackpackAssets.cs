/*
 * Builds a level-dependent backpack look in two forms: a 3D model hung on a back bone, and a 64×64
 * inventory icon sprite. The model is made of Unity primitives plus stripped copies of the game's
 * own item prefabs. The first call to SirtModeliOlustur loads a set of static materials that every
 * piece helper reads, so the helpers are only called from inside it. SeviyeRengi and
 * SeviyeMetalRengi supply the colours for both the model and the icon. Icons are cached per level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuaveMex
{
    public static class BackpackAssets
    {
        /// <summary>
        /// Maps a level to its built icon. Each level is drawn once and reused, unless its sprite
        /// has since been destroyed.
        /// </summary>
        private static readonly Dictionary<int, Sprite> ikonOnbellek = new Dictionary<int, Sprite>();

        // Sırt modelinin malzemeleri: mümkünse oyunun kendi eşyalarından kopyalanır
        // (Valheim'ın kendi dokularından). Hiçbir el çizimi/özel görsel dosyası yoktur.
        private static Material deriMat;
        private static Material duzDeriMat;
        private static Material koyuDeriMat;
        private static Material matKumasMat;
        private static Material metalMat;
        private static Material kurtKurkMat;
        private static Material loxKurkMat;
        private static Material ahsapMat;
        /// <summary>
        /// Set after the first load whether game materials or fallback colours were used, so later
        /// calls keep whatever that first call produced and never look up the prefabs again.
        /// </summary>
        private static bool dokularYuklendi = false;

        // Valheim'ın kendi eşya prefab'ları zaten yüklü — "ObjectDB.instance.GetItemPrefab"
        // ile bu prefab'lardaki MeshRenderer'ların materyalleri kopyalanır, hiçbir harici dosyaya
        // gerek kalmaz. Oyun henüz hazır değilse uygun renkte yedek materyal kullanılır.
        private static void ValheimMateryalleriniYukle()
        {
            if (dokularYuklendi) return;

            Shader standart = Shader.Find("Standard");
            // Shader.Find returns null when the shader is not present, so "Diffuse" is tried
            // second for the fallback materials.
            if (standart == null) standart = Shader.Find("Diffuse");

            // The fallback material is built only when the lookup returns null. When the lookup
            // succeeds, the copied game material keeps its own colour, and SirtModeliOlustur later
            // blends toward the level colour from that colour.
            deriMat = KatiOyunMateryaliBul("ShieldWood")
                ?? new Material(standart) { color = new Color(0.38f, 0.21f, 0.10f) };
            duzDeriMat = KatiOyunMateryaliBul("Hammer")
                ?? new Material(standart) { color = new Color(0.45f, 0.26f, 0.12f) };
            koyuDeriMat = KatiOyunMateryaliBul("Club")
                ?? new Material(standart) { color = new Color(0.18f, 0.10f, 0.05f) };
            matKumasMat = KatiOyunMateryaliBul("Tankard")
                ?? new Material(standart) { color = new Color(0.46f, 0.41f, 0.28f) };
            kurtKurkMat = KatiOyunMateryaliBul("TrophyWolf")
                ?? new Material(standart) { color = new Color(0.68f, 0.70f, 0.74f) };
            loxKurkMat = KatiOyunMateryaliBul("TrophyLox")
                ?? new Material(standart) { color = new Color(0.35f, 0.22f, 0.12f) };
            metalMat = KatiOyunMateryaliBul("ShieldIronBuckler")
                ?? new Material(standart) { color = new Color(0.58f, 0.62f, 0.66f) };
            ahsapMat = KatiOyunMateryaliBul("Hammer")
                ?? new Material(standart) { color = new Color(0.28f, 0.16f, 0.08f) };

            dokularYuklendi = true;
        }

        private static Material KatiOyunMateryaliBul(string prefabAdi)
        {
            // When no ObjectDB instance exists yet, it reports "not found" so the caller falls
            // back to a plain coloured material.
            if (ObjectDB.instance == null) return null;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabAdi);
            if (prefab == null) return null;
            // Passing true also searches inactive children, so a renderer on a disabled child
            // still counts.
            MeshRenderer rend = prefab.GetComponentInChildren<MeshRenderer>(true);
            if (rend != null && rend.sharedMaterial != null)
                return new Material(rend.sharedMaterial);
            return null;
        }

        /// <summary>Seviyeye göre çanta gövdesinin ana rengi.</summary>
        public static Color SeviyeRengi(int seviye)
        {
            // Levels 1–6 have their own colours. Any other value, such as 0 or 7, gets the default
            // brown.
            switch (seviye)
            {
                case 1: return new Color(0.56f, 0.35f, 0.17f);
                case 2: return new Color(0.42f, 0.23f, 0.11f);
                case 3: return new Color(0.30f, 0.19f, 0.11f);
                case 4: return new Color(0.24f, 0.23f, 0.25f);
                case 5: return new Color(0.52f, 0.56f, 0.62f);
                case 6: return new Color(0.15f, 0.25f, 0.21f);
                // SirtModeliOlustur builds the level-6 geometry for every level outside 1–5 but
                // still uses this default colour for those values.
                default: return new Color(0.42f, 0.25f, 0.13f);
            }
        }

        /// <summary>Tokalar ve metal parçalar için seviyeye göre yardımcı renk.</summary>
        public static Color SeviyeMetalRengi(int seviye)
        {
            switch (seviye)
            {
                case 1: return new Color(0.55f, 0.42f, 0.28f);
                case 2: return new Color(0.68f, 0.52f, 0.30f);
                case 3: return new Color(0.85f, 0.58f, 0.22f);
                case 4: return new Color(0.70f, 0.74f, 0.78f);
                case 5: return new Color(0.92f, 0.96f, 1.00f);
                case 6: return new Color(0.16f, 0.60f, 0.42f);
                default: return Color.gray;
            }
        }

        // ================= SIRT MODELİ =================

        public static GameObject SirtModeliOlustur(int seviye, Transform sirtKemigi)
        {
            ValheimMateryalleriniYukle();

            // The root name carries the level, e.g. level 3 gives "QuaveMex3D_Lv3".
            GameObject kok = new GameObject(string.Format("QuaveMex3D_Lv{0}", seviye));
            // With false, the root keeps the local values set below instead of preserving a world
            // pose.
            kok.transform.SetParent(sirtKemigi, false);

            // Kemiğin dünya ölçeği geri alınır, böylece parçalar gerçek boyutlarıyla görünür.
            Vector3 kemikOlcegi = sirtKemigi.lossyScale;
            // Each axis is inverted separately, e.g. a bone lossyScale of 0.01 gives a local scale
            // of 100, so the child parts measure in world units. Any axis at or below 0.001,
            // including zero or negative, is left at 1 to avoid dividing by it.
            float olcekX = kemikOlcegi.x > 0.001f ? 1f / kemikOlcegi.x : 1f;
            float olcekY = kemikOlcegi.y > 0.001f ? 1f / kemikOlcegi.y : 1f;
            float olcekZ = kemikOlcegi.z > 0.001f ? 1f / kemikOlcegi.z : 1f;
            kok.transform.localScale = new Vector3(olcekX, olcekY, olcekZ);
            // This offset is in the bone's own scaled space, unlike the part offsets, which sit in
            // the root's unscaled space.
            kok.transform.localPosition = new Vector3(0f, 0.0004f, -0.0017f);
            kok.transform.localRotation = Quaternion.Euler(4f, 180f, 0f);

            // Levels below 3, including 0 and negatives, start from duzDeriMat and the rest from
            // deriMat. A fresh copy is made so the per-level tint does not change the shared
            // static material.
            Material anaGovde = new Material(seviye < 3 ? duzDeriMat : deriMat);
            // Moves 70% of the way to the level colour. With the fallback (0.45, 0.26, 0.12) and
            // level 1 (0.56, 0.35, 0.17), this gives about (0.527, 0.323, 0.155).
            anaGovde.color = Color.Lerp(anaGovde.color, SeviyeRengi(seviye), 0.7f);
            Material metal = new Material(metalMat);
            // The metal colour is replaced outright rather than blended.
            metal.color = SeviyeMetalRengi(seviye);

            // A Unity capsule is 1×2×1 units, so this body is 0.38 wide, 0.48 tall and 0.2 deep.
            ParcaEkle(PrimitiveType.Capsule, kok.transform,
                new Vector3(0f, 0.01f, 0.04f), new Vector3(0.38f, 0.24f, 0.2f), anaGovde);
            // Front straps, buckles and shoulder straps are shared by all levels. The level
            // branches below only add extras on top.
            TokaVeKayisEkle(kok.transform, 1.15f, 0.04f, metal);
            OmuzKayislariEkle(kok.transform, 1.14f);

            // Any item prefab that cannot be found is skipped silently by OyunEkipmaniEkle, so a
            // level may show fewer items.
            if (seviye == 1)
            {
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, 0.16f, 0.06f), new Vector3(0.39f, 0.08f, 0.21f), koyuDeriMat);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.05f, 0.14f), new Vector3(0.22f, 0.16f, 0.06f), koyuDeriMat);
                OyunEkipmaniEkle("Tankard", kok.transform,
                    new Vector3(-0.21f, -0.05f, 0.08f), Quaternion.Euler(0f, 0f, 0f), 0.58f);
            }
            else if (seviye == 2)
            {
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, 0.16f, 0.06f), new Vector3(0.39f, 0.08f, 0.21f), koyuDeriMat);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.05f, 0.14f), new Vector3(0.22f, 0.16f, 0.06f), koyuDeriMat);
                GameObject yatak = ParcaEkle(PrimitiveType.Cylinder, kok.transform,
                    new Vector3(0f, -0.24f, 0.05f), new Vector3(0.11f, 0.2f, 0.11f), matKumasMat);
                // A cylinder is 2 units tall along its Y axis. Rolling it 90° on Z lays it along
                // X, so this roll spans 0.4 across.
                yatak.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                // Two thin bands at x ±0.1 wrap the roll, which runs from −0.2 to 0.2.
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(-0.1f, -0.24f, 0.05f), new Vector3(0.025f, 0.12f, 0.12f), koyuDeriMat);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0.1f, -0.24f, 0.05f), new Vector3(0.025f, 0.12f, 0.12f), koyuDeriMat);
                OyunEkipmaniEkle("AxeStone", kok.transform,
                    new Vector3(0.21f, -0.02f, 0.08f), Quaternion.Euler(-90f, 0f, 0f), 0.55f);
            }
            else if (seviye == 3)
            {
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, 0.16f, 0.06f), new Vector3(0.39f, 0.08f, 0.21f), koyuDeriMat);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.05f, 0.14f), new Vector3(0.22f, 0.16f, 0.06f), koyuDeriMat);
                // Level 3 moves the roll from the bottom (y −0.24) to the top (y 0.28) and makes
                // it slightly thicker.
                GameObject yatak = ParcaEkle(PrimitiveType.Cylinder, kok.transform,
                    new Vector3(0f, 0.28f, 0.05f), new Vector3(0.12f, 0.21f, 0.12f), matKumasMat);
                yatak.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(-0.1f, 0.28f, 0.05f), new Vector3(0.025f, 0.13f, 0.13f), koyuDeriMat);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0.1f, 0.28f, 0.05f), new Vector3(0.025f, 0.13f, 0.13f), koyuDeriMat);
                OyunEkipmaniEkle("PickaxeBronze", kok.transform,
                    new Vector3(0.21f, -0.02f, 0.08f), Quaternion.Euler(-90f, 0f, 0f), 0.54f);
                OyunEkipmaniEkle("KnifeFlint", kok.transform,
                    new Vector3(-0.21f, -0.02f, 0.09f), Quaternion.Euler(90f, 0f, 0f), 0.58f);
            }
            else if (seviye == 4)
            {
                // Level 4 replaces the dark leather top band with metal bands at the top and
                // bottom, using the per-level metal colour.
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, 0.16f, 0.07f), new Vector3(0.39f, 0.045f, 0.21f), metal);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.16f, 0.07f), new Vector3(0.39f, 0.045f, 0.21f), metal);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.04f, 0.15f), new Vector3(0.24f, 0.18f, 0.06f), koyuDeriMat);
                ParcaEkle(PrimitiveType.Cylinder, kok.transform,
                    new Vector3(-0.22f, 0.01f, 0.06f), new Vector3(0.11f, 0.2f, 0.11f), matKumasMat);
                OyunEkipmaniEkle("PickaxeIron", kok.transform,
                    new Vector3(0.21f, -0.02f, 0.08f), Quaternion.Euler(-90f, 0f, 0f), 0.55f);
                OyunEkipmaniEkle("Torch", kok.transform,
                    new Vector3(-0.2f, -0.02f, 0.12f), Quaternion.Euler(-90f, 0f, 0f), 0.48f);
            }
            else if (seviye == 5)
            {
                // The fur capsule is turned onto its side the same way as the rolls.
                GameObject kurk = ParcaEkle(PrimitiveType.Capsule, kok.transform,
                    new Vector3(0f, 0.18f, 0.03f), new Vector3(0.18f, 0.23f, 0.18f), kurtKurkMat);
                kurk.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.04f, 0.15f), new Vector3(0.24f, 0.18f, 0.06f), koyuDeriMat);
                GameObject yatak = ParcaEkle(PrimitiveType.Cylinder, kok.transform,
                    new Vector3(0f, 0.28f, 0.05f), new Vector3(0.12f, 0.21f, 0.12f), matKumasMat);
                yatak.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                OyunEkipmaniEkle("PickaxeIron", kok.transform,
                    new Vector3(0.21f, -0.02f, 0.08f), Quaternion.Euler(-90f, 0f, 0f), 0.56f);
                OyunEkipmaniEkle("KnifeSilver", kok.transform,
                    new Vector3(-0.21f, -0.02f, 0.09f), Quaternion.Euler(90f, 0f, 0f), 0.6f);
                OyunEkipmaniEkle("MeadHealthMedium", kok.transform,
                    new Vector3(-0.08f, -0.09f, 0.16f), Quaternion.Euler(0f, 0f, 0f), 0.58f);
            }
            else
            {
                // Reached for level 6 and every value outside 1–5.
                GameObject kurk = ParcaEkle(PrimitiveType.Capsule, kok.transform,
                    new Vector3(0f, 0.18f, 0.03f), new Vector3(0.18f, 0.23f, 0.18f), loxKurkMat);
                kurk.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.16f, 0.07f), new Vector3(0.38f, 0.045f, 0.21f), metal);
                ParcaEkle(PrimitiveType.Cube, kok.transform,
                    new Vector3(0f, -0.04f, 0.15f), new Vector3(0.24f, 0.18f, 0.06f), koyuDeriMat);
                GameObject yatak = ParcaEkle(PrimitiveType.Cylinder, kok.transform,
                    new Vector3(0f, 0.28f, 0.05f), new Vector3(0.12f, 0.21f, 0.12f), matKumasMat);
                yatak.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                GameObject altRulo = ParcaEkle(PrimitiveType.Cylinder, kok.transform,
                    new Vector3(0f, -0.24f, 0.05f), new Vector3(0.1f, 0.19f, 0.1f), koyuDeriMat);
                altRulo.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                OyunEkipmaniEkle("PickaxeBlackMetal", kok.transform,
                    new Vector3(0.22f, -0.02f, 0.08f), Quaternion.Euler(-90f, 0f, 0f), 0.58f);
                OyunEkipmaniEkle("KnifeBlackMetal", kok.transform,
                    new Vector3(-0.21f, -0.02f, 0.09f), Quaternion.Euler(90f, 0f, 0f), 0.62f);
                OyunEkipmaniEkle("MeadHealthMajor", kok.transform,
                    new Vector3(0.08f, -0.09f, 0.16f), Quaternion.Euler(0f, 0f, 0f), 0.62f);
            }

            // The caller owns the returned root. Destroying it removes every primitive and item
            // copy beneath it.
            return kok;
        }

        // Oyundaki gerçek eşyanın ("attach" alt nesnesi varsa o) bir kopyası sırt modeline takılır;
        // fizik, ağ, ışık ve parçacık bileşenleri kopyadan silinir.
        private static void OyunEkipmaniEkle(string prefabAdi, Transform parent, Vector3 pos,
            Quaternion rot, float olcek)
        {
            if (ObjectDB.instance == null) return;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabAdi);
            if (prefab == null) return;

            // Only a direct child named "attach" is looked for. Without one, the whole prefab is
            // copied.
            Transform ek = prefab.transform.Find("attach");
            GameObject kaynak = ek != null ? ek.gameObject : prefab;
            // With false, pos and rot below are read as local to the root.
            GameObject kopya = UnityEngine.Object.Instantiate<GameObject>(kaynak, parent, false);
            kopya.transform.localPosition = pos;
            kopya.transform.localRotation = rot;
            // A uniform scale replaces whatever scale the source had.
            kopya.transform.localScale = Vector3.one * olcek;
            // Activated in case the source object was inactive, which would otherwise leave the
            // copy hidden.
            kopya.SetActive(true);

            // Unity's Destroy takes effect at the end of the frame, so these components still
            // exist on the copy for the rest of the current frame.
            foreach (Collider col in kopya.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.Destroy(col);
            foreach (Rigidbody rb in kopya.GetComponentsInChildren<Rigidbody>(true)) UnityEngine.Object.Destroy(rb);
            foreach (ItemDrop id in kopya.GetComponentsInChildren<ItemDrop>(true)) UnityEngine.Object.Destroy(id);
            foreach (ZNetView zn in kopya.GetComponentsInChildren<ZNetView>(true)) UnityEngine.Object.Destroy(zn);
            foreach (Light isik in kopya.GetComponentsInChildren<Light>(true)) UnityEngine.Object.Destroy(isik);
            foreach (Component bilesen in kopya.GetComponentsInChildren<Component>(true))
            {
                // Matches by exact type name only, so a component class with a different name is
                // not removed by this test.
                if (bilesen != null && bilesen.GetType().Name == "ParticleSystem")
                    UnityEngine.Object.Destroy(bilesen);
            }
        }

        /// <summary>
        /// s stretches the x spacing and strap length. With s = 1.15 and zOfset = 0.04, the straps
        /// sit at x ±0.098, z 0.138 and are 0.345 tall, and the buckles sit at y 0.058, z 0.149,
        /// slightly in front of the straps.
        /// </summary>
        private static void TokaVeKayisEkle(Transform parent, float s, float zOfset, Material metal)
        {
            ParcaEkle(PrimitiveType.Cube, parent,
                new Vector3(-0.085f * s, 0.03f, zOfset + 0.085f * s), new Vector3(0.028f, 0.3f * s, 0.016f), koyuDeriMat);
            ParcaEkle(PrimitiveType.Cube, parent,
                new Vector3(0.085f * s, 0.03f, zOfset + 0.085f * s), new Vector3(0.028f, 0.3f * s, 0.016f), koyuDeriMat);
            ParcaEkle(PrimitiveType.Cube, parent,
                new Vector3(-0.085f * s, 0.05f * s, zOfset + 0.095f * s), new Vector3(0.042f, 0.038f, 0.016f), metal);
            ParcaEkle(PrimitiveType.Cube, parent,
                new Vector3(0.085f * s, 0.05f * s, zOfset + 0.095f * s), new Vector3(0.042f, 0.038f, 0.016f), metal);
        }

        /// <summary>
        /// With s = 1.14, the straps sit at x ±0.12 and are 0.41 tall. At z −0.05 they lie on the
        /// side opposite the front straps. The mirrored ±3° Z tilts splay them symmetrically.
        /// </summary>
        private static void OmuzKayislariEkle(Transform parent, float s)
        {
            GameObject sol = ParcaEkle(PrimitiveType.Cube, parent,
                new Vector3(-0.105f * s, 0.03f, -0.05f), new Vector3(0.036f, 0.36f * s, 0.022f), koyuDeriMat);
            sol.transform.localRotation = Quaternion.Euler(-8f, 0f, -3f);
            GameObject sag = ParcaEkle(PrimitiveType.Cube, parent,
                new Vector3(0.105f * s, 0.03f, -0.05f), new Vector3(0.036f, 0.36f * s, 0.022f), koyuDeriMat);
            sag.transform.localRotation = Quaternion.Euler(-8f, 0f, 3f);
        }

        private static GameObject ParcaEkle(PrimitiveType tip, Transform parent,
            Vector3 pos, Vector3 scale, Material mat)
        {
            // CreatePrimitive adds a collider, which is destroyed so the parts do not collide.
            GameObject obj = GameObject.CreatePrimitive(tip);
            UnityEngine.Object.Destroy(obj.GetComponent<Collider>());
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = pos;
            obj.transform.localScale = scale;
            // The given material object is assigned as is. Pieces in one call that pass the same
            // static material therefore share it, while anaGovde and metal are per-call copies.
            obj.GetComponent<Renderer>().material = mat;
            return obj;
        }

        // ================= ENVANTER İKONU =================

        public static Sprite IkonOlustur(int seviye)
        {
            Sprite onbellekte;
            // The null test also catches a cached sprite that has been destroyed, so that level is
            // redrawn.
            if (ikonOnbellek.TryGetValue(seviye, out onbellekte) && onbellekte != null)
                return onbellekte;

            // Every pixel starts fully transparent, so only the drawn boxes show in the icon.
            int boyut = 64;
            Texture2D tex = new Texture2D(boyut, boyut, TextureFormat.RGBA32, false);
            Color seffaf = new Color(0f, 0f, 0f, 0f);
            for (int y = 0; y < boyut; y++)
                for (int x = 0; x < boyut; x++)
                    tex.SetPixel(x, y, seffaf);

            Color govde = SeviyeRengi(seviye);
            Color koyu = govde * 0.62f;
            // Multiplying a Color scales alpha too, so without this reset the dark shade would be
            // 62% opaque.
            koyu.a = 1f;
            Color acik = Color.Lerp(govde, Color.white, 0.25f);
            Color metal = SeviyeMetalRengi(seviye);
            Color kumas = new Color(0.55f, 0.5f, 0.34f, 1f);
            Color kumasKenar = new Color(0.36f, 0.32f, 0.2f, 1f);

            // Arguments are x, y from the bottom-left, width, height, fill and border. Later boxes
            // overwrite earlier ones, so the order sets what ends up on top. The body covers x
            // 16–45 and y 10–43.
            KutuCiz(tex, 16, 10, 30, 34, govde, koyu);
            // The flap covers rows 34–44 over the top of the body.
            KutuCiz(tex, 15, 34, 32, 11, koyu, acik);
            KutuCiz(tex, 22, 14, 18, 12, koyu, acik);
            KutuCiz(tex, 21, 12, 3, 32, koyu, koyu);
            KutuCiz(tex, 38, 12, 3, 32, koyu, koyu);
            KutuCiz(tex, 20, 28, 5, 4, metal, metal);
            KutuCiz(tex, 37, 28, 5, 4, metal, metal);
            KutuCiz(tex, 29, 37, 5, 5, metal, acik);

            if (seviye != 1)
            {
                // Level 2 puts the roll at rows 4–12, overwriting the body's bottom rows 10–12.
                // Every other level except 1 draws it at rows 46–54, above the flap.
                int ruloY = seviye == 2 ? 4 : 46;
                KutuCiz(tex, 13, ruloY, 36, 9, kumas, kumasKenar);
                KutuCiz(tex, 20, ruloY, 3, 9, koyu, koyu);
                KutuCiz(tex, 39, ruloY, 3, 9, koyu, koyu);
            }
            // From level 3 upward, a vertical bar at x 49–50 and a crossbar at x 44–55, rows
            // 41–43, are added.
            if (seviye > 2)
            {
                KutuCiz(tex, 49, 10, 2, 34, koyu, koyu);
                KutuCiz(tex, 44, 41, 12, 3, metal, acik);
            }
            // Levels 5 and 6 get a pale band across rows 32–36, over the join of body and flap.
            if (seviye > 4)
            {
                KutuCiz(tex, 13, 32, 36, 5, new Color(0.82f, 0.84f, 0.88f, 1f), koyu);
            }

            // Apply uploads the pixels, so the SetPixel changes are not used by the texture until
            // this call.
            tex.Apply();
            // The sprite covers the whole texture, with its pivot at the centre.
            Sprite ikon = Sprite.Create(tex, new Rect(0f, 0f, boyut, boyut), new Vector2(0.5f, 0.5f));
            ikonOnbellek[seviye] = ikon;
            return ikon;
        }

        private static void KutuCiz(Texture2D tex, int x0, int y0, int w, int h, Color ic, Color kenar)
        {
            // A width or height of zero or less draws nothing.
            for (int y = y0; y < y0 + h; y++)
            {
                for (int x = x0; x < x0 + w; x++)
                {
                    // The zero row and column and any coordinate above 63 are skipped.
                    if (x == 0 || y == 0 || x > 63 || y > 63) continue;
                    // The outermost ring of the box gets the border colour. For example, a 3-wide
                    // box has only its middle column filled with ic, and only between its top and
                    // bottom rows.
                    bool kenarMi = x == x0 || x == x0 + w - 1 || y == y0 || y == y0 + h - 1;
                    tex.SetPixel(x, y, kenarMi ? kenar : ic);
                }
            }
        }
    }
}

// Stand-in for the Unity engine (UnityEngine), which this machine lacks. It holds only the members
// that src/ and the stand-in game call, with plain behaviour written from those callers: objects in
// a parent and child tree, Awake when a component wakes up active, Instantiate copying a tree and
// its components' fields, Destroy making an object compare equal to null. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int sonId;
        private readonly int id = ++sonId;
        private string ad = "";
        internal bool yokEdildi;

        public virtual string name { get => ad; set => ad = value; }

        public int GetInstanceID() => id;

        // There is only one scene here, so nothing is unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Takes effect at once: a GameObject leaves its parent, a component leaves its object, and
        /// both then compare equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // A Transform passed on its own is silently ignored, unlike Unity, which refuses it
            // with an error.
            if (obj is GameObject go) go.YokEt();
            else if (obj is Component bilesen && !(bilesen is Transform))
            {
                bilesen.gameObject.bilesenler.Remove(bilesen);
                bilesen.yokEdildi = true;
            }
        }

        /// <summary>
        /// Copies a GameObject and its children. Each component is made anew and gets the public
        /// fields of its original; references inside the copied tree point to the copies, and plain
        /// serializable data such as ItemDrop.ItemData gets its own copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
        {
            var harita = new Dictionary<Object, Object>();
            // Only a GameObject can be copied here: passing a component throws on this cast,
            // unlike Unity, which copies the component's whole object and returns the matching
            // component.
            GameObject kopya = ((GameObject)(Object)original).Kopyala(harita);
            foreach (var cift in harita)
            {
                // Only public fields of each copied component are set, unlike Unity, which also
                // copies private fields marked SerializeField.
                if (cift.Key is Component kaynak && !(kaynak is Transform)) AlanlariKopyala(kaynak, cift.Value, harita);
            }
            kopya.name = original.name + "(Clone)";
            kopya.transform.SetParent(parent, worldPositionStays);
            return (T)(Object)kopya;
        }

        private static void AlanlariKopyala(object kaynak, object hedef, Dictionary<Object, Object> harita)
        {
            for (Type tip = kaynak.GetType(); tip != typeof(Component) && tip != typeof(object); tip = tip.BaseType)
            {
                foreach (var alan in tip.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!alan.IsInitOnly) alan.SetValue(hedef, DegerKopyala(alan.GetValue(kaynak), harita));
                }
            }
        }

        private static object DegerKopyala(object deger, Dictionary<Object, Object> harita)
        {
            switch (deger)
            {
                case null:
                    return null;
                case Object nesne:
                    return harita.TryGetValue(nesne, out var kopyasi) ? kopyasi : nesne;
                case Array dizi:
                    var yeniDizi = (Array)dizi.Clone();
                    for (int i = 0; i < dizi.Length; i++) yeniDizi.SetValue(DegerKopyala(dizi.GetValue(i), harita), i);
                    return yeniDizi;
                case IList liste when deger.GetType().IsGenericType:
                    var yeniListe = (IList)Activator.CreateInstance(deger.GetType());
                    foreach (var eleman in liste) yeniListe.Add(DegerKopyala(eleman, harita));
                    return yeniListe;
            }
            Type tip = deger.GetType();
            if (!tip.IsClass || !tip.IsDefined(typeof(SerializableAttribute), false) || deger is string || deger is Delegate) return deger;
            object kopya = Activator.CreateInstance(tip);
            AlanlariKopyala(deger, kopya, harita);
            return kopya;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aYok = a is null || a.yokEdildi;
            bool bYok = b is null || b.yokEdildi;
            return aYok || bYok ? aYok && bYok : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => id;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> bilesenler = new List<Component>();
        private bool aktif = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            bilesenler.Add(transform);
        }

        public Transform transform { get; }

        public bool activeSelf => aktif;

        public bool activeInHierarchy => aktif && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            aktif = value;
            if (activeInHierarchy) Uyandir();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var bilesen = (Component)Activator.CreateInstance(componentType);
            bilesen.gameObject = this;
            bilesenler.Add(bilesen);
            if (activeInHierarchy) Uyandir();
            return bilesen;
        }

        public T GetComponent<T>() => bilesenler.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var bulunan = new List<T>();
            Topla(bulunan, includeInactive);
            return bulunan.ToArray();
        }

        private void Topla<T>(List<T> bulunan, bool pasifDahil)
        {
            if (!pasifDahil && !activeInHierarchy) return;
            bulunan.AddRange(bilesenler.OfType<T>());
            foreach (var cocuk in transform.cocuklar) cocuk.gameObject.Topla(bulunan, pasifDahil);
        }

        /// <summary>A primitive shape: a renderer to draw it and a collider for physics.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var nesne = new GameObject(type.ToString());
            nesne.AddComponent<MeshRenderer>();
            nesne.AddComponent<Collider>();
            return nesne;
        }

        /// <summary>Runs Awake once on each component of this object and its active children.</summary>
        internal void Uyandir()
        {
            foreach (var bilesen in bilesenler.ToArray()) bilesen.Uyan();
            foreach (var cocuk in transform.cocuklar.ToArray())
            {
                if (cocuk.gameObject.activeSelf) cocuk.gameObject.Uyandir();
            }
        }

        internal GameObject Kopyala(Dictionary<Object, Object> harita)
        {
            var kopya = new GameObject(name) { aktif = aktif };
            harita[this] = kopya;
            harita[transform] = kopya.transform;
            kopya.transform.localPosition = transform.localPosition;
            kopya.transform.localRotation = transform.localRotation;
            kopya.transform.localScale = transform.localScale;
            foreach (var bilesen in bilesenler.Where(b => !(b is Transform)))
            {
                var yeni = (Component)Activator.CreateInstance(bilesen.GetType());
                yeni.gameObject = kopya;
                kopya.bilesenler.Add(yeni);
                harita[bilesen] = yeni;
            }
            foreach (var cocuk in transform.cocuklar)
            {
                cocuk.gameObject.Kopyala(harita).transform.EbeveynAta(kopya.transform);
            }
            return kopya;
        }

        internal void YokEt()
        {
            transform.EbeveynAta(null);
            Isaretle();
        }

        private void Isaretle()
        {
            yokEdildi = true;
            foreach (var bilesen in bilesenler) bilesen.yokEdildi = true;
            foreach (var cocuk in transform.cocuklar) cocuk.gameObject.Isaretle();
        }
    }

    public class Component : Object
    {
        private bool uyandi;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void Uyan()
        {
            if (uyandi) return;
            uyandi = true;
            for (Type tip = GetType(); tip != null; tip = tip.BaseType)
            {
                var awake = tip.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake != null)
                {
                    awake.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> cocuklar = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public int childCount => cocuklar.Count;

        public Transform GetChild(int index) => cocuklar[index];

        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        // Rotations are left out of the world position.
        public Vector3 position => parent is null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);

        /// <summary>The local position, rotation and scale are kept either way.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored, unlike Unity, where true changes the local position,
            // rotation and scale so that the world ones stay the same.
            EbeveynAta(parent);
            if (gameObject.activeInHierarchy) gameObject.Uyandir();
        }

        /// <summary>
        /// Only a direct child's name is matched, unlike Unity, which also takes a slash-separated
        /// path down the tree.
        /// </summary>
        public Transform Find(string n) => cocuklar.FirstOrDefault(c => c.name == n);

        internal void EbeveynAta(Transform yeni)
        {
            parent?.cocuklar.Remove(this);
            parent = yeni;
            yeni?.cocuklar.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Renderer : Component
    {
        public Material sharedMaterial;

        /// <summary>
        /// The getter gives the shared material itself, unlike Unity, which makes a copy for this
        /// renderer on first use.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component { }

    public class Rigidbody : Component { }

    public class Light : Behaviour { }

    public class Shader : Object
    {
        /// <summary>
        /// A new shader is returned for any name, unlike Unity, which gives null for a shader it
        /// can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The object is only constructed and no Awake runs, unlike Unity's CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public enum PrimitiveType { Capsule, Cylinder, Cube }

    public enum TextureFormat { RGBA32 }

    public class Texture2D : Object
    {
        private readonly Color[] pikseller;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pikseller = new Color[width * height];
        }

        public int width { get; }

        public int height { get; }

        public void SetPixel(int x, int y, Color color) => pikseller[y * width + x] = color;

        public Color GetPixel(int x, int y) => pikseller[y * width + x];

        // There is no graphics card to upload the pixels to.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored, unlike Unity, which uses them to cut out and place the
        /// sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public static Color gray => new Color(0.5f, 0.5f, 0.5f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Degrees about Z, then X, then Y.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            float yarim = MathF.PI / 360f;
            float cx = MathF.Cos(x * yarim), sx = MathF.Sin(x * yarim);
            float cy = MathF.Cos(y * yarim), sy = MathF.Sin(y * yarim);
            float cz = MathF.Cos(z * yarim), sz = MathF.Sin(z * yarim);
            return new Quaternion(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz,
                cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static float Max(float a, float b) => Math.Max(a, b);

        public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
    }

    public static class Time
    {
        /// <summary>Set by the stand-in game's frame.</summary>
        public static float deltaTime;
    }
}

// Stand-in for Unity's engine (UnityEngine and UnityEngine.UI): only the members that ContentUI.cs
// and the example host call. Pictures are decoded by StbImageSharp and JSON is done by Newtonsoft.Json.
using System.Collections;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        bool destroyed;

        public static implicit operator bool(Object exists) => exists is not null && !exists.destroyed;

        /// <summary>A copy of the object with its components and children, placed under parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.SetActive(original.activeSelf);
            foreach (var component in original.components)
            {
                copy.Add(component.Clone());
            }
            foreach (Transform child in original.transform)
            {
                Instantiate(child.gameObject, copy.transform);
            }
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>
        /// Only this object is marked destroyed: a GameObject's components and children still test
        /// true, unlike Unity, which destroys them with it.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            obj.destroyed = true;
            (obj as GameObject)?.transform.SetParent(null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        internal T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new() => Add(new T());

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        /// <summary>Looks on the object itself first, then through its children in order.</summary>
        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.Cast<Transform>().Select(child => child.gameObject.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Decodes PNG or JPEG bytes and takes the picture's size; false when they are no picture.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public enum SpriteMeshType { FullRect }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        /// <summary>
        /// Pivot, pixelsPerUnit, extrude and meshType are ignored and only texture and rect are
        /// kept, while Unity uses them to build the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            new Sprite { texture = texture, rect = rect };
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    }

    /// <summary>Writes and reads public fields and [SerializeField] private fields, never properties.</summary>
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(field => field.IsPublic || field.IsDefined(typeof(SerializeField))).ToList<MemberInfo>();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static class Application
    {
        public static string streamingAssetsPath { get; set; }
    }

    public static class Time
    {
        /// <summary>The fixed step, as while FixedUpdate runs.</summary>
        public static float deltaTime => 0.02f;
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Abs(int value) => Math.Abs(value);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>An int from min up to, not including, max.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeField : Attribute { }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        /// <summary>
        /// A plain field: null stays null here, while Unity's Text stores an empty string instead.
        /// </summary>
        public string text;
    }

    public class Image : Component
    {
        public Sprite sprite;
        /// <summary>
        /// Not clamped here, unlike Unity's Image, which keeps fillAmount between 0 and 1.
        /// </summary>
        public float fillAmount;
    }

    public class Button : Component
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);

            public void Invoke() => listeners.ForEach(call => call());
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // Listeners added to one copy never fire from another.
        internal override Component Clone()
        {
            var copy = (Button)base.Clone();
            copy.onClick = new ButtonClickedEvent();
            return copy;
        }
    }
}

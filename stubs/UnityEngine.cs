// Stand-in for the Unity engine (UnityEngine): objects, components, the messages Unity
// sends by name, the hierarchy, RectTransform geometry on a ScreenSpaceOverlay canvas
// (world units are screen pixels, origin bottom-left) and IMGUI, which records what is
// drawn instead of rendering it. Only what src/ calls and what running it needs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool Destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // Unity's null: a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.Destroyed;
            bool bNull = (object)b == null || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal Object Copy() { return (Object)MemberwiseClone(); }

        // No scene is ever unloaded here.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Only a GameObject is destroyed here, at once and without OnDestroy. Unity also destroys
        /// a component passed alone, and it finishes destruction after the current Update loop.
        /// </summary>
        public static void Destroy(Object target)
        {
            var go = target as GameObject;
            if (go == null) return;
            if (go.activeInHierarchy) Messages.Send(go.GetComponentsInChildren<MonoBehaviour>(false), "OnDisable");
            go.transform.SetParent(null, false);
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.Destroyed = true;
                GameObject.All.Remove(t.gameObject);
                foreach (var c in t.gameObject.Components) c.Destroyed = true;
            }
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = original.Clone();
            copy.transform.SetParent(parent, false);
            // Awake goes to every MonoBehaviour of the copy, including those on inactive objects,
            // and no OnEnable follows. Unity sends Awake only on active objects, and OnEnable
            // after it.
            Messages.Send(copy.GetComponentsInChildren<MonoBehaviour>(true), "Awake");
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal List<Component> Components = new List<Component>();
        bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Transform transform { get { return (Transform)Components[0]; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(!Destroyed); } }

        /// <summary>
        /// Only OnDisable is sent here. Unity also sends OnEnable to the behaviours that become
        /// active.
        /// </summary>
        public void SetActive(bool value)
        {
            var enabled = activeInHierarchy && !value ? GetComponentsInChildren<MonoBehaviour>(false) : new MonoBehaviour[0];
            _active = value;
            Messages.Send(enabled, "OnDisable");
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            // Awake follows even on an inactive object, with no OnEnable. Unity waits until the
            // object is active.
            Messages.Send(new[] { component as MonoBehaviour }, "Awake");
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
        }

        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        // Depth first, this object first, as Unity orders them.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.Components.OfType<T>());
            foreach (var child in t.Children) Collect(child, includeInactive, found);
        }

        // Components are copied field by field, as Unity copies what it serializes.
        internal GameObject Clone()
        {
            // MemberwiseClone shares lists and arrays with the original and keeps references that
            // point into the original hierarchy. Unity's Instantiate gives copies of serialized
            // collections and points references within the cloned hierarchy at the clones.
            var copy = (GameObject)Copy();
            copy.Components = new List<Component>();
            All.Add(copy);
            foreach (var component in Components)
            {
                var c = (Component)component.Copy();
                c.gameObject = copy;
                c.OnCloned();
                copy.Components.Add(c);
            }
            foreach (var child in transform.Children) child.gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        internal virtual void OnCloned() { }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only stores the flag here. Unity sends OnEnable or OnDisable when it
        /// changes on an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    // The messages Unity sends by name, to private methods too.
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> Cache = new Dictionary<string, MethodInfo>();

        internal static void Send(IEnumerable<MonoBehaviour> targets, string message)
        {
            foreach (var target in targets.ToList())
            {
                if (target == null) continue;
                var method = Find(target.GetType(), message);
                try { if (method != null) method.Invoke(target, null); }
                catch (TargetInvocationException e) { Console.Error.WriteLine("[Unity] " + target.GetType().Name + "." + message + ": " + e.InnerException); }
            }
        }

        static MethodInfo Find(Type type, string message)
        {
            string key = type.FullName + ":" + message;
            MethodInfo method;
            if (Cache.TryGetValue(key, out method)) return method;
            for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Cache[key] = method;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }
        public Transform root { get { return parent == null ? this : parent.root; } }
        public int childCount { get { return Children.Count; } }
        public Vector3 localScale { get; set; } = Vector3.one;

        // A plain Transform adds no offset of its own.
        public virtual Vector3 position { get { return parent == null ? Vector3.zero : parent.position; } }

        internal override void OnCloned()
        {
            Children = new List<Transform>();
            parent = null;
        }

        public Transform GetChild(int index) { return Children[index]; }
        public int GetSiblingIndex() { return parent == null ? 0 : parent.Children.IndexOf(this); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.Children.Remove(this);
            parent.Children.Insert(Math.Min(Math.Max(index, 0), parent.Children.Count), this);
        }

        /// <summary>
        /// worldPositionStays is ignored here; Unity keeps the world position when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent != null) parent.Children.Remove(this);
            parent = newParent;
            if (newParent != null) newParent.Children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        // The rect around the pivot, in this transform's own units.
        public Rect rect
        {
            get
            {
                Vector2 size = Place().size;
                return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
            }
        }

        public override Vector3 position
        {
            get
            {
                Rect place = Place();
                return place.min + Vector2.Scale(place.size, pivot);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect place = Place();
            corners[0] = new Vector3(place.xMin, place.yMin, 0f);
            corners[1] = new Vector3(place.xMin, place.yMax, 0f);
            corners[2] = new Vector3(place.xMax, place.yMax, 0f);
            corners[3] = new Vector3(place.xMax, place.yMin, 0f);
        }

        // Where this rect stands in world units: a canvas fills the screen, a layout
        // group's child takes its cell, anything else follows its anchors.
        Rect Place()
        {
            var owner = parent as RectTransform;
            if (owner == null)
            {
                // A root canvas fills the screen here whatever its renderMode. In Unity only
                // screen-space canvases do; a world-space canvas keeps its own rect.
                if (GetComponent<Canvas>() != null) return new Rect(0f, 0f, Screen.width, Screen.height);
                return new Rect(anchoredPosition - Vector2.Scale(sizeDelta, pivot), sizeDelta);
            }
            Rect area = owner.Place();
            var grid = owner.GetComponent<UI.GridLayoutGroup>();
            Rect cell;
            if (grid != null && grid.enabled && grid.CellOf(this, area, out cell)) return cell;
            Vector2 low = area.min + Vector2.Scale(anchorMin, area.size);
            Vector2 high = area.min + Vector2.Scale(anchorMax, area.size);
            Vector2 size = high - low + sizeDelta;
            Vector2 pivotAt = low + Vector2.Scale(high - low, pivot) + anchoredPosition;
            return new Rect(pivotAt - Vector2.Scale(size, pivot), size);
        }
    }

    public static class RectTransformUtility
    {
        // Overlay canvases only: world units are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 worldPoint)
        {
            return worldPoint;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera camera)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return new Rect(corners[0], (Vector2)corners[2] - (Vector2)corners[0]).Contains(screenPoint);
        }
    }

    public class Camera : Behaviour { }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1920 by 1080 here; Unity reports the window's size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }

    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum ScaleMode { StretchToFill }
    public enum TextAnchor { MiddleCenter = 4 }
    public enum TextClipping { Overflow, Clip }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
        public void Apply() { }
    }

    public sealed class Font : Object
    {
        // No OS fonts are read here: the font takes the first name asked for.
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size)
        {
            return new Font { name = fontNames[0] };
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// Only alignment, font, size and normal text colour are copied here. Unity's copy
        /// constructor copies the whole style, richText and clipping included.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            font = other.font;
            fontSize = other.fontSize;
            normal.textColor = other.normal.textColor;
        }

        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public struct DrawnLabel
    {
        public string Text;
        public Rect Rect;
    }

    public static class GUI
    {
        public static int depth { get; set; }
        public static GUISkin skin { get; } = new GUISkin();

        // What the last OnGUI pass drew, in place of pixels.
        public static readonly List<DrawnLabel> Drawn = new List<DrawnLabel>();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Drawn.Add(new DrawnLabel { Text = text, Rect = position });
        }

        /// <summary>
        /// Draws nothing and, unlike GUI.Label here, records nothing; Unity draws the texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend,
            float imageAspect, Color color, float borderWidth, float borderRadius)
        {
        }
    }

    public enum EventType { MouseDown = 0, Repaint = 7, Used = 12 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public int button { get; set; }
        public void Use() { type = EventType.Used; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly bool _valid;
        internal Scene(bool valid) { _valid = valid; }
        public bool IsValid() { return _valid; }
    }
}

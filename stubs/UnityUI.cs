// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems)
// and TextMesh Pro (TMPro): only the members that src/ and the stand-in game call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        // Persistent calls are what a scene holds (target and method name); runtime
        // listeners come from code and are not copied with the object.
        List<KeyValuePair<Object, string>> _persistent = new List<KeyValuePair<Object, string>>();
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public int GetPersistentEventCount() { return _persistent.Count; }
        public string GetPersistentMethodName(int index) { return _persistent[index].Value; }

        internal void AddPersistentListener(Object target, string methodName)
        {
            _persistent.Add(new KeyValuePair<Object, string>(target, methodName));
        }

        internal void CopyPersistentFrom(UnityEvent other)
        {
            _persistent = new List<KeyValuePair<Object, string>>(other._persistent);
        }

        public void Invoke()
        {
            foreach (var call in _persistent)
                call.Key.GetType().GetMethod(call.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(call.Key, null);
            foreach (var listener in _listeners.ToList()) listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic { }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Invokes onClick on every click, unlike Unity's Button, which first checks that it is
        /// active and interactable and that the left button was used.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { onClick.Invoke(); }

        internal override void OnCloned()
        {
            var copy = new ButtonClickedEvent();
            copy.CopyPersistentFrom(onClick);
            onClick = copy;
        }
    }

    public abstract class LayoutGroup : MonoBehaviour { }

    // Fills rows left to right from the top-left corner, active children only.
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }

        internal bool CellOf(RectTransform child, Rect area, out Rect cell)
        {
            cell = default(Rect);
            var placed = transform.Children.Where(c => c.gameObject.activeSelf).ToList();
            int index = placed.IndexOf(child);
            if (index < 0) return false;
            int columns = Math.Max(1, (int)((area.width + spacing.x) / (cellSize.x + spacing.x)));
            float left = area.xMin + (index % columns) * (cellSize.x + spacing.x);
            float top = area.yMax - (index / columns) * (cellSize.y + spacing.y);
            cell = new Rect(left, top - cellSize.y, cellSize.x, cellSize.y);
            return true;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
    }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }
}

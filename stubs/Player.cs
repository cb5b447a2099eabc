// Stand-in for Unity's player loop and input module: what the host drives in place of
// a real frame, mouse and EventSystem. Not a Unity API.
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        public const float FrameTime = 0.1f;

        // One frame: unscaled time forward, Update, then OnGUI with the current event.
        public static void Frame()
        {
            Time.unscaledTime += FrameTime;
            Messages.Send(Behaviours(), "Update");
            GUI.Drawn.Clear();
            if (Event.current == null) Event.current = new Event { type = EventType.Repaint };
            Messages.Send(Behaviours(), "OnGUI");
            Event.current = null;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds / FrameTime); i++) Frame();
        }

        // The hierarchy's tops, in the order they were made; later ones draw on top.
        static GameObject[] Roots()
        {
            return GameObject.All.Where(g => g.transform.parent == null).ToArray();
        }

        static MonoBehaviour[] Behaviours()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
        }

        // The pointer moves to a GUI point (top-left origin), one frame passes, then the
        // left button goes down and up there: the UI on top under the pointer takes the
        // click and IMGUI sees the MouseDown. Returns the object the UI click reached.
        public static GameObject Click(float x, float y)
        {
            Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
            Frame();
            Graphic hit = null;
            foreach (var graphic in Roots().SelectMany(g => g.GetComponentsInChildren<Graphic>(false)))
            {
                if (graphic.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)graphic.transform, Input.mousePosition, null))
                    hit = graphic;
            }
            var handler = hit == null ? null : hit.GetComponentInParent<IPointerClickHandler>();
            if (handler != null) handler.OnPointerClick(new PointerEventData { position = Input.mousePosition });
            Event.current = new Event { type = EventType.MouseDown, button = 0 };
            Frame();
            return hit == null ? null : hit.gameObject;
        }

        // A click on the object itself, as when the pointer is released over it.
        public static void Press(GameObject target)
        {
            var position = RectTransformUtility.WorldToScreenPoint(null, target.transform.position);
            foreach (var handler in target.GetComponents<IPointerClickHandler>())
                handler.OnPointerClick(new PointerEventData { position = position });
        }

        // Press on the object, drag to a screen point, release: when the object is then
        // under the pointer, the click that Unity sends on release follows in the same frame.
        public static void Drag(GameObject target, Vector2 screenPoint)
        {
            var data = new PointerEventData { position = screenPoint };
            foreach (var handler in target.GetComponents<IBeginDragHandler>()) handler.OnBeginDrag(data);
            foreach (var handler in target.GetComponents<IDragHandler>()) handler.OnDrag(data);
            foreach (var handler in target.GetComponents<IEndDragHandler>()) handler.OnEndDrag(data);
            if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform)target.transform, screenPoint, null)) Press(target);
        }

        // The game closes: every object goes. The next start begins a new world.
        public static void Quit()
        {
            foreach (var go in Roots()) Object.Destroy(go);
            Event.current = null;
        }
    }
}

using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FactionUnitSort
{
    /// <summary>
    /// Added to each unit button in the faction row.  Dragging moves the unit in the
    /// faction row to wherever the pointer is, instead of only appending at the right end.
    ///
    ///   drag over the row ............. the unit moves to the position under the pointer
    ///   release ....................... the button's look is restored
    ///   click (no drag) ............... unchanged
    /// </summary>
    internal class UnitDragReorder : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Starting far in the past keeps SuppressClick false at startup, since unscaledTime begins
        /// near 0 and 0 - (-100) is far above 0.3.
        /// </summary>
        internal static float LastDragTime = -100f;

        /// <summary>
        /// Unity fires OnPointerClick on mouse up even after a drag, so clicks within a
        /// short time after dragging are suppressed.
        /// </summary>
        internal static bool SuppressClick
        {
            // Unscaled time keeps the window at 0.3 real seconds under any time scale. E.g. a drag
            // that ends at 12.0 blocks a click at 12.2 but not one at 12.4. The value is static,
            // so a drag on any button blocks clicks on all of them.
            get { return Time.unscaledTime - LastDragTime < 0.3f; }
        }

        private FactionCreatorManager _manager;
        private bool _dragging;
        private Vector3 _originalScale = Vector3.one;
        private readonly Dictionary<Graphic, bool> _raycasts = new Dictionary<Graphic, bool>();

        internal void Init(FactionCreatorManager manager)
        {
            _manager = manager;
        }

        private void Awake()
        {
            // kept so the "lifted unit" visual can be undone no matter how the drag ends
            _originalScale = transform.localScale;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!Plugin.CfgEnabled.Value || !Plugin.CfgDragReorder.Value) return;
            if (_manager == null) return;

            _dragging = true;
            // This is refreshed on start, on each move and on end, so the window counts from the
            // last drag event.
            LastDragTime = Time.unscaledTime;
            // The scale is relative to the scale captured in Awake, so repeated drags never
            // compound.
            transform.localScale = _originalScale * 1.15f;
            SetRaycasts(false);   // the lifted button no longer blocks the pointer
        }

        public void OnDrag(PointerEventData eventData)
        {
            // _dragging stays false when OnBeginDrag bailed on settings or a missing manager, so
            // such a drag moves nothing.
            if (!_dragging || _manager == null) return;

            // from is looked up again on every event because each Move shifts the indices.
            int from = FactionUnits.IndexOfUnit(_manager, GetUnit());
            if (from < 0) return;

            int to = FactionUnits.IndexAtScreenPoint(_manager, eventData.position, eventData.pressEventCamera);
            if (to < 0 || to == from) return;

            if (FactionUnits.Move(_manager, from, to))
            {
                LastDragTime = Time.unscaledTime;
                Plugin.LogInfo("[FactionSort] moved unit from position " + from + " to " + to);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _dragging = false;
            transform.localScale = _originalScale;
            LastDragTime = Time.unscaledTime;
            SetRaycasts(true);
        }

        /// <summary>
        /// OnEndDrag may never arrive if the button is disabled mid-drag, so the look is restored
        /// here. LastDragTime is left untouched.
        /// </summary>
        private void OnDisable()
        {
            if (!_dragging) return;
            _dragging = false;
            transform.localScale = _originalScale;
            SetRaycasts(true);
        }

        private void SetRaycasts(bool enabled)
        {
            // Turns raycasting of this button's own graphics off while dragging and
            // restores the remembered values afterwards.
            try
            {
                var graphics = GetComponentsInChildren<Graphic>(true);
                for (int i = 0; i < graphics.Length; i++)
                {
                    var g = graphics[i];
                    if (g == null) continue;
                    if (enabled)
                    {
                        bool orig;
                        // Only graphics recorded when the drag began are restored; graphics added
                        // since then keep their current value.
                        if (_raycasts.TryGetValue(g, out orig)) g.raycastTarget = orig;
                    }
                    else
                    {
                        _raycasts[g] = g.raycastTarget;
                        g.raycastTarget = false;
                    }
                }
            }
            catch (System.Exception ex) { Plugin.LogWarn("[FactionSort] could not toggle the button raycasts: " + ex.Message); }
        }

        private Landfall.TABS.UnitBlueprint GetUnit()
        {
            var button = GetComponent<UnitButtonBase>();
            return button != null ? button.GetUnit() : null;
        }
    }
}

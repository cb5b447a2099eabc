using System;
using System.Collections;
using System.Linq;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.UI;

namespace FactionUnitSort
{
    /// <summary>
    /// The part that actually edits the faction.  The manager keeps its own list
    /// (field `addedUnits`) of the units that were clicked into the faction.
    ///
    /// Everything here edits `addedUnits` directly and puts the button objects in the
    /// matching order in the hierarchy.
    /// </summary>
    internal static class FactionUnits
    {
        // The fields are looked up by name so that a rename in a later game update
        // fails soft (the plugin just does nothing) instead of breaking.
        private static readonly System.Reflection.FieldInfo AddedUnitsField;
        private static readonly System.Reflection.FieldInfo UnitField;
        private static readonly System.Reflection.FieldInfo ButtonField;

        static FactionUnits()
        {
            // AccessTools.Field yields null when the field is missing, so Available stays false
            // and every helper below returns its empty value.
            AddedUnitsField = AccessTools.Field(typeof(FactionCreatorManager), "addedUnits");
            try
            {
                if (AddedUnitsField == null) return;
                var listType = AddedUnitsField.FieldType;
                if (!listType.IsGenericType) return;
                // The element type of the list holds the "unit" and "spawnedButton" fields; a
                // non-generic list leaves both null.
                var type = listType.GetGenericArguments()[0];
                UnitField = type.GetField("unit", Instance);
                ButtonField = type.GetField("spawnedButton", Instance);
            }
            catch (Exception ex)
            {
                Plugin.LogWarn("[FactionSort] could not reflect the unit list: " + ex.Message);
            }
        }

        private const System.Reflection.BindingFlags Instance =
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;

        internal static bool Available
        {
            // All three fields must resolve; with any one missing the plugin does nothing.
            get { return AddedUnitsField != null && UnitField != null && ButtonField != null; }
        }

        internal static IList List(FactionCreatorManager manager)
        {
            if (manager == null || AddedUnitsField == null) return null;
            try { return AddedUnitsField.GetValue(manager) as IList; }
            catch { return null; }
        }

        internal static UnitBlueprint UnitOf(object wrapper)
        {
            if (wrapper == null || UnitField == null) return null;
            try { return UnitField.GetValue(wrapper) as UnitBlueprint; }
            catch { return null; }
        }

        internal static UnitButtonBase ButtonOf(object wrapper)
        {
            if (wrapper == null || ButtonField == null) return null;
            try { return ButtonField.GetValue(wrapper) as UnitButtonBase; }
            catch { return null; }
        }

        internal static int IndexOfUnit(FactionCreatorManager manager, UnitBlueprint unit)
        {
            var list = List(manager);
            if (list == null || unit == null || unit.Entity == null) return -1;
            for (int i = 0; i < list.Count; i++)
            {
                var u = UnitOf(list[i]);
                // Entries are matched by Entity.GUID, not by reference, so another blueprint
                // object for the same entity also matches; the first match wins.
                if (u != null && u.Entity != null && u.Entity.GUID == unit.Entity.GUID) return i;
            }
            return -1;
        }

        /// <summary>Index of the entry whose button is under the pointer, else the nearest one; -1 if none.</summary>
        internal static int IndexAtScreenPoint(FactionCreatorManager manager, Vector2 screenPoint, Camera camera)
        {
            var list = List(manager);
            if (list == null) return -1;

            // A point between two buttons still picks the nearest button.
            int best = -1;
            float bestDist = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                var button = ButtonOf(list[i]);
                if (button == null) continue;
                var rt = button.transform as RectTransform;
                if (rt == null) continue;
                // A hit returns at once. Otherwise the distance is measured to the button's pivot,
                // and on a tie the earlier index is kept because the comparison is strict.
                if (RectTransformUtility.RectangleContainsScreenPoint(rt, screenPoint, camera)) return i;
                float d = Vector2.Distance(RectTransformUtility.WorldToScreenPoint(camera, rt.position), screenPoint);
                if (d < bestDist) { bestDist = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Moves the unit at `from` to position `to`, and moves its button in the
        /// hierarchy so that the row appears in the new order.  No refresh is done
        /// here.
        /// </summary>
        internal static bool Move(FactionCreatorManager manager, int from, int to)
        {
            var list = List(manager);
            if (list == null) return false;
            if (from < 0 || from >= list.Count) return false;
            // An out-of-range target is clamped, e.g. with 5 entries a target of 9 becomes 4; a
            // clamped target equal to from is no move.
            to = Mathf.Clamp(to, 0, list.Count - 1);
            if (from == to) return false;

            var item = list[from];
            // After the removal, inserting at `to` leaves the item at final index `to` in both
            // directions, e.g. [A,B,C,D] with from 0 and to 2 gives [B,C,A,D].
            list.RemoveAt(from);
            list.Insert(to, item);
            SyncSiblings(list);
            return true;
        }

        /// <summary>Re-orders the faction by unit cost (UnitBlueprint.GetUnitCost).</summary>
        internal static bool SortByCost(FactionCreatorManager manager, bool descending)
        {
            var list = List(manager);
            if (list == null || list.Count < 2) return false;

            // The list is copied because IList is non-generic. OrderBy is stable, so units of
            // equal cost keep their current relative order.
            var items = new System.Collections.Generic.List<object>();
            for (int i = 0; i < list.Count; i++) items.Add(list[i]);
            // A missing unit or a failing cost lookup counts as 0, so such entries sort first when
            // ascending.
            var sorted = (descending
                ? items.OrderByDescending(w => Cost(UnitOf(w)))
                : items.OrderBy(w => Cost(UnitOf(w))))
                .ToList();

            // Change is judged by reference before the write-back; the write-back and the sibling
            // sync run even when nothing moved.
            bool changed = false;
            for (int i = 0; i < sorted.Count; i++)
                if (!ReferenceEquals(sorted[i], list[i])) { changed = true; break; }

            for (int i = 0; i < sorted.Count; i++) list[i] = sorted[i];
            SyncSiblings(list);
            return changed;
        }

        internal static uint Cost(UnitBlueprint unit)
        {
            if (unit == null) return 0;
            try { return unit.GetUnitCost(true); }
            catch { return 0; }
        }

        /// <summary>
        /// Puts each entry's button object at the sibling slot of its own entry, so the
        /// hierarchy order matches the list order.  Only applies when every button is a
        /// direct child of the same parent.
        /// </summary>
        internal static void SyncSiblings(IList list)
        {
            if (list == null || list.Count == 0) return;

            var buttons = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < list.Count; i++)
            {
                var button = ButtonOf(list[i]);
                if (button != null) buttons.Add(button.transform);
            }
            // Entries without a button are skipped, so slots are matched among buttons only.
            if (buttons.Count == 0) return;

            var parent = buttons[0].parent;
            if (parent == null) return;
            for (int i = 1; i < buttons.Count; i++)
                if (buttons[i].parent != parent) return;   // someone parented elsewhere -> leave it

            var free = new System.Collections.Generic.List<int>();
            // The buttons get back exactly the slots they already held, sorted ascending, so the
            // i-th button in list order gets the i-th lowest slot. E.g. slots {3,5,7} with list
            // order C,A,B gives C 3, A 5, B 7.
            for (int i = 0; i < buttons.Count; i++) free.Add(buttons[i].GetSiblingIndex());
            free.Sort();
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].GetSiblingIndex() != free[i]) buttons[i].SetSiblingIndex(free[i]);
            }
        }

        internal static void AttachDragToNewest(FactionCreatorManager manager)
        {
            if (manager == null || manager.FactionListParent == null) return;
            var parent = manager.FactionListParent;
            // This scans from the last child backward and treats the first unit button found as
            // the newest. If that button already has a handler, the scan stops without looking at
            // earlier ones.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                var child = parent.GetChild(i);
                if (child == null || child.GetComponent<UnitButtonBase>() == null) continue;
                if (child.GetComponent<UnitDragReorder>() != null) return;  // up to date already
                child.gameObject.AddComponent<UnitDragReorder>().Init(manager);
                return;
            }
        }

        internal static int AttachDragToAll(FactionCreatorManager manager)
        {
            if (manager == null || manager.FactionListParent == null) return 0;
            int added = 0;
            var parent = manager.FactionListParent;
            // Buttons that already have a handler are skipped, so repeated loads never stack a
            // second component.
            for (int i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                if (child == null || child.GetComponent<UnitButtonBase>() == null) continue;
                if (child.GetComponent<UnitDragReorder>() != null) continue;
                child.gameObject.AddComponent<UnitDragReorder>().Init(manager);
                added++;
            }
            return added;
        }
    }
}

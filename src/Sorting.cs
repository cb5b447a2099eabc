/*
 * Reorders the user-content browser lists and adds a cost-sort button to the faction editor. Five
 * Harmony postfixes on the ContentDatabase getters pass each result through ContentSort.Apply.
 * Apply reads the per-kind mode from Plugin, builds a time or cost key plus a name for every item,
 * and returns them sorted. The keys come through reflection lookups and file times held in static
 * caches shared by all five lists. FactionUnitEditor polls twice a second from the plugin's
 * persistent host, clones an existing editor button next to itself, relabels and recolours it, and
 * on click hands the reorder to FactionUnits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using DM;

namespace FactionUnitSort
{
    // -------------------------------------------------------------------
    // GENERIC CONTENT-BROWSER SORTER
    //
    // The big browser windows (units / factions / battles / campaigns / maps)
    // all read from DM.ContentDatabase. This puts five postfixes on those five
    // getters and re-orders the MATCHES - nothing else.
    // -------------------------------------------------------------------
    static class ContentSort
    {
        // Reflection lookups and file times are cached per type / key.
        static readonly Dictionary<Type, MethodInfo> WriteTimeCache = new Dictionary<Type, MethodInfo>();
        /// <summary>
        /// Each per-type cache also stores null when the member is missing, so a failed reflection
        /// lookup is made only once per type.
        /// </summary>
        static readonly Dictionary<Type, PropertyInfo> FilePathCache = new Dictionary<Type, PropertyInfo>();
        static readonly Dictionary<Type, MethodInfo> CostCache = new Dictionary<Type, MethodInfo>();
        /// <summary>
        /// Keyed by file path and cleared all at once when _fileTimeExpiry passes, so a changed
        /// file shows up in the order within about 30 seconds.
        /// </summary>
        static readonly Dictionary<string, DateTime> FileTimeCache =
            new Dictionary<string, DateTime>(StringComparer.Ordinal);
        /// <summary>
        /// Keyed by assembly-qualified type name plus '|' plus member name, so a type's Name and
        /// Entity lookups are separate entries.
        /// </summary>
        static readonly Dictionary<string, MemberInfo> MemberCache =
            new Dictionary<string, MemberInfo>(StringComparer.Ordinal);
        /// <summary>
        /// Starts at DateTime's default, which is in the past, so the first FileTimeOf call clears
        /// the empty cache and opens the first 30-second window.
        /// </summary>
        static DateTime _fileTimeExpiry;

        /// <summary>
        /// Pairs an item with its precomputed key and name, so the comparer never repeats
        /// reflection or file access during the sort.
        /// </summary>
        struct Keyed
        {
            internal readonly object Raw;
            internal readonly long Key;
            internal readonly string Name;
            internal Keyed(object raw, long key, string name)
            {
                Raw = raw;
                Key = key;
                Name = name;
            }

            internal T Item<T>() where T : class
            {
                return Raw as T;
            }
        }

        /// <summary>
        /// Returns null for a null source and the untouched source in Default mode. Otherwise it
        /// materialises the sequence once, computes each item's key and name once, and returns a
        /// list in sorted order; ties fall back to a case-insensitive name order. Example in
        /// CostHigh: Knight 500, Archer2 300, archer 300 becomes Knight, archer, Archer2, since
        /// 'archer' precedes 'archer2' ignoring case.
        /// </summary>
        internal static IEnumerable<T> Apply<T>(IEnumerable<T> source, ContentKind kind)
            where T : class
        {
            if (source == null) return null;
            Plugin.ContentSortMode mode = Plugin.ConfigFor(kind).Value;
            if (mode == Plugin.ContentSortMode.Default) return source;

            // ToList forces the getter's possibly lazy sequence once, so the keys below and the
            // returned list see the same items.
            var list = source.ToList();
            if (list.Count < 2) return list;

            var keyed = new List<Keyed>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                T raw = list[i];
                long key;
                // Time keys use DateTime.ToBinary. MinValue becomes 0, below any UTC file time.
                // Cost keys widen the uint cost to long, so they never turn negative.
                if (mode == Plugin.ContentSortMode.TimeNewest || mode == Plugin.ContentSortMode.TimeOldest)
                    key = TimeOf(raw).ToBinary();
                else
                    key = CostOf(raw);
                keyed.Add(new Keyed(raw, key, NameOf(raw)));
            }

            bool descending = mode == Plugin.ContentSortMode.TimeNewest
                           || mode == Plugin.ContentSortMode.CostHigh;

            keyed.Sort((a, b) =>
            {
                int byKey = descending ? b.Key.CompareTo(a.Key) : a.Key.CompareTo(b.Key);
                if (byKey != 0) return byKey;
                // Tie -> name.
                return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            });

            // Overwrites the materialised list in place rather than allocating a second one;
            // Item<T> recovers each T, since every Raw came from this list.
            for (int i = 0; i < keyed.Count; i++) list[i] = keyed[i].Item<T>();
            return list;
        }

        // ---------------------------------------------------------------
        // KEYS
        // ---------------------------------------------------------------

        // File timestamps are cached and the cache dies every 30 seconds.
        static DateTime FileTimeOf(string path)
        {
            // The whole cache is dropped at once rather than per entry, so a cached time can be
            // anywhere from an instant to 30 seconds old.
            if (DateTime.UtcNow > _fileTimeExpiry)
            {
                FileTimeCache.Clear();
                _fileTimeExpiry = DateTime.UtcNow.AddSeconds(30);
            }

            DateTime cached;
            if (FileTimeCache.TryGetValue(path, out cached)) return cached;

            // A missing or unreadable file yields MinValue, and that result is cached too, so a
            // file created later is seen only after the next expiry. The path must not be null
            // because it is a dictionary key; TimeOf only passes non-empty paths.
            DateTime value = DateTime.MinValue;
            try
            {
                if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                    value = System.IO.File.GetLastWriteTimeUtc(path);
            }
            catch { }
            FileTimeCache[path] = value;
            return value;
        }

        // Write time the wrapper exposes: GetWriteTime() first, then the file
        // behind FilePath. MinValue when neither is readable, so broken rows
        // settle at a stable end.
        internal static DateTime TimeOf(object item)
        {
            if (item == null) return DateTime.MinValue;
            Type type = item.GetType();

            MethodInfo write;
            if (!WriteTimeCache.TryGetValue(type, out write))
            {
                write = type.GetMethod("GetWriteTime", BindingFlags.Public | BindingFlags.Instance,
                    null, Type.EmptyTypes, null);
                WriteTimeCache[type] = write;
            }
            // The method must be public, parameterless and return DateTime. An exception from the
            // call falls through to the FilePath route instead of aborting.
            if (write != null && write.ReturnType == typeof(DateTime))
            {
                try { return (DateTime)write.Invoke(item, null); } catch { }
            }

            PropertyInfo filePath;
            if (!FilePathCache.TryGetValue(type, out filePath))
            {
                filePath = type.GetProperty("FilePath", BindingFlags.Public | BindingFlags.Instance);
                FilePathCache[type] = filePath;
            }
            if (filePath != null)
            {
                try
                {
                    // A FilePath value that is not a string reads as null and ends at MinValue.
                    string path = filePath.GetValue(item, null) as string;
                    if (!string.IsNullOrEmpty(path)) return FileTimeOf(path);
                }
                catch { }
            }
            return DateTime.MinValue;
        }

        // Display name: Entity.Name first, then the item's own Name.
        internal static string NameOf(object item)
        {
            // Any reflection error, or a Name that is not a string, yields an empty string, which
            // sorts before every other name in ties.
            if (item == null) return string.Empty;
            try
            {
                object entity = Member(item, "Entity");
                if (entity != null)
                {
                    object name = Member(entity, "Name");
                    if (name is string) return (string)name;
                }
                var own = Member(item, "Name");
                if (own is string) return (string)own;
            }
            catch { }
            return string.Empty;
        }

        // A faction costs the sum of the units inside it.
        internal static uint CostOf(object item)
        {
            // Resolves cost by type. A UnitBlueprint is asked GetUnitCost(true), and a Faction
            // sums its units through this same method. Any other type tries a reflected
            // GetUnitCost and then a public Units array; every failure counts as 0. Example: a
            // faction with units costing 150 and 400 plus a null slot totals 550.
            if (item == null) return 0;

            var unit = item as UnitBlueprint;
            if (unit != null)
            {
                try { return unit.GetUnitCost(true); } catch { return 0; }
            }

            var faction = item as Faction;
            if (faction != null)
            {
                uint sum = 0;
                try
                {
                    UnitBlueprint[] units = faction.Units;
                    if (units != null)
                        for (int i = 0; i < units.Length; i++)
                            if (units[i] != null) sum += CostOf(units[i]);
                }
                catch { }
                return sum;
            }

            var type = item.GetType();
            MethodInfo method;
            if (!CostCache.TryGetValue(type, out method))
            {
                // Exact name, not a substring match.
                method = null;
                // Takes the first public instance GetUnitCost with zero or one parameter. With
                // one, it is called with true; a parameter that is not bool makes Invoke throw,
                // and the Units array is tried instead.
                foreach (var candidate in type.GetMethods(
                    BindingFlags.Public | BindingFlags.Instance))
                {
                    if (candidate.Name == "GetUnitCost" && candidate.GetParameters().Length <= 1)
                    { method = candidate; break; }
                }
                CostCache[type] = method;
            }

            if (method != null)
            {
                try
                {
                    var args = method.GetParameters().Length == 0
                        ? null : new object[] { true };
                    object res = method.Invoke(item, args);
                    // Convert.ToUInt32 throws on negative or non-numeric results; that is caught
                    // and the Units array is tried next.
                    if (res != null) return Convert.ToUInt32(res);
                }
                catch { }
            }

            // Entries whose payload is an ARRAY of blueprints are summed.
            try
            {
                // Each element goes back through CostOf, so arrays of blueprints, factions or
                // other objects are summed by the same rules, with null elements adding 0.
                var array = Member(item, "Units") as Array;
                if (array != null)
                {
                    uint sum = 0;
                    for (int i = 0; i < array.Length; i++) sum += CostOf(array.GetValue(i));
                    return sum;
                }
            }
            catch { }
            return 0;
        }

        // Property then field, MemberInfo resolution cached.
        static object Member(object target, string name)
        {
            if (target == null) return null;
            var type = target.GetType();
            // The cache also stores null for a name with neither member, so the next lookup for
            // that type and name skips reflection and returns null.
            string cacheKey = type.AssemblyQualifiedName + "|" + name;
            MemberInfo member;
            if (!MemberCache.TryGetValue(cacheKey, out member))
            {
                member = (MemberInfo)type.GetProperty(
                    name, BindingFlags.Public | BindingFlags.Instance)
                    ?? type.GetField(name,
                        BindingFlags.Public | BindingFlags.Instance);
                MemberCache[cacheKey] = member;
            }
            var property = member as PropertyInfo;
            // Property getters and field reads can throw; every caller wraps Member in a try
            // block.
            if (property != null) return property.GetValue(target, null);
            var field = member as FieldInfo;
            return field != null ? field.GetValue(target) : null;
        }
    }

    // ---------------------------------------------------------------
    // Each getter is patched with [HarmonyPatch(typeof(DM.ContentDatabase), name)]
    // and its IEnumerable<T> result is re-ordered.
    // ---------------------------------------------------------------
    [HarmonyPatch(typeof(DM.ContentDatabase), "GetUserUnitBlueprintsByNamePartAndType")]
    static class UnitListSortPatch
    {
        /// <summary>
        /// Runs after the game's getter, and replacing __result changes what the units browser
        /// receives. On an exception the assignment never happens, so the browser keeps the game's
        /// own order and a warning is logged.
        /// </summary>
        [HarmonyPostfix]
        internal static void Postfix(ref IEnumerable<Landfall.TABS.UnitBlueprint> __result)
        {
            if (!Plugin.CfgEnabled.Value) return;
            try { __result = ContentSort.Apply(__result, ContentKind.Units); }
            catch (Exception ex) { Plugin.LogWarn("[ContentSort] units: " + ex.Message); }
        }
    }

    [HarmonyPatch(typeof(DM.ContentDatabase), "GetUserFactionsByNamePartAndType")]
    static class FactionListSortPatch
    {
        [HarmonyPostfix]
        internal static void Postfix(ref IEnumerable<Landfall.TABS.Faction> __result)
        {
            if (!Plugin.CfgEnabled.Value) return;
            try { __result = ContentSort.Apply(__result, ContentKind.Factions); }
            catch (Exception ex) { Plugin.LogWarn("[ContentSort] factions: " + ex.Message); }
        }
    }

    /// <summary>
    /// The battle list comes from the campaign-level getter, so battles use ContentKind.Battles
    /// although the asset type is a campaign level.
    /// </summary>
    [HarmonyPatch(typeof(DM.ContentDatabase), "GetUserCampaignLevelsByFilter")]
    static class BattleListSortPatch
    {
        [HarmonyPostfix]
        internal static void Postfix(ref IEnumerable<Landfall.TABS.Workshop.TABSCampaignLevelAsset> __result)
        {
            if (!Plugin.CfgEnabled.Value) return;
            try { __result = ContentSort.Apply(__result, ContentKind.Battles); }
            catch (Exception ex) { Plugin.LogWarn("[ContentSort] battles: " + ex.Message); }
        }
    }

    [HarmonyPatch(typeof(DM.ContentDatabase), "GetUserCampaignsByFilter")]
    static class CampaignListSortPatch
    {
        [HarmonyPostfix]
        internal static void Postfix(ref IEnumerable<Landfall.TABS.Workshop.TABSCampaignAsset> __result)
        {
            if (!Plugin.CfgEnabled.Value) return;
            try { __result = ContentSort.Apply(__result, ContentKind.Campaigns); }
            catch (Exception ex) { Plugin.LogWarn("[ContentSort] campaigns: " + ex.Message); }
        }
    }

    [HarmonyPatch(typeof(DM.ContentDatabase), "GetUserMapsByFilter")]
    static class MapListSortPatch
    {
        [HarmonyPostfix]
        internal static void Postfix(ref IEnumerable<LevelCreator.CustomMap> __result)
        {
            if (!Plugin.CfgEnabled.Value) return;
            try { __result = ContentSort.Apply(__result, ContentKind.Maps); }
            catch (Exception ex) { Plugin.LogWarn("[ContentSort] maps: " + ex.Message); }
        }
    }

    // -------------------------------------------------------------------
    // FACTION EDITOR SORT BUTTON
    //
    // Created from a clone of one of the editor's own buttons (preferably the
    // colour button) so the look matches the game. If no button to clone can
    // be found, NOTHING is created.
    // -------------------------------------------------------------------
    internal class FactionUnitEditor : MonoBehaviour
    {
        /// <summary>
        /// Name given to the clone; FindSourceButton skips any button carrying it, so the clone is
        /// never cloned again.
        /// </summary>
        const string ButtonName = "FactionUnitSortCostButton";
        static string ButtonLabel { get { return Plugin.CfgSortLabel.Value; } }

        /// <summary>
        /// Cached after the first FindObjectOfType hit. _button and _swatch belong to the current
        /// clone, and _swatch is replaced whenever a new clone is built.
        /// </summary>
        FactionCreatorManager _manager;
        GameObject _button;
        float _nextScan;
        /// <summary>
        /// Each warning flag makes its message appear once per component lifetime instead of on
        /// every scan.
        /// </summary>
        bool _warnedNoSource;
        bool _warnedNoUnitList;
        Image _swatch;

        void Update()
        {
            if (!Plugin.CfgEnabled.Value || !Plugin.CfgSortButton.Value) return;
            // Throttles Scan to twice a second on unscaled time, so it keeps running when the
            // game's time scale is zero.
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + 0.5f;
            try { Scan(); }
            catch (Exception ex) { Plugin.LogWarn("[FactionSort] " + ex.Message); }
        }

        void Scan()
        {
            if (!FactionUnits.Available)
            {
                if (!_warnedNoUnitList)
                {
                    _warnedNoUnitList = true;
                    Plugin.LogWarn("[FactionSort] the faction editor's unit list could not be"
                        + " reflected - sorting and dragging are disabled");
                }
                return;
            }

            if (_manager == null)
                _manager = UnityEngine.Object.FindObjectOfType<FactionCreatorManager>();
            if (_manager == null) return;

            bool isOpen;
            try { isOpen = _manager.isOpen; } catch { isOpen = false; }

            // A clone that went inactive, or any clone while the editor is closed, is destroyed.
            // The next scan with the editor open builds a fresh one.
            if (_button != null && (!isOpen || !_button.activeInHierarchy))
            {
                UnityEngine.Object.Destroy(_button);
                _button = null;
            }
            if (!isOpen) return;

            // Creation and the label and swatch refresh happen on separate scans. Once the clone
            // exists, every scan reapplies the configured label and the faction colour.
            if (_button == null) { CreateButton(); return; }

            SetLabel(_button, ButtonLabel);
            UpdateSwatch();
        }

        // On a stretched axis sizeDelta is relative to the parent, so it is set
        // to leave the clone at the source's actual size; other axes keep the
        // source's absolute size.
        static void MatchSize(RectTransform target, RectTransform source)
        {
            try
            {
                Vector2 sourceSize = source.rect.size;
                // Source sizes under 1 px leave the copied sizeDelta as is. Example on a stretched
                // x axis: parent 400 wide and source 120 wide give sizeDelta.x of -280, and 400 -
                // 280 = 120.
                if (sourceSize.x < 1f || sourceSize.y < 1f) return;
                var parent = target.parent as RectTransform;
                var parentSize = parent != null
                    ? parent.rect.size : Vector2.zero;
                var margins = sourceSize;
                if (target.anchorMax.x - target.anchorMin.x > 0.001f)
                    margins.x = sourceSize.x - parentSize.x;
                if (target.anchorMax.y - target.anchorMin.y > 0.001f)
                    margins.y = sourceSize.y - parentSize.y;
                target.sizeDelta = margins;
            }
            catch { }
        }

        static bool ExceedsScreen(RectTransform rect)
        {
            try
            {
                // Converts the four world corners to screen space, with no camera for an overlay
                // canvas and the canvas camera otherwise. Returns true when the rightmost corner
                // passes 4 px short of the right screen edge. Any exception returns false, which
                // leaves the clone on the right.
                var corners = new Vector3[4];
                rect.GetWorldCorners(corners);
                var canvas = rect.GetComponentInParent<Canvas>();
                var camera = canvas != null
                    && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                    ? canvas.worldCamera : null;
                float maxX = float.MinValue;
                for (int i = 0; i < corners.Length; i++)
                    maxX = Mathf.Max(maxX,
                        RectTransformUtility.WorldToScreenPoint(camera, corners[i]).x);
                return maxX > Screen.width - 4f;
            }
            catch { return false; }
        }

        static Image FindSwatch(GameObject button, RectTransform rect)
        {
            if (button == null || rect == null) return null;
            Image best = null;
            float bestArea = float.MaxValue;
            foreach (var graphic in button.GetComponentsInChildren<Image>(true))
            {
                if (graphic == null) continue;
                var candidate = graphic.transform as RectTransform;
                if (candidate == null) continue;
                Rect candidateRect = candidate.rect;
                float candidateSize = Mathf.Max(candidateRect.width, candidateRect.height);
                float buttonSize = Mathf.Max(rect.rect.width, rect.rect.height);
                // Picks the smallest image whose longer side is above 1 px and at most 45% of the
                // button's longer side, so images spanning the button are excluded. Example: on a
                // 200x60 button the limit is 90; a 30x30 image (area 900) wins over an 80x20 one
                // (area 1600), and a 200x60 image is skipped.
                if (candidateSize <= 1f || candidateSize > buttonSize * 0.45f) continue;
                float area = candidateRect.width * candidateRect.height;
                if (area < bestArea) { bestArea = area; best = graphic; }
            }
            return best;
        }

        void UpdateSwatch()
        {
            if (_swatch == null || _manager == null) return;
            // Exceptions from GetFactionColor are ignored, and the swatch keeps its last colour.
            try { _swatch.color = _manager.GetFactionColor(); }
            catch { }
        }

        void CreateButton()
        {
            Button source = FindSourceButton();
            if (source == null)
            {
                if (!_warnedNoSource)
                {
                    _warnedNoSource = true;
                    Plugin.LogWarn("[FactionSort] no game button to clone was found"
                        + " - the COST button is skipped");
                }
                return;
            }

            // The clone shares the source's parent and is placed right after it in sibling order,
            // which puts it beside the source when the parent arranges children by order.
            _button = UnityEngine.Object.Instantiate(source.gameObject, source.transform.parent);
            _button.name = ButtonName;
            _button.SetActive(true);

            try { _button.transform.SetSiblingIndex(source.transform.GetSiblingIndex() + 1); }
            catch { }

            var sourceRect = source.transform as RectTransform;
            var rect = _button.transform as RectTransform;
            if (sourceRect != null && rect != null)
            {
                // Anchors, pivot, size and scale are copied before MatchSize, so the size
                // correction works from the source's own anchor setup.
                rect.anchorMin = sourceRect.anchorMin;
                rect.anchorMax = sourceRect.anchorMax;
                rect.pivot = sourceRect.pivot;
                rect.sizeDelta = sourceRect.sizeDelta;
                rect.localScale = sourceRect.localScale;
                MatchSize(rect, sourceRect);

                // Inside a LayoutGroup the group positions the clone, so a manual offset is
                // applied only when there is none.
                if (source.transform.parent == null
                    || source.transform.parent.GetComponent<LayoutGroup>() == null)
                {
                    // Step right by the source's own width (+ a margin) and keep
                    // the row's y. If that would run off the right edge of the
                    // screen, step left instead.
                    float offset = Mathf.Max(8f,
                        sourceRect.rect.width * 0.06f);
                    Vector2 origin = sourceRect.anchoredPosition;
                    rect.anchoredPosition = origin
                        + new Vector2(sourceRect.rect.width + offset, 0f);
                    if (ExceedsScreen(rect))
                    {
                        rect.anchoredPosition = origin
                            - new Vector2(sourceRect.rect.width + offset, 0f);
                    }
                }
            }

            var button = _button.GetComponent<Button>();
            if (button != null)
            {
                // A new event: RemoveAllListeners would keep the COLOR button's persistent call.
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(OnSortClicked);
            }

            // The swatch is looked up on the clone, so colouring it never touches the original
            // button.
            _swatch = FindSwatch(_button, rect);
            SetLabel(_button, ButtonLabel);
            UpdateSwatch();
            Plugin.LogInfo("[FactionSort] added the COST button (cloned from '"
                + Path(source.transform) + "')");
        }

        void OnSortClicked()
        {
            if (_manager == null) return;
            // The count is taken before sorting and only feeds the log message; a null list counts
            // as 0.
            int count = FactionUnits.List(_manager) != null
                ? FactionUnits.List(_manager).Count : 0;
            // The direction is read at click time. The returned flag only decides whether the log
            // adds that nothing moved.
            bool moved = FactionUnits.SortByCost(_manager, Plugin.CfgSortDescending.Value);
            Plugin.LogInfo("[FactionSort] sorted " + count + " unit(s) by cost ("
                + (Plugin.CfgSortDescending.Value ? "expensive first" : "cheapest first")
                + ")" + (moved ? string.Empty : " - the order was already correct"));
        }

        Button FindSourceButton()
        {
            // Searches every Button under the manager's root, inactive ones included, in hierarchy
            // order. The first button whose persistent onClick names a colour method wins. After
            // that comes the first whose object name contains 'color', then the first whose label
            // text does.
            var buttons = _manager.transform.root.GetComponentsInChildren<Button>(true);
            Button colorPage = null, byName = null, byLabel = null;
            for (int i = 0; i < buttons.Length; i++)
            {
                Button candidate = buttons[i];
                if (candidate == null || candidate.gameObject.name == ButtonName) continue;
                if (colorPage == null && CallsColorPage(candidate)) colorPage = candidate;
                string name = candidate.gameObject.name.ToLowerInvariant();
                if (byName == null && name.Contains("color")) byName = candidate;
                if (byLabel == null && LabelContains(candidate, "color")) byLabel = candidate;
            }
            Button exact = colorPage ?? byName ?? byLabel;
            if (exact != null) return exact;

            // Fallback: the first button 20 to 90 units tall, outside any LayoutGroup and with a
            // text label. Null when none qualifies, which makes CreateButton skip the feature.
            for (int i = 0; i < buttons.Length; i++)
            {
                Button candidate = buttons[i];
                if (candidate == null || candidate.gameObject.name == ButtonName) continue;
                var rect = candidate.transform as RectTransform;
                if (rect == null) continue;
                if (rect.rect.height < 20f || rect.rect.height > 90f) continue;
                if (candidate.transform.parent != null
                    && candidate.transform.parent.GetComponent<LayoutGroup>() != null)
                    continue;
                if (LabelOf(candidate) == null) continue;
                return candidate;
            }
            return null;
        }

        bool CallsColorPage(Button button)
        {
            try
            {
                // A persistent onClick target whose method name mentions colour.
                int count = button.onClick.GetPersistentEventCount();
                for (int i = 0; i < count; i++)
                {
                    string method = button.onClick.GetPersistentMethodName(i);
                    if (method != null && method.ToLowerInvariant().Contains("color"))
                        return true;
                }
            }
            catch { }
            return false;
        }

        bool LabelContains(Button button, string text)
        {
            Component label = LabelOf(button);
            if (label == null) return false;
            string value = LabelText(label);
            return value != null && value.ToLowerInvariant().Contains(text);
        }

        static Component LabelOf(Button button)
        {
            if (button == null) return null;
            // Returns the first Text or TextMeshProUGUI in the button's subtree, inactive ones
            // included. Matching is by exact type name, so a subclass under another name is not
            // found.
            foreach (var component in button.GetComponentsInChildren<Component>(true))
                if (component != null
                    && (component.GetType().Name == "TextMeshProUGUI"
                        || component.GetType().Name == "Text"))
                    return component;
            return null;
        }

        static string LabelText(Component label)
        {
            if (label == null) return null;
            try
            {
                // The text property is read by reflection, so both label types share one path; any
                // failure yields null.
                var property = label.GetType().GetProperty("text");
                return property != null ? property.GetValue(label, null) as string : null;
            }
            catch { return null; }
        }

        static void SetLabel(GameObject target, string text)
        {
            if (target == null) return;
            foreach (var component in target.GetComponentsInChildren<Component>(true))
            {
                if (component == null) continue;
                string type = component.GetType().Name;
                if (type != "TextMeshProUGUI" && type != "Text") continue;
                try
                {
                    var property = component.GetType().GetProperty("text");
                    if (property == null || !property.CanWrite) continue;
                    // Every Text or TextMeshProUGUI under the target gets the label, but only when
                    // its text differs, so repeated scans write nothing once the label is in
                    // place.
                    if (property.GetValue(component, null) as string != text)
                        property.SetValue(component, text, null);
                }
                catch { }
            }
        }

        static string Path(Transform t)
        {
            if (t == null) return "<null>";
            string path = t.name;
            Transform parent = t.parent;
            int guard = 0;
            // Walks up at most six parents, so the logged path holds up to seven names, such as
            // A/B/C/D/E/F/Button for a deep button.
            while (parent != null && guard++ < 6)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }
            return path;
        }
    }
}

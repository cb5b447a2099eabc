using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FactionUnitSort
{
    /// Draws a sort dropdown on top of the workshop browser's search bar on the
    /// current page - units, factions, battles, campaigns or levels. Picking an
    /// entry stores the order for that page and refreshes the browser.
    internal class UnitSortDropdown : MonoBehaviour
    {
        // Base sizes of a row at a scale of one, scaled to the search field the
        // panel overlays.
        const float RowHeight = 30f;
        const float Width = 210f;

        CustomContentGridBrowser _browser;
        RectTransform _anchor;
        ContentKind _kind;

        // Raycast blocker so a click on the list while the panel is open does not
        // fall through to the button or field underneath. Only switched on while
        // the pointer is over the panel or it is open, since it is full screen.
        GameObject _blocker;

        bool _open;
        bool _logged;
        float _nextScan;
        GUIStyle _style;
        Texture2D _white;
        Rect _buttonRect;
        readonly List<Rect> _itemRects = new List<Rect>();

        float _styleHeight = -1f;

        void Update()
        {
            if (!Plugin.CfgEnabled.Value) { return; }

            // Scanning every two seconds keeps the anchor from going stale. A
            // broken scan is logged and the panel hidden.
            if (Time.unscaledTime < _nextScan) { return; }
            // Throttled on unscaled time, so a paused timescale still rescans; _nextScan starts at
            // zero, so the first Update always scans.
            _nextScan = Time.unscaledTime + 2f;

            // When the anchor and browser are still alive the page has not moved
            // on - skip the scene sweep.
            if (_anchor != null && _browser != null && _anchor.gameObject.activeInHierarchy) { return; }

            try
            {
                Scan();
            }
            catch (Exception e)
            {
                Plugin.LogWarn("[ContentSort] " + e.Message);
                Hide();
            }
        }

        void Scan()
        {
            // More than one search field may exist at once, so the manager's
            // current page is asked first; visibility is only the fallback.
            CustomContentGridBrowser browser = null;
            TMP_InputField field = null;
            string how = "page state";

            try
            {
                CustomContetnManager manager = FindObjectOfType<CustomContetnManager>();
                object page = manager != null ? Member(manager, "currentPage") : null;
                GameObject pageObject = page != null ? Member(page, "PageObject") as GameObject : null;
                if (pageObject != null)
                {
                    browser = pageObject.GetComponentInChildren<CustomContentGridBrowser>(true);
                    if (browser != null) { field = FieldOf(browser); }
                }
            }
            catch (Exception e)
            {
                Plugin.LogWarn("[ContentSort] could not read the current page: " + e.Message);
            }

            // Fall back to looking at the screen only when the current page gave
            // no answer.
            if (browser == null || field == null)
            {
                how = "visibility";
                // Both are cleared so that a browser found through page state but with no field is
                // not paired with a field from a different page.
                browser = null;
                field = null;
                PickByVisibility(ref browser, ref field);
            }

            _browser = browser;

            // The anchor is the game's own search field, so the list sits on top of
            // it and follows the scaled layout with the rest of the menu instead
            // of being pinned to a fixed pixel position.
            _anchor = field != null ? field.transform as RectTransform : null;

            _kind = KindOf(browser);

            // Clearing _logged lets the next anchor found be logged again, so each return to a
            // page shows up once in the log.
            if (_anchor == null) { Hide(); _logged = false; return; }

            if (!_logged)
            {
                _logged = true;
                string zh = ChineseReason();
                Plugin.LogInfo("[ContentSort] dropdown on the " + _kind + " page via " + how + " (" + PathOf(_anchor)
                    + "), labels: " + (zh != null ? "Chinese (" + zh + ")" : "English"));
            }
        }

        void PickByVisibility(ref CustomContentGridBrowser bestBrowser, ref TMP_InputField bestField)
        {
            float best = -1f;
            var inspected = new StringBuilder();

            foreach (CustomContentGridBrowser browser in FindObjectsOfType<CustomContentGridBrowser>())
            {
                // Objects outside a valid scene are skipped.
                if (browser == null || !browser.gameObject.scene.IsValid()) { continue; }

                TMP_InputField field = FieldOf(browser);
                if (field == null) { continue; }

                float area;
                if (!IsVisible(field.transform as RectTransform, out area)) { continue; }

                // Among visible pages, one with more built tiles scores higher.
                int entries = VisibleEntries(browser);
                // Example: a 12000 px² field with 20 tiles scores 12000 * (1 + 20 * 0.05) = 24000.
                // Tiles are capped at 60, so area can be multiplied by at most 4.
                float score = area * (1f + Mathf.Min(entries, 60) * 0.05f);

                inspected.Append(' ').Append(KindOf(browser)).Append('(').Append(Mathf.RoundToInt(area)).Append("px/").Append(entries).Append(')');

                // A tie keeps the earlier candidate, since only a strictly higher score replaces
                // it.
                if (score <= best) { continue; }

                best = score;
                bestBrowser = browser;
                bestField = field;
            }

            if (inspected.Length > 0) { Plugin.LogInfo("[ContentSort] page candidates:" + inspected); }
        }

        /*------------------------------------ reading the current page ------------------------------------*/

        /// Reads an instance field or property by name, public or not.
        static object Member(object target, string name)
        {
            if (target == null) { return null; }
            try
            {
                Type type = target.GetType();
                // A field is tried before a property of the same name. Any exception is swallowed
                // and reported as null.
                FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null) { return field.GetValue(target); }
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (property != null) { return property.GetValue(target, null); }
            }
            catch { }
            return null;
        }

        static string PathOf(Transform t)
        {
            if (t == null) { return "<null>"; }
            string path = t.name;
            Transform p = t.parent;
            int guard = 0;
            // At most five ancestors are prepended, so deep hierarchies are cut off and the path
            // is only for the log.
            while (p != null && guard++ < 5) { path = p.name + "/" + path; p = p.parent; }
            return path;
        }

        /// How many tiles are active in the browser's current layout group.
        static int VisibleEntries(CustomContentGridBrowser browser)
        {
            try
            {
                GridLayoutGroup layout = browser.CurrentLayoutGroup;
                if (layout == null) { return 0; }

                int count = 0;
                Transform content = layout.transform;
                // Only direct children of the layout are counted, not nested objects.
                for (int i = 0; i < content.childCount; i++)
                {
                    Transform child = content.GetChild(i);
                    if (child != null && child.gameObject.activeInHierarchy) { count++; }
                }
                return count;
            }
            catch { return 0; }
        }

        void Hide()
        {
            _open = false;
            // The blocker is only deactivated, never destroyed, so later calls reuse it.
            if (_blocker != null) { _blocker.SetActive(false); }
        }

        /*------------------------------------ helpers ------------------------------------*/

        /// The browser's search field, read by name through reflection.
        static TMP_InputField FieldOf(object browser)
        {
            try
            {
                Type type = browser.GetType();
                FieldInfo field = type.GetField("filterInputField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null) { return field.GetValue(browser) as TMP_InputField; }
                PropertyInfo property = type.GetProperty("filterInputField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                return property != null ? property.GetValue(browser, null) as TMP_InputField : null;
            }
            catch { return null; }
        }

        static ContentKind KindOf(object browser)
        {
            if (browser == null) { return ContentKind.Units; }
            string name = browser.GetType().Name;
            // The checks run in order, so a type name containing both "Unit" and "Faction" counts
            // as Units. A null browser or an unmatched name also counts as Units.
            if (name.IndexOf("Unit", StringComparison.Ordinal) >= 0) { return ContentKind.Units; }
            if (name.IndexOf("Faction", StringComparison.Ordinal) >= 0) { return ContentKind.Factions; }
            if (name.IndexOf("Battle", StringComparison.Ordinal) >= 0) { return ContentKind.Battles; }
            if (name.IndexOf("Campaign", StringComparison.Ordinal) >= 0) { return ContentKind.Campaigns; }
            // "Level" and "Map" both map to Maps.
            if (name.IndexOf("Level", StringComparison.Ordinal) >= 0) { return ContentKind.Maps; }
            if (name.IndexOf("Map", StringComparison.Ordinal) >= 0) { return ContentKind.Maps; }
            return ContentKind.Units;
        }

        static Plugin.ContentSortMode[] ModesFor(ContentKind kind)
        {
            // Cost orders are offered only on the units and factions pages. Every other kind gets
            // Default and the two time orders.
            return kind == ContentKind.Units || kind == ContentKind.Factions ? FullModes : TimeModes;
        }

        static readonly Plugin.ContentSortMode[] FullModes = new[]
        {
            Plugin.ContentSortMode.Default,
            Plugin.ContentSortMode.TimeNewest, Plugin.ContentSortMode.TimeOldest,
            Plugin.ContentSortMode.CostHigh, Plugin.ContentSortMode.CostLow,
        };

        static readonly Plugin.ContentSortMode[] TimeModes = new[]
        {
            Plugin.ContentSortMode.Default,
            Plugin.ContentSortMode.TimeNewest, Plugin.ContentSortMode.TimeOldest,
        };

        static string LabelFor(Plugin.ContentSortMode mode)
        {
            bool zh = Chinese;
            switch (mode)
            {
                case Plugin.ContentSortMode.TimeNewest: return zh ? "时间：新 → 旧" : "Newest first";
                case Plugin.ContentSortMode.TimeOldest: return zh ? "时间：旧 → 新" : "Oldest first";
                case Plugin.ContentSortMode.CostHigh:   return zh ? "价格：高 → 低" : "Cost: high to low";
                case Plugin.ContentSortMode.CostLow:    return zh ? "价格：低 → 高" : "Cost: low to high";
                default:                                return zh ? "默认顺序" : "Default order";
            }
        }

        static string ShortFor(Plugin.ContentSortMode mode)
        {
            bool zh = Chinese;
            switch (mode)
            {
                case Plugin.ContentSortMode.TimeNewest: return zh ? "时间 ↓" : "Newest";
                case Plugin.ContentSortMode.TimeOldest: return zh ? "时间 ↑" : "Oldest";
                case Plugin.ContentSortMode.CostHigh:   return zh ? "价格 ↓" : "Cost high";
                case Plugin.ContentSortMode.CostLow:    return zh ? "价格 ↑" : "Cost low";
                default:                                return zh ? "默认" : "Default";
            }
        }

        // The language is rechecked at most every two seconds, so a change made
        // while the game runs shows up shortly after.
        static bool Chinese { get { return ChineseReason() != null; } }

        static float _languageChecked = -100f;
        static string _languageReason;

        /// Non-null when the panel should be drawn with Chinese words.
        static string ChineseReason()
        {
            // _languageChecked starts at -100, so the first call always runs detection. After that
            // the cached result is returned for two seconds.
            if (Time.unscaledTime - _languageChecked < 2f) { return _languageReason; }
            _languageChecked = Time.unscaledTime;

            _languageReason = DetectChineseReason();
            return _languageReason;
        }

        static string DetectChineseReason()
        {
            // An explicit answer from the game wins outright.
            string language = GameLanguage();
            // A reported "en" does not end the check, so a loaded translation mod can still switch
            // the labels to Chinese. Only "other" rules that out.
            if (language == "zh") { return "game language"; }
            if (language == "other") { return null; }

            // Otherwise a loaded Chinese translation mod decides it.
            return ChinesePatchLoaded() ? "translation mod" : null;
        }

        /// "zh", "en", "other", or null when the game did not report one.
        static string GameLanguage()
        {
            try
            {
                var culture = Localizer.ActiveCultureInfo;
                string name = culture != null ? culture.Name : null;
                if (!string.IsNullOrEmpty(name))
                {
                    string lowered = name.ToLowerInvariant();
                    // Culture names such as "zh-CN" or "zh-Hans" all start with "zh".
                    if (lowered.StartsWith("zh")) { return "zh"; }
                    if (lowered.StartsWith("en")) { return "en"; }
                    return "other";
                }
            }
            catch { }

            try
            {
                // The stored locale is a private static field, read by name.
                FieldInfo field = AccessTools.Field(typeof(Localizer), "m_locale");
                object value = field != null ? field.GetValue(null) : null;
                if (value != null)
                {
                    string name = value.ToString().ToUpperInvariant();
                    // This is a substring test on the upper-cased value, and "CH" is tested before
                    // "EN".
                    if (name.Contains("CH")) { return "zh"; }
                    if (name.Contains("EN")) { return "en"; }
                    return "other";
                }
            }
            catch { }

            // Null means neither source answered. The caller then decides by looking for a
            // translation mod.
            return null;
        }

        /// True when a loaded mod or assembly is plainly a Chinese translation.
        static bool ChinesePatchLoaded()
        {
            try
            {
                var plugins = Chainloader.PluginInfos;
                if (plugins != null)
                {
                    foreach (var pair in plugins)
                    {
                        if (LooksChinese(pair.Key)) { return true; }
                        BepInEx.PluginInfo info = pair.Value;
                        if (info != null && info.Metadata != null && LooksChinese(info.Metadata.Name)) { return true; }
                    }
                }
            }
            catch { }

            try
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (LooksChinese(assembly.GetName().Name)) { return true; }

                    // An assembly with an unremarkable name may still hold the
                    // translation mod's types.
                    Type[] types;
                    // Assemblies whose types cannot be loaded are skipped rather than ending the
                    // whole search.
                    try { types = assembly.GetTypes(); }
                    catch { continue; }

                    foreach (Type type in types)
                    {
                        string name = type.FullName;
                        if (name == null) { continue; }
                        if (name.IndexOf("AllInOnePatch", StringComparison.OrdinalIgnoreCase) >= 0) { return true; }
                        if (name.IndexOf("CN_AllInOne", StringComparison.OrdinalIgnoreCase) >= 0) { return true; }
                    }
                }
            }
            catch { }

            return false;
        }

        static bool LooksChinese(string value)
        {
            if (string.IsNullOrEmpty(value)) { return false; }
            // Lower-casing first means "CN", "Cn" and "cn" all match the "cn" test below.
            string v = value.ToLowerInvariant();

            if (v.Contains("chinese") || v.Contains("allinone") || v.Contains("cn_all")) { return true; }
            if (v.Contains("汉化") || v.Contains("中文")) { return true; }

            // "Translation" alone is far too broad, so it only counts alongside
            // something Chinese-specific.
            return v.Contains("translation") && v.Contains("cn");
        }

        static string ButtonWord { get { return Chinese ? "排序" : "Sort"; } }

        static Color Background { get { return new Color(0.000f, 0.000f, 0.000f, 1f); } }
        static Color Hover { get { return new Color(0.160f, 0.160f, 0.160f, 1f); } }
        static Color Selected { get { return new Color(0.320f, 0.320f, 0.320f, 1f); } }

        void OnGUI()
        {
            if (!Plugin.CfgEnabled.Value || _anchor == null) { return; }
            try
            {
                Plugin.ContentSortMode[] modes = ModesFor(_kind);
                Plugin.ContentSortMode current = Plugin.ConfigFor(_kind).Value;
                // A stored mode this page does not offer, such as a cost order on the battles
                // page, is shown as modes[0], which is Default. The stored value is left as it is.
                if (Array.IndexOf(modes, current) < 0) { current = modes[0]; }

                EnsureResources();
                // A lower GUI.depth draws on top of other OnGUI callers.
                GUI.depth = -10000;

                ComputeRects(modes.Length);
                Vector2 m = GuiMouse();

                bool overButton = _buttonRect.Contains(m);
                bool overItem = false;
                if (_open)
                {
                    for (int i = 0; i < _itemRects.Count; i++)
                    {
                        if (_itemRects[i].Contains(m)) { overItem = true; break; }
                    }
                }

                // The blocker is up while the pointer is over the panel or the
                // list is open.
                UpdateBlocker(overButton || overItem || _open);

                Event e = Event.current;
                if (e != null && e.type == EventType.MouseDown && e.button == 0)
                {
                    // A click on the button toggles the list and is consumed. A click elsewhere
                    // while the list is open either picks a row or closes the list without being
                    // consumed.
                    if (overButton) { _open = !_open; e.Use(); }
                    else if (_open)
                    {
                        bool picked = false;
                        // Bounded by both counts, since _itemRects is built from modes.Length and
                        // could differ if the two got out of step.
                        for (int i = 0; i < _itemRects.Count && i < modes.Length; i++)
                        {
                            if (_itemRects[i].Contains(m)) { Choose(modes[i]); picked = true; break; }
                        }
                        if (picked) { e.Use(); }
                        else { _open = false; }
                    }
                }

                DrawPill(_buttonRect, overButton ? Hover : Background);
                DrawLabel(_buttonRect, ButtonWord + ": " + ShortFor(current) + (_open ? "  ^" : "  v"));
                if (!_open) { return; }

                for (int i = 0; i < _itemRects.Count && i < modes.Length; i++)
                {
                    bool chosen = modes[i] == current;
                    Color c = _itemRects[i].Contains(m) ? Hover : Background;
                    // Hover wins over the selected highlight, so the row under the pointer always
                    // looks hovered.
                    if (chosen && !_itemRects[i].Contains(m)) { c = Selected; }
                    DrawPill(_itemRects[i], c);
                    DrawLabel(_itemRects[i], LabelFor(modes[i]));
                }
            }
            catch (Exception e)
            {
                Plugin.LogWarn("[ContentSort] dropdown draw failed: " + e.Message);
            }
        }

        /// <summary>
        /// The list closes before storing, so it stays closed even if the refresh throws.
        /// </summary>
        void Choose(Plugin.ContentSortMode mode)
        {
            _open = false;
            try
            {
                // The order is stored per content kind, so each page keeps its own choice.
                Plugin.ConfigFor(_kind).Value = mode;
                Plugin.LogInfo("[ContentSort] " + _kind + " order set to " + mode);
                // Rebuild the current page in place rather than going back through
                // the menu, which is what makes the choice feel instant.
                if (_browser != null) { _browser.Refresh(); }
            }
            catch (Exception e)
            {
                Plugin.LogWarn("[ContentSort] could not refresh the browser: " + e.Message);
            }
        }

        /// The panel is placed in screen space from the anchor's world corners, so
        /// it tracks however the UI has been scaled rather than a fixed pixel box.
        /// The row height follows the anchor's own scale the same way.
        void ComputeRects(int count)
        {
            Vector3[] c = new Vector3[4];
            _anchor.GetWorldCorners(c);
            Canvas canvas = _anchor.GetComponentInParent<Canvas>();
            // Screen Space Overlay canvases need a null camera for WorldToScreenPoint. Other modes
            // use the canvas camera.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            // Corner 0 is bottom-left and corner 2 is top-right, in screen space with y pointing
            // up.
            Vector2 p0 = RectTransformUtility.WorldToScreenPoint(cam, c[0]);
            Vector2 p1 = RectTransformUtility.WorldToScreenPoint(cam, c[2]);

            // How many screen pixels a unit of the anchor's own size works out to.
            float width = Mathf.Abs(p1.x - p0.x);
            // Example: an anchor 400 units wide that covers 600 screen pixels gives a scale of
            // 1.5. That makes rh = 45, clamped to 44, and w = 315. Widths of 1 or less fall back
            // to a scale of 1 to avoid a near-zero divisor.
            float scale = (_anchor.rect.width > 1f) ? (width / _anchor.rect.width) : 1f;
            if (scale <= 0.01f) { scale = 1f; }
            float rh = Mathf.Clamp(RowHeight * scale, 20f, 44f);
            float w = Mathf.Clamp(Width * scale, 140f, 320f);

            float x = Mathf.Min(p0.x, p1.x);
            // GUI space has y pointing down, so this puts the button's top 6 px below the anchor's
            // bottom edge.
            float y = Screen.height - Mathf.Min(p0.y, p1.y) + 6f;

            _buttonRect = new Rect(x, y, w, rh);
            _itemRects.Clear();
            // Items stack under the button, one row high each with a 2 px gap, all with the
            // button's width.
            for (int i = 0; i < count; i++) { _itemRects.Add(new Rect(x, _buttonRect.yMax + i * (rh + 2f), w, rh)); }
        }

        /// Raycast blocker behind the panel so a click while it is open cannot fall
        /// through to the button or search field underneath.
        void UpdateBlocker(bool active)
        {
            if (_blocker == null)
            {
                // The blocker is created lazily on the anchor's canvas. With no canvas above the
                // anchor, no blocker is made and clicks are not blocked.
                Canvas canvas = _anchor != null ? _anchor.GetComponentInParent<Canvas>() : null;
                if (canvas == null) { return; }

                _blocker = new GameObject("ContentSortClickBlocker", typeof(RectTransform), typeof(Image));
                _blocker.transform.SetParent(canvas.transform, false);
                RectTransform rt = _blocker.transform as RectTransform;
                // Anchors at 0 and 1 with zero offsets stretch it over the whole canvas.
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;

                Image img = _blocker.GetComponent<Image>();
                // Fully transparent but still a raycast target, so it catches uGUI clicks without
                // showing.
                img.color = new Color(0f, 0f, 0f, 0f);
                img.raycastTarget = true;
                _blocker.SetActive(false);
            }

            // The active state is set only when it changes. Moving it to last sibling each time it
            // turns on keeps it above anything added to the canvas since.
            if (_blocker.activeSelf != active)
            {
                _blocker.SetActive(active);
                // Put it above the rest of the canvas; the panel itself is drawn
                // from OnGUI on top of it.
                if (active) { try { _blocker.transform.SetAsLastSibling(); } catch { } }
            }
        }

        void DrawPill(Rect rect, Color color)
        {
            float radius = Mathf.Clamp(rect.height * 0.28f, 3f, 12f);
            // A white texture tinted by color. The corner radius grows with the row height, kept
            // between 3 and 12 px.
            GUI.DrawTexture(rect, _white, ScaleMode.StretchToFill, true, 0f, color, 0f, radius);
        }

        void DrawLabel(Rect rect, string text)
        {
            // The style is shared, so the colour must be set back to white after the shadow pass.
            // Otherwise the main text would be drawn at 35% black.
            _style.normal.textColor = new Color(0f, 0f, 0f, 0.35f);
            GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), text, _style);
            _style.normal.textColor = Color.white;
            GUI.Label(rect, text, _style);
        }

        void EnsureResources()
        {
            if (_white == null)
            {
                // HideAndDontSave keeps the texture from being unloaded with a scene or saved with
                // it, so it survives page changes.
                _white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
                Color[] px = new Color[16];
                for (int i = 0; i < px.Length; i++) { px[i] = Color.white; }
                _white.SetPixels(px);
                _white.Apply();
            }

            if (_style == null)
            {
                _style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, richText = false, clipping = TextClipping.Clip };
                Font f = GetFont();
                if (f != null) { _style.font = f; }
            }

            // The font size only changes when the row height does.
            if (!Mathf.Approximately(_styleHeight, _buttonRect.height))
            {
                _styleHeight = _buttonRect.height;
                _style.fontSize = Mathf.RoundToInt(Mathf.Clamp(_buttonRect.height * 0.55f, 11f, 20f));
            }
        }

        static Font _font;
        static bool _fontTried;

        /// A font with CJK glyphs, since Unity's built-in default has none.
        static Font GetFont()
        {
            // Only one attempt is made. If it fails, _font stays null and the style keeps the
            // skin's font.
            if (_fontTried) { return _font; }
            _fontTried = true;
            try { _font = Font.CreateDynamicFontFromOSFont(new[] { "Microsoft YaHei UI", "Microsoft YaHei", "SimHei", "Segoe UI", "Arial" }, 16); }
            catch { _font = null; }
            return _font;
        }

        static Vector2 GuiMouse()
        {
            Vector2 m = Input.mousePosition;
            // Input has y pointing up and GUI has y pointing down, so y is flipped to compare
            // against the rects.
            return new Vector2(m.x, Screen.height - m.y);
        }

        /*------------------------------------ visibility test ------------------------------------*/

        /// Active, not hidden by a canvas or canvas group above it, and with a
        /// real rect on screen.
        static bool IsVisible(RectTransform rect, out float area)
        {
            area = 0f;
            if (rect == null || !rect.gameObject.activeInHierarchy) { return false; }

            // A disabled Canvas or a faded CanvasGroup makes everything it covers
            // invisible to the player while the GameObjects under it still report
            // active.
            Transform walker = rect;
            int guard = 0;
            // The walk stops after ten ancestors, so a disabled canvas or faded group higher up
            // than that is not seen.
            while (walker != null && guard++ < 10)
            {
                Canvas canvas = walker.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) { return false; }

                CanvasGroup group = walker.GetComponent<CanvasGroup>();
                // An alpha of 0.01 or less counts as hidden.
                if (group != null && group.alpha <= 0.01f) { return false; }

                walker = walker.parent;
            }

            Vector3[] c = new Vector3[4];
            rect.GetWorldCorners(c);
            Canvas owner = rect.GetComponentInParent<Canvas>();
            Camera cam = owner != null && owner.renderMode != RenderMode.ScreenSpaceOverlay ? owner.worldCamera : null;
            Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, c[0]);
            Vector2 max = RectTransformUtility.WorldToScreenPoint(cam, c[2]);

            // Clipped to the screen, so a field partly off screen only counts its visible part.
            float left = Mathf.Max(0f, Mathf.Min(min.x, max.x));
            float right = Mathf.Min(Screen.width, Mathf.Max(min.x, max.x));
            float bottom = Mathf.Max(0f, Mathf.Min(min.y, max.y));
            float top = Mathf.Min(Screen.height, Mathf.Max(min.y, max.y));

            // The visible part must be at least RowHeight (30 px) wide and 8 px tall.
            if (right - left < RowHeight || top - bottom < 8f) { return false; }

            area = (right - left) * (top - bottom);
            return true;
        }
    }

    internal enum ContentKind
    {
        Units,
        Factions,
        Battles,
        Campaigns,
        Maps,
    }
}

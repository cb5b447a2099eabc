// Stand-in for Totally Accurate Battle Simulator: the user content database, the custom
// content menu and the faction editor, built in code in place of the game's scene.
// Methods that src/ patches are NoInlining, so no inlined call skips a patch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DM;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using LevelCreator;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DM
{
    // One item of user content: one file of the content folder.
    public class UserContent
    {
        public DataEntity Entity { get; set; }
        public string FilePath { get; set; }
        public virtual string Caption { get { return Entity.Name; } }
    }

    public class ContentDatabase
    {
        public static ContentDatabase Instance { get; private set; }
        readonly string _folder;

        public ContentDatabase(string folder)
        {
            _folder = folder;
            Instance = this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<UnitBlueprint> GetUserUnitBlueprintsByNamePartAndType(string namePart)
        {
            return Read<UnitBlueprint>("Units", namePart, LoadCost);
        }

        // A unit file holds its cost.
        static void LoadCost(UnitBlueprint unit, string text)
        {
            uint.TryParse(text.Trim(), out unit.Cost);
        }

        // A faction file names its units, one a line.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Faction> GetUserFactionsByNamePartAndType(string namePart)
        {
            var units = Read<UnitBlueprint>("Units", null, LoadCost);
            return Read<Faction>("Factions", namePart, (faction, text) => faction.Units = text
                .Split('\n').Select(line => units.FirstOrDefault(u => u.Entity.Name == line.Trim()))
                .Where(u => u != null).ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TABSCampaignLevelAsset> GetUserCampaignLevelsByFilter(string filter)
        {
            return Read<TABSCampaignLevelAsset>("Battles", filter, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TABSCampaignAsset> GetUserCampaignsByFilter(string filter)
        {
            return Read<TABSCampaignAsset>("Campaigns", filter, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<CustomMap> GetUserMapsByFilter(string filter)
        {
            return Read<CustomMap>("Maps", filter, null);
        }

        // <kind>/<name>.txt whose name holds the filter, in file-name order.
        List<T> Read<T>(string kind, string namePart, Action<T, string> load) where T : UserContent, new()
        {
            var items = new List<T>();
            string folder = Path.Combine(_folder, kind);
            if (!Directory.Exists(folder)) return items;
            foreach (string path in Directory.GetFiles(folder, "*.txt").OrderBy(p => p, StringComparer.Ordinal))
            {
                string name = Path.GetFileNameWithoutExtension(path);
                if (name.IndexOf(namePart ?? string.Empty, StringComparison.OrdinalIgnoreCase) < 0) continue;
                var item = new T { Entity = new DataEntity { Name = name, GUID = kind + "/" + name }, FilePath = path };
                if (load != null) load(item, File.ReadAllText(path));
                items.Add(item);
            }
            return items;
        }
    }
}

namespace Landfall.TABS
{
    public class DataEntity
    {
        public string Name { get; set; }
        public string GUID { get; set; }
    }

    public class UnitBlueprint : UserContent
    {
        internal uint Cost;

        public uint GetUnitCost(bool includeUpgrades) { return Cost; }
        public override string Caption { get { return Entity.Name + " (" + Cost + ")"; } }
    }

    public class Faction : UserContent
    {
        public UnitBlueprint[] Units { get; set; }
        public override string Caption { get { return Entity.Name + " (" + Units.Sum(u => u.Cost) + ")"; } }
    }

    // A unit's button in the faction row; a click on it takes the unit out.
    public class UnitButtonBase : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        internal FactionCreatorManager Manager;
        internal UnitBlueprint Unit;

        public UnitBlueprint GetUnit() { return Unit; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPointerClick(PointerEventData eventData) { Manager.Remove(this); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSubmit(BaseEventData eventData) { Manager.Remove(this); }
    }

    public class FactionCreatorManager : MonoBehaviour
    {
        class AddedUnit
        {
            public UnitBlueprint unit;
            public UnitButtonBase spawnedButton;
        }

        public bool isOpen;
        public Transform FactionListParent;
        internal GameObject Panel;
        readonly List<AddedUnit> addedUnits = new List<AddedUnit>();
        Color factionColor = new Color(0.8f, 0.1f, 0.1f, 1f);

        public void Open(Faction faction)
        {
            isOpen = true;
            Panel.SetActive(true);
            LoadFaction(faction ?? new Faction { Units = new UnitBlueprint[0] });
        }

        public void Close()
        {
            isOpen = false;
            Panel.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnClickUnit(UnitBlueprint unit) { Add(unit); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadFaction(Faction faction)
        {
            foreach (var added in addedUnits) Destroy(added.spawnedButton.gameObject);
            addedUnits.Clear();
            foreach (var unit in faction.Units) Add(unit);
        }

        public Color GetFactionColor() { return factionColor; }

        // The COLOR button's call. There is no colour picker here: the colour moves on.
        public void OpenColorPicker() { factionColor = new Color(factionColor.g, factionColor.b, factionColor.r, 1f); }

        void Add(UnitBlueprint unit)
        {
            var go = new GameObject(unit.Entity.Name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(FactionListParent, false);
            var button = go.AddComponent<UnitButtonBase>();
            button.Manager = this;
            button.Unit = unit;
            addedUnits.Add(new AddedUnit { unit = unit, spawnedButton = button });
        }

        internal void Remove(UnitButtonBase button)
        {
            addedUnits.RemoveAll(a => a.spawnedButton == button);
            Destroy(button.gameObject);
        }
    }

    // The game's start: the content folder and the scene with the menu and the editor.
    public static class Game
    {
        public static CustomContetnManager Menu { get; private set; }
        public static FactionCreatorManager Editor { get; private set; }

        public static void Start(string contentFolder)
        {
            new ContentDatabase(contentFolder);
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            Menu = canvas.AddComponent<CustomContetnManager>();
            var browsers = new[] { typeof(CustomContentUnitBrowser), typeof(CustomContentFactionBrowser),
                typeof(CustomContentBattleBrowser), typeof(CustomContentCampaignBrowser), typeof(CustomContentLevelBrowser) };
            foreach (var type in browsers)
            {
                var page = FullScreen(type.Name.Replace("CustomContent", string.Empty).Replace("Browser", "Page"), canvas.transform);
                var browser = (CustomContentGridBrowser)page.AddComponent(type);
                browser.filterInputField = TopLeft("SearchField", page.transform, new Vector2(40f, -40f), new Vector2(400f, 40f), typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
                browser.CurrentLayoutGroup = TopLeft("Tiles", page.transform, new Vector2(40f, -100f), new Vector2(1840f, 940f), typeof(GridLayoutGroup)).GetComponent<GridLayoutGroup>();
                browser.CurrentLayoutGroup.cellSize = new Vector2(300f, 60f);
                browser.CurrentLayoutGroup.spacing = new Vector2(10f, 10f);
                page.SetActive(false);
                Menu.Pages.Add(new CustomContetnManager.Page { PageObject = page });
            }

            Editor = TopLeft("FactionCreator", canvas.transform, Vector2.zero, Vector2.zero).AddComponent<FactionCreatorManager>();
            Editor.Panel = FullScreen("FactionEditor", Editor.transform);
            var toolbar = TopLeft("Toolbar", Editor.Panel.transform, new Vector2(40f, -40f), new Vector2(600f, 50f));
            ToolbarButton("IconButton", "ICON", toolbar.transform, 0f);
            var color = ToolbarButton("ColorButton", "COLOR", toolbar.transform, 180f);
            color.onClick.AddPersistentListener(Editor, "OpenColorPicker");
            TopLeft("Swatch", color.transform, new Vector2(130f, -15f), new Vector2(20f, 20f), typeof(Image));
            var row = TopLeft("FactionList", Editor.Panel.transform, new Vector2(40f, -140f), new Vector2(1840f, 120f), typeof(GridLayoutGroup));
            row.GetComponent<GridLayoutGroup>().spacing = new Vector2(10f, 10f);
            Editor.FactionListParent = row.transform;
            Editor.Panel.SetActive(false);
        }

        static Button ToolbarButton(string name, string label, Transform toolbar, float x)
        {
            var button = TopLeft(name, toolbar, new Vector2(x, 0f), new Vector2(160f, 50f), typeof(Image), typeof(Button));
            var text = FullScreen("Label", button.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            text.text = label;
            return button.GetComponent<Button>();
        }

        static GameObject TopLeft(string name, Transform parent, Vector2 position, Vector2 size, params Type[] components)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            var rect = (RectTransform)go.transform;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject FullScreen(string name, Transform parent, Type graphic = null)
        {
            var go = new GameObject(name, typeof(RectTransform), graphic ?? typeof(Image));
            var rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}

namespace Landfall.TABS.Workshop
{
    public class TABSCampaignLevelAsset : UserContent { }
    public class TABSCampaignAsset : UserContent { }
}

namespace LevelCreator
{
    public class CustomMap : UserContent { }
}

public static class Localizer
{
    static string m_locale = "ENGLISH";

    public static CultureInfo ActiveCultureInfo { get; private set; } = CultureInfo.GetCultureInfo("en");

    public static void SetLanguage(string culture)
    {
        ActiveCultureInfo = CultureInfo.GetCultureInfo(culture);
        m_locale = ActiveCultureInfo.EnglishName.ToUpperInvariant();
    }
}

// One page of the custom content menu; the class name says its kind.
public abstract class CustomContentGridBrowser : MonoBehaviour
{
    public TMP_InputField filterInputField;
    public GridLayoutGroup CurrentLayoutGroup;

    protected abstract IEnumerable<UserContent> Items(string filter);

    // The tiles are built anew from the page's getter, in the order it returns.
    public void Refresh()
    {
        var tiles = CurrentLayoutGroup.transform;
        while (tiles.childCount > 0) Destroy(tiles.GetChild(0).gameObject);
        foreach (var item in Items(filterInputField.text))
            new GameObject(item.Caption, typeof(RectTransform), typeof(Image)).transform.SetParent(tiles, false);
    }
}

public class CustomContentUnitBrowser : CustomContentGridBrowser
{
    protected override IEnumerable<UserContent> Items(string filter) { return ContentDatabase.Instance.GetUserUnitBlueprintsByNamePartAndType(filter); }
}

public class CustomContentFactionBrowser : CustomContentGridBrowser
{
    protected override IEnumerable<UserContent> Items(string filter) { return ContentDatabase.Instance.GetUserFactionsByNamePartAndType(filter); }
}

public class CustomContentBattleBrowser : CustomContentGridBrowser
{
    protected override IEnumerable<UserContent> Items(string filter) { return ContentDatabase.Instance.GetUserCampaignLevelsByFilter(filter); }
}

public class CustomContentCampaignBrowser : CustomContentGridBrowser
{
    protected override IEnumerable<UserContent> Items(string filter) { return ContentDatabase.Instance.GetUserCampaignsByFilter(filter); }
}

public class CustomContentLevelBrowser : CustomContentGridBrowser
{
    protected override IEnumerable<UserContent> Items(string filter) { return ContentDatabase.Instance.GetUserMapsByFilter(filter); }
}

public class CustomContetnManager : MonoBehaviour
{
    public class Page
    {
        public GameObject PageObject;
    }

    internal readonly List<Page> Pages = new List<Page>();
    Page currentPage;

    public void OpenPage(int index)
    {
        currentPage = Pages[index];
        foreach (var page in Pages) page.PageObject.SetActive(page == currentPage);
        currentPage.PageObject.GetComponent<CustomContentGridBrowser>().Refresh();
    }

    public void Close()
    {
        currentPage = null;
        foreach (var page in Pages) page.PageObject.SetActive(false);
    }
}

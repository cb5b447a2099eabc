// The start: does the host's part. It starts the stand-in game on a content folder, loads
// the plugin through the stand-in Chainloader as BepInEx would, then reads player actions,
// one a line, from standard input and prints the screen after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Bootstrap;
using DM;
using Landfall.TABS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// The array order gives the page number passed to Game.Menu.OpenPage: "units" is 0 and "maps"
    /// is 4.
    /// </summary>
    static readonly string[] PageWords = { "units", "factions", "battles", "campaigns", "maps" };

    public static void Start(string contentFolder)
    {
        // The plugin is added before the game starts, so its Awake, which AddComponent sends at
        // once, runs first.
        Chainloader.LoadPlugins(typeof(FactionUnitSort.Plugin).Assembly);
        Game.Start(contentFolder);
        // Player.Run(3f) is Mathf.RoundToInt(3 / 0.1) = 30 frames, each with Update and then
        // OnGUI.
        Player.Run(3f);
    }

    // One player action, then a few seconds of game time; returns what it printed.
    public static string Do(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return string.Empty;
        string said = Act(words[0], words.Skip(1).ToArray());
        // A rejected action is reported with a message that begins "no ", and then no time passes
        // and no screen is printed. Other messages, such as a click report, are followed by the
        // frames and the screen.
        if (said != null && said.StartsWith("no ")) return said + "\n";
        Player.Run(3f);
        return (said != null ? said + "\n" : string.Empty) + Screen();
    }

    static string Act(string word, string[] args)
    {
        string arg = string.Join(" ", args);
        switch (word)
        {
            case "page":
                int page = Array.IndexOf(PageWords, arg);
                if (page < 0) return "no page '" + arg + "': units, factions, battles, campaigns or maps";
                Game.Menu.OpenPage(page);
                return null;
            case "editor":
                // The name-part search narrows the list, and FirstOrDefault then needs an exact,
                // case-sensitive match. An empty name is allowed and opens the editor with a null
                // faction.
                var faction = ContentDatabase.Instance.GetUserFactionsByNamePartAndType(arg).FirstOrDefault(f => f.Entity.Name == arg);
                if (faction == null && arg.Length > 0) return "no faction '" + arg + "'";
                Game.Editor.Open(faction);
                return null;
            case "add":
                var unit = ContentDatabase.Instance.GetUserUnitBlueprintsByNamePartAndType(arg).FirstOrDefault(u => u.Entity.Name == arg);
                if (unit == null) return "no unit '" + arg + "'";
                if (!Game.Editor.isOpen) return "no faction editor open";
                Game.Editor.OnClickUnit(unit);
                return null;
            case "click":
                float x, y;
                // The numbers are GUI points with the origin at the top left. They are read with
                // the current culture's number format.
                if (args.Length != 2 || !float.TryParse(args[0], out x) || !float.TryParse(args[1], out y)) return "no point: click <x> <y>";
                var hit = Player.Click(x, y);
                return "the click reached " + (hit != null ? hit.name : "nothing");
            case "press":
                // FindObjectsOfType sees only active objects, so an inactive object cannot be
                // pressed.
                var target = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == arg);
                if (target == null) return "no object '" + arg + "'";
                Player.Press(target.gameObject);
                return null;
            case "drag":
                // The row is read before the arguments are checked so that the message can give
                // its range. An empty row reads "from 0 to -1".
                var row = Row();
                int from, to;
                if (args.Length != 2 || !int.TryParse(args[0], out from) || !int.TryParse(args[1], out to)
                    || from < 0 || to < 0 || from >= row.Length || to >= row.Length)
                    return "no such places in the faction row: drag <from> <to>, from 0 to " + (row.Length - 1);
                Player.Drag(row[from].gameObject, ((RectTransform)row[to].transform).position);
                return null;
            case "language":
                bool known;
                // With predefinedOnly true, an unknown name throws CultureNotFoundException. An
                // empty name is rejected before the call.
                try { known = arg.Length > 0 && CultureInfo.GetCultureInfo(arg, true) != null; }
                catch (CultureNotFoundException) { known = false; }
                if (!known) return "no language '" + arg + "'";
                Localizer.SetLanguage(arg);
                return null;
            case "close":
                if (Game.Editor.isOpen) Game.Editor.Close();
                else Game.Menu.Close();
                return null;
            default:
                return "no action '" + word + "': page, editor, add, click, press, drag, language or close";
        }
    }

    // The faction row's unit buttons, left to right.
    public static UnitButtonBase[] Row()
    {
        // Passing false leaves out inactive buttons, so drag places count only the buttons that
        // are shown.
        return Game.Editor.FactionListParent.GetComponentsInChildren<UnitButtonBase>(false);
    }

    // The open page's tiles, the faction row, the editor's buttons and what IMGUI drew.
    public static string Screen()
    {
        var text = new StringBuilder();
        foreach (var browser in UnityEngine.Object.FindObjectsOfType<CustomContentGridBrowser>())
        {
            // Tiles are the layout group's direct children in sibling order. childCount counts
            // inactive children too, so hidden tiles are listed.
            var tiles = browser.CurrentLayoutGroup.transform;
            text.Append(browser.name).Append(':');
            for (int i = 0; i < tiles.childCount; i++) text.Append(i == 0 ? " " : ", ").Append(tiles.GetChild(i).name);
            text.AppendLine();
        }
        if (Game.Editor.isOpen)
        {
            text.AppendLine("faction row: " + string.Join(", ", Row().Select(b => b.GetUnit().Caption)));
            foreach (var button in Game.Editor.GetComponentsInChildren<Button>(false))
            {
                var label = button.GetComponentInChildren<TextMeshProUGUI>(false);
                // The first active Image found is skipped; that is the button's own Image when it
                // has one. The next one down is reported as the swatch.
                var swatch = button.transform.GetComponentsInChildren<Image>(false).Skip(1).FirstOrDefault();
                text.AppendLine("button " + button.name + " \"" + (label != null ? label.text : string.Empty) + "\" at " + GuiRect((RectTransform)button.transform)
                    + (swatch != null ? " swatch " + swatch.color : string.Empty));
            }
        }
        for (int i = 0; i < GUI.Drawn.Count; i++)
        {
            // Each label comes after its shadow; the shadow is left out.
            var drawn = GUI.Drawn[i];
            // Equal texts in a row print once, at the second entry's rect: shadow "A", label "A",
            // then "B" prints "A" at the label's rect, then "B".
            if (i + 1 == GUI.Drawn.Count || GUI.Drawn[i + 1].Text != drawn.Text) text.AppendLine("drawn \"" + drawn.Text + "\" at " + drawn.Rect);
        }
        return text.ToString();
    }

    // Screen rect in GUI terms: top-left origin.
    static Rect GuiRect(RectTransform rect)
    {
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // Corners run bottom-left, top-left, top-right, bottom-right. For x 50 to 250 and y 100 to
        // 140 on a 1080-pixel-high screen, this gives Rect(50, 940, 200, 40).
        return new Rect(corners[1].x, UnityEngine.Screen.height - corners[1].y, corners[2].x - corners[1].x, corners[1].y - corners[0].y);
    }
}

internal static class Program
{
    static int Main(string[] args)
    {
        Host.Start(args.Length > 0 ? args[0] : Path.Combine(Here(), "content"));
        string line;
        while ((line = Console.ReadLine()) != null) Console.Write(Host.Do(line));
        return 0;
    }

    /// <summary>
    /// CallerFilePath fills in this source file's path at compile time, so the default content
    /// folder is found beside the source, not where the program runs.
    /// </summary>
    static string Here([CallerFilePath] string path = "")
    {
        return Path.GetDirectoryName(path);
    }
}

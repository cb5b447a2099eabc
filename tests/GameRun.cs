/*
 * Builds the shared test fixture. The constructor sends console output into Log, points BepInEx's
 * game root at a fresh temporary folder and writes the content files. Start then writes the
 * player's config file, if one is given, and boots the game through Host. The helpers read back
 * the grid tiles, the IMGUI labels and the faction row. Dispose undoes all of this, so the next
 * test sees none of this one's state.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using FactionUnitSort;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using Xunit;

// The engine and the loader are one world per process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FactionUnitSort.Tests
{
    // Each test starts the game anew in a folder of its own and loads the plugin as
    // BepInEx does; the content has known costs and write times (minutes).
    public abstract class GameRun : IDisposable
    {
        /// <summary>
        /// Each instance gets a new temporary folder, so tests never share content or settings
        /// files.
        /// </summary>
        protected readonly string Root = Directory.CreateTempSubdirectory("factionunitsort").FullName;
        protected readonly StringWriter Log = new StringWriter();
        readonly TextWriter _console = Console.Out;

        protected GameRun()
        {
            // Output is captured because tests check the plugin's log lines in Log. Dispose puts
            // the saved writer back.
            Console.SetOut(Log);
            Paths.GameRootPath = Root;
            // Costs and minutes are chosen so each sort gives its own order. Newest first by
            // minute is Squire (4), Archer (3), Peasant (2), Knight (1). By cost, Archer and
            // Squire tie at 140. Faction sums follow from the unit lines: Farmers 40+140=180,
            // Siege 650+140=790 and Medieval 650+140+40=830.
            Content("Units", "Archer", "140", 3);
            Content("Units", "Knight", "650", 1);
            Content("Units", "Peasant", "40", 2);
            Content("Units", "Squire", "140", 4);
            Content("Factions", "Farmers", "Peasant\nSquire", 1);
            Content("Factions", "Medieval", "Knight\nArcher\nPeasant", 2);
            Content("Factions", "Siege", "Knight\nArcher", 3);
            Content("Battles", "Bridge", "", 2);
            Content("Battles", "Castle", "", 3);
            Content("Battles", "Field", "", 1);
            Content("Campaigns", "Conquest", "", 2);
            Content("Campaigns", "Tutorial", "", 1);
            Content("Maps", "Hills", "", 1);
            Content("Maps", "Island", "", 3);
            Content("Maps", "Valley", "", 2);
        }

        protected string Cfg { get { return Path.Combine(Root, "BepInEx", "config", "obvotor.tabs.factionunitsort.cfg"); } }

        protected void Content(string kind, string name, string text, int minute)
        {
            string path = Path.Combine(Root, "content", kind, name + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // The write time is set after the text is written, since writing would stamp the file
            // with the current time.
            File.SetLastWriteTimeUtc(path, new DateTime(2026, 1, 1).AddMinutes(minute));
        }

        // cfg: the settings file as the player edited it before the start.
        protected void Start(string cfg = null)
        {
            // With no cfg, the plugin makes its own settings file on load.
            if (cfg != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Cfg));
                File.WriteAllText(Cfg, cfg);
            }
            Host.Start(Path.Combine(Root, "content"));
        }

        protected static string[] Tiles()
        {
            // Single throws unless exactly one browser is found, so this expects one page of the
            // menu to be open.
            var tiles = UnityEngine.Object.FindObjectsOfType<CustomContentGridBrowser>().Single().CurrentLayoutGroup.transform;
            return Enumerable.Range(0, tiles.childCount).Select(i => tiles.GetChild(i).name).ToArray();
        }

        // The labels IMGUI drew, without their shadows.
        protected static string[] Drawn()
        {
            // Distinct folds the repeated draws of a label into one entry.
            return GUI.Drawn.Select(d => d.Text).Distinct().ToArray();
        }

        protected static string Click(string label)
        {
            // Last takes the latest drawing with that label. The 5-unit offset puts the click
            // inside its rectangle rather than on its edge.
            var rect = GUI.Drawn.Last(d => d.Text == label).Rect;
            return Host.Do("click " + (rect.x + 5f) + " " + (rect.y + 5f));
        }

        protected static string[] RowNames()
        {
            return Host.Row().Select(b => b.name).ToArray();
        }

        // The faction's own list, which the row must match.
        protected static string[] ListNames()
        {
            return FactionUnits.List(Game.Editor).Cast<object>().Select(e => FactionUnits.UnitOf(e).Entity.Name).ToArray();
        }

        protected static Transform Find(string name)
        {
            return Game.Editor.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
        }

        public void Dispose()
        {
            // Localizer and the loaded plugin list are static and outlive the game objects, so
            // both are reset here as well as the patches and the scene.
            new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
            Player.Quit();
            Chainloader.PluginInfos.Clear();
            Localizer.SetLanguage("en");
            Console.SetOut(_console);
            Directory.Delete(Root, true);
        }
    }
}

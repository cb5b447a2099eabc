using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace FactionUnitSort.Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests : GameRun
    {
        /// <summary>
        /// Timed has a name and GetWriteTime but no file path or cost, so ContentSort can only take
        /// its time from GetWriteTime.
        /// </summary>
        public class Timed
        {
            public string Name { get; set; }
            public DateTime Stamp;
            public DateTime GetWriteTime() { return Stamp; }
        }

        /// <summary>
        /// Filed has a file path and a cost but no GetWriteTime, so its time has to come from the
        /// file.
        /// </summary>
        public class Filed
        {
            public string Name { get; set; }
            public string FilePath { get; set; }
            public uint Cost;
            public uint GetUnitCost(bool includeUpgrades) { return Cost; }
        }

        /// <summary>
        /// Once loaded through the chainloader in a test below, this plugin turns the dropdown's
        /// words Chinese.
        /// </summary>
        [BepInPlugin("test.chinese.translation", "TABS Chinese Translation", "1.0.0")]
        public class TranslationPlugin : BaseUnityPlugin { }

        [Fact]
        public void ContentSort_DefaultKeepsTheGameOrderTiesGoByName()
        {
            Start();
            var items = new[] { new Filed { Name = "b", Cost = 5 }, new Filed { Name = "c", Cost = 9 }, new Filed { Name = "a", Cost = 5 } };
            // In default mode Apply hands back the very same array, untouched.
            Assert.Same(items, ContentSort.Apply(items, ContentKind.Units));
            Plugin.CfgSortUnits.Value = Plugin.ContentSortMode.CostHigh;
            // CostHigh puts c (9) first. a and b tie at 5 and go by name, which gives "cab".
            Assert.Equal("cab", string.Concat(ContentSort.Apply(items, ContentKind.Units).Select(i => i.Name)));
        }

        [Fact]
        public void ContentSort_TimeComesFromGetWriteTimeElseTheFileAndAnUnreadableFileGoesLast()
        {
            Start("[Sorting]\nSortMaps = TimeNewest");
            var timed = new[] { new Timed { Name = "old", Stamp = new DateTime(2020, 1, 1) }, new Timed { Name = "new", Stamp = new DateTime(2024, 1, 1) } };
            // The 2024 stamp is newer than the 2020 one, so "new" leads.
            Assert.Equal("new old", string.Join(" ", ContentSort.Apply(timed, ContentKind.Maps).Select(i => i.Name)));

            var filed = new[]
            {
                new Filed { Name = "gone", FilePath = Path.Combine(Root, "missing.txt") },
                new Filed { Name = "hills", FilePath = Path.Combine(Root, "content", "Maps", "Hills.txt") },
                new Filed { Name = "island", FilePath = Path.Combine(Root, "content", "Maps", "Island.txt") },
            };
            // Island's minute 3 is newer than Hills' minute 1. The missing file has no time and
            // goes last.
            Assert.Equal("island hills gone", string.Join(" ", ContentSort.Apply(filed, ContentKind.Maps).Select(i => i.Name)));
        }

        [Fact]
        public void Dropdown_FindsThePageByVisibilityWhenTheMenuHasNoCurrentPage()
        {
            Start();
            // Child 1 of the menu is the Factions page. Turning it on directly leaves the menu's
            // current page null, so the dropdown has to find the page by which one is visible.
            // Run(3f) gives it 30 frames to attach.
            Game.Menu.transform.GetChild(1).gameObject.SetActive(true);
            Player.Run(3f);
            Assert.Contains("dropdown on the Factions page via visibility", Log.ToString());
            Click("Sort: Default  v");
            // The header plus five modes, since factions have costs.
            Assert.Equal(6, Drawn().Length);
        }

        [Fact]
        public void Dropdown_ChineseTranslationPluginMakesTheWordsChinese()
        {
            Start();
            Chainloader.LoadPlugins(typeof(TranslationPlugin).Assembly);
            Host.Do("page battles");
            Assert.Equal(new[] { "排序: 默认  v" }, Drawn());
        }

        [Fact]
        public void CostSort_KeepsTiesInOrderAndSaysWhenTheOrderWasRight()
        {
            // Squire and Archer both cost 140, and Tied lists Squire first.
            Content("Factions", "Tied", "Squire\nArcher\nPeasant", 5);
            Start();
            Host.Do("editor Tied");
            Host.Do("press FactionUnitSortCostButton");
            // Cheapest first gives Peasant 40, then the 140 tie kept in file order: Squire before
            // Archer.
            Assert.Equal(new[] { "Peasant", "Squire", "Archer" }, RowNames());
            Assert.Equal(RowNames(), ListNames());
            Assert.DoesNotContain("already correct", Log.ToString());
            Host.Do("press FactionUnitSortCostButton");
            // The second press finds nothing to move and logs that the order was already right.
            Assert.Contains("sorted 3 unit(s) by cost (cheapest first) - the order was already correct", Log.ToString());
        }

        [Fact]
        public void Move_ClampsItsTargetAndSyncSiblingsLeavesSplitParentsAlone()
        {
            Start();
            Host.Do("editor Medieval");
            // Target 99 is clamped to the last index, 2, so Knight goes to the end, and Move
            // reports true.
            Assert.True(FactionUnits.Move(Game.Editor, 0, 99));
            Assert.Equal(new[] { "Archer", "Peasant", "Knight" }, ListNames());
            Assert.Equal(ListNames(), RowNames());

            // Knight's button leaves the row, while the list still holds three units.
            Host.Row()[2].transform.SetParent(Game.Editor.transform, false);
            FactionUnits.Move(Game.Editor, 0, 1);
            Assert.Equal(new[] { "Peasant", "Archer", "Knight" }, ListNames());
            // The list swaps its first two units, but the row no longer matches the list and is
            // left as it was.
            Assert.Equal(new[] { "Archer", "Peasant" }, RowNames());
        }

        [Fact]
        public void ClickGuard_SwallowsClicksForThreeTenthsOfASecondAfterADrag()
        {
            Start();
            Host.Do("editor Medieval");
            var knight = Host.Row()[0].gameObject;
            // Dragging starts the guard. The drop point is row[1]'s position.
            Player.Drag(knight, Host.Row()[1].transform.position);
            Player.Frame();
            Player.Frame();
            // Two frames after the drag (0.2 s) the press is swallowed, and all three units stay.
            Player.Press(knight);
            Assert.Equal(3, ListNames().Length);
            Player.Frame();
            Player.Frame();
            // Four frames after the drag (0.4 s), past the 0.3 s guard, the press removes Knight.
            Player.Press(knight);
            Assert.Equal(new[] { "Archer", "Peasant" }, ListNames());
        }

        [Fact]
        public void CostButton_WithNothingToCloneWarnsOnceAndAddsNoButton()
        {
            Start();
            // Open(null) loads an empty faction. With the toolbar gone there is no button to copy,
            // and over 30 frames the warning is logged only once.
            Game.Editor.Open(null);
            UnityEngine.Object.Destroy(Find("Toolbar").gameObject);
            Player.Run(3f);
            Assert.Single(Regex.Matches(Log.ToString(), "no game button to clone was found"));
            Assert.Null(Find("FactionUnitSortCostButton"));
        }

        [Theory]
        [InlineData("Enabled", false, false, false, true)]
        [InlineData("SortButton", true, false, true, true)]
        [InlineData("DragToReorder", true, true, false, true)]
        [InlineData("VerboseLogging", true, true, true, false)]
        public void Settings_TurnTheirPartsOff(string key, bool dropdown, bool costButton, bool drag, bool infoLines)
        {
            // Each case turns one key off while units sort CostLow. The dropdown and the page sort
            // go only with Enabled. CostLow puts Peasant (40) first, and the default file order
            // puts Archer first.
            Start("[General]\n" + key + " = false\n[Sorting]\nSortUnits = CostLow");
            Host.Do("page units");
            Assert.Equal(dropdown, GUI.Drawn.Any());
            Assert.Equal(dropdown ? "Peasant (40)" : "Archer (140)", Tiles()[0]);
            Host.Do("editor Medieval");
            Assert.Equal(costButton, Find("FactionUnitSortCostButton") != null);
            Host.Do("drag 0 2");
            Assert.Equal(drag ? "Archer" : "Knight", RowNames()[0]);
            // The row keeps three units whether or not the drag moved one, so the drop never
            // removes a unit.
            Assert.Equal(3, RowNames().Length);
            // The info lines are written only while VerboseLogging is on.
            Assert.Equal(infoLines, Log.ToString().Contains("[Info   :Faction Unit Sort]"));
        }
    }
}

/*
 * Drives the plugin end to end through Host commands, one test per feature. The features are
 * loading, the sort modes of each content page, the sort dropdown, the Chinese words, the cost
 * button in the faction editor and drag reordering of the faction row. Every expected order comes
 * from the costs and write minutes that GameRun's constructor writes, so a change there changes
 * these arrays.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace FactionUnitSort.Tests
{
    // One test a job of ../shared/JOBS.md, run through the start's actions.
    public class JobTests : GameRun
    {
        [Fact]
        public void Load_BindsTheSettingsPatchesAndMakesTheHostObject()
        {
            Start();

            string cfg = File.ReadAllText(Cfg);
            // Counts the lines of the form "key = value", one per setting: 11 in all.
            Assert.Equal(11, Regex.Matches(cfg, @"^\w+ = ", RegexOptions.Multiline).Count);
            Assert.Contains("## Turn the plugin's editor additions on or off.\nEnabled = true", cfg);
            // The plugin patches nine methods of the game.
            Assert.Equal(9, new Harmony(Plugin.PluginGuid).GetPatchedMethods().Count());
            var host = Object.FindObjectsOfType<FactionUnitEditor>().Single().gameObject;
            Assert.Equal("FactionUnitSort", host.name);
            Assert.NotNull(host.GetComponent<UnitSortDropdown>());
            Assert.Contains("[Info   :Faction Unit Sort] Faction Unit Sort 1.3.0 loaded.", Log.ToString());
        }

        [Fact]
        public void UnitsPage_SortsByWriteTimeAndByCostWithTiesByName()
        {
            Start("[Sorting]\nSortUnits = TimeNewest");
            Host.Do("page units");
            // TimeNewest orders by write minute, highest first: Squire 4, Archer 3, Peasant 2,
            // Knight 1.
            Assert.Equal(new[] { "Squire (140)", "Archer (140)", "Peasant (40)", "Knight (650)" }, Tiles());

            // Setting the entry in code and opening the page again shows the mode is read at each
            // refresh, not only at start.
            Plugin.CfgSortUnits.Value = Plugin.ContentSortMode.CostHigh;
            Host.Do("page units");
            // Archer and Squire tie at 140 and are ordered by name.
            Assert.Equal(new[] { "Knight (650)", "Archer (140)", "Squire (140)", "Peasant (40)" }, Tiles());
        }

        [Fact]
        public void FactionsPage_SortsByTheSumOfTheUnitsCosts()
        {
            Start("[Sorting]\nSortFactions = CostLow");
            Host.Do("page factions");
            // CostLow orders by the sums, lowest first: 180, 790, 830.
            Assert.Equal(new[] { "Farmers (180)", "Siege (790)", "Medieval (830)" }, Tiles());
        }

        [Fact]
        public void BattlesCampaignsAndMapsPages_SortByFileTime()
        {
            Start("[Sorting]\nSortBattles = TimeNewest\nSortCampaigns = TimeOldest\nSortMaps = TimeOldest");
            Host.Do("page battles");
            // Battles go newest first (Castle 3, Bridge 2, Field 1). Campaigns and maps go oldest
            // first by their minutes.
            Assert.Equal(new[] { "Castle", "Bridge", "Field" }, Tiles());
            Host.Do("page campaigns");
            Assert.Equal(new[] { "Tutorial", "Conquest" }, Tiles());
            Host.Do("page maps");
            Assert.Equal(new[] { "Hills", "Valley", "Island" }, Tiles());
        }

        [Fact]
        public void Dropdown_PickStoresTheModeAndRefreshesAClickBesideCloses()
        {
            Start();
            Host.Do("page units");
            // Only the closed header is drawn, marked with v.
            Assert.Equal(new[] { "Sort: Default  v" }, Drawn());
            // The search field spans x 40 to 440 and y 40 to 80 on the GUI's screen.
            Assert.Equal("(40, 86, 210, 30)", GUI.Drawn.Last().Rect.ToString());
            // The click on the header lands on the plugin's blocker object, so the UI under the
            // dropdown does not take it.
            Assert.StartsWith("the click reached ContentSortClickBlocker", Click("Sort: Default  v"));
            // When open, the header shows ^ and the units page lists all five modes.
            Assert.Equal(new[] { "Sort: Default  ^", "Default order", "Newest first", "Oldest first", "Cost: high to low", "Cost: low to high" }, Drawn());

            Click("Cost: high to low");
            Assert.Equal(new[] { "Knight (650)", "Archer (140)", "Squire (140)", "Peasant (40)" }, Tiles());
            // Picking a mode writes it to the config file at once.
            Assert.Contains("SortUnits = CostHigh", File.ReadAllText(Cfg));

            Click("Sort: Cost high  v");
            // With the list reopened, a click far from it still lands on the blocker. It closes
            // the list and leaves the mode as it was.
            Assert.StartsWith("the click reached ContentSortClickBlocker", Host.Do("click 900 700"));
            Assert.Equal(new[] { "Sort: Cost high  v" }, Drawn());
            Assert.Equal(Plugin.ContentSortMode.CostHigh, Plugin.CfgSortUnits.Value);

            Host.Do("page battles");
            Click("Sort: Default  v");
            // Battles have no cost, so only the three modes without cost are offered.
            Assert.Equal(new[] { "Sort: Default  ^", "Default order", "Newest first", "Oldest first" }, Drawn());
        }

        [Fact]
        public void ChineseLanguage_TurnsTheDropdownWordsChinese()
        {
            Start();
            Host.Do("language zh-CN");
            Host.Do("page units");
            Assert.Equal(new[] { "排序: 默认  v" }, Drawn());
        }

        [Fact]
        public void CostButton_StandsBesideColorSortsTheFactionAndGoesWithTheEditor()
        {
            Start("[General]\nSortDescending = true\nSortButtonLabel = PRICE");
            Host.Do("editor Medieval");
            var color = Find("ColorButton");
            var cost = Find("FactionUnitSortCostButton");
            // The cost button is placed right after ColorButton among its siblings, at the x
            // offset the test expects.
            Assert.Equal(color.GetSiblingIndex() + 1, cost.GetSiblingIndex());
            Assert.Equal(color.position.x + 169.6f, cost.position.x, 2);
            Assert.Equal("PRICE", cost.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text);
            // The second Image in the cost button, the copied swatch, takes the faction's colour.
            Assert.Equal(Game.Editor.GetFactionColor(), cost.GetComponentsInChildren<UnityEngine.UI.Image>(true)[1].color);

            var colour = Game.Editor.GetFactionColor();
            // SortDescending puts the dearest unit first: Knight 650, Archer 140, Peasant 40. The
            // colour is checked because COLOR's listener changes it on every call, so an unchanged
            // colour shows the press did not reach that listener.
            Host.Do("press FactionUnitSortCostButton");
            Assert.Equal(new[] { "Knight", "Archer", "Peasant" }, RowNames());
            Assert.Equal(colour, Game.Editor.GetFactionColor());
            Assert.Equal(RowNames(), ListNames());

            Host.Do("close");
            // Closing the editor takes the added button away with it.
            Assert.Null(Find("FactionUnitSortCostButton"));
        }

        [Fact]
        public void Drag_MovesLoadedAndAddedUnitsAndSwallowsOnlyTheReleaseClick()
        {
            Start();
            Host.Do("editor Medieval");
            Host.Do("add Squire");

            // Moves row index 0 (Knight) to index 2. The dropped button's scale is back to one
            // afterwards.
            Host.Do("drag 0 2");
            Assert.Equal(new[] { "Archer", "Peasant", "Knight", "Squire" }, RowNames());
            Assert.Equal(Vector3.one, Host.Row()[2].transform.localScale);
            // Index 3, the added Squire, goes to the front, so added units move like loaded ones,
            // and the list follows the row.
            Host.Do("drag 3 0");
            Assert.Equal(new[] { "Squire", "Archer", "Peasant", "Knight" }, RowNames());
            Assert.Equal(RowNames(), ListNames());

            // A later press still removes a unit, so only the release click of a drag is
            // swallowed.
            Host.Do("press Archer");
            Assert.Equal(new[] { "Squire", "Peasant", "Knight" }, ListNames());
        }
    }
}

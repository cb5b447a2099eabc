/*
 * Entry point for the mod. Awake binds every setting, applies the Harmony patch classes, and
 * creates one persistent GameObject that carries the FactionUnitEditor and UnitSortDropdown
 * components. The config entries and Log are static, so the patches and components read them
 * straight from Plugin; they are valid only once Awake has run. ConfigFor maps a content kind to
 * its sort setting. The two log helpers route messages according to the verbose switch.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace FactionUnitSort
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("TotallyAccurateBattleSimulator.exe")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance ID in Awake, so it identifies this mod's patches.
        /// </summary>
        public const string PluginGuid = "obvotor.tabs.factionunitsort";
        public const string PluginName = "Faction Unit Sort";
        public const string PluginVersion = "1.3.0";

        /// <summary>
        /// Assigned first in Awake. The log helpers return early while it is still null, so any
        /// message sent before that is dropped.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Master switch read on every call: each content postfix and the editor's Update return
        /// immediately when it is false.
        /// </summary>
        internal static ConfigEntry<bool> CfgEnabled;
        internal static ConfigEntry<bool> CfgDragReorder;
        internal static ConfigEntry<bool> CfgSortButton;
        /// <summary>
        /// Read when the COST button is clicked, so a change applies to the next click without
        /// recreating the button.
        /// </summary>
        internal static ConfigEntry<bool> CfgSortDescending;
        /// <summary>
        /// Reapplied to the cloned button on every editor scan, so an edited label shows up while
        /// the editor is open.
        /// </summary>
        internal static ConfigEntry<string> CfgSortLabel;
        // All the content lists offer the same small vocabulary (ContentSortMode) and
        // each one keeps its own section, so turning the units list one way never
        // decides how any other list is sorted.
        internal static ConfigEntry<ContentSortMode> CfgSortUnits;
        internal static ConfigEntry<ContentSortMode> CfgSortFactions;
        internal static ConfigEntry<ContentSortMode> CfgSortBattles;
        internal static ConfigEntry<ContentSortMode> CfgSortCampaigns;
        internal static ConfigEntry<ContentSortMode> CfgSortMaps;
        /// <summary>
        /// When false, LogInfo demotes its messages to debug level; warnings and errors are
        /// unaffected.
        /// </summary>
        internal static ConfigEntry<bool> CfgVerbose;

        void Awake()
        {
            Log = Logger;

            CfgEnabled = Config.Bind("General", "Enabled", true,
                "Turn the plugin's editor additions on or off.");
            CfgDragReorder = Config.Bind("General", "DragToReorder", true,
                "Drag a unit in the faction row to move it to any position, instead of only ever appending to the right end.");
            CfgSortButton = Config.Bind("General", "SortButton", true,
                "Add a COST button (cloned from the game's colour button) that sorts the faction's units by their cost.");
            CfgSortDescending = Config.Bind("General", "SortDescending", false,
                "Sort direction for the COST button. false = cheapest first, true = most expensive first.");
            CfgSortLabel = Config.Bind("General", "SortButtonLabel", "COST",
                "Text shown on the added sort button. Matches the game's own short button labels (COLOR, ICON, ...), so 'COST' or e.g. a Chinese label both work.");
            CfgSortUnits = Config.Bind("Sorting", "SortUnits", ContentSortMode.Default,
                "Order of your own units (UNITS page). Written by the dropdown next to the search box.");
            CfgSortFactions = Config.Bind("Sorting", "SortFactions", ContentSortMode.Default,
                "Order of your own factions (FACTION page). Time comes from the faction file, cost is the sum of the faction's units.");
            CfgSortBattles = Config.Bind("Sorting", "SortBattles", ContentSortMode.Default,
                "Order of your own battles (BATTLE page), by file time.");
            CfgSortCampaigns = Config.Bind("Sorting", "SortCampaigns", ContentSortMode.Default,
                "Order of your own campaigns (CAMPAIGN page), by file time.");
            CfgSortMaps = Config.Bind("Sorting", "SortMaps", ContentSortMode.Default,
                "Order of your own maps (MAP page), by file time.");
            CfgVerbose = Config.Bind("General", "VerboseLogging", true,
                "Log details (useful when reporting a problem).");

            // All patch classes are applied inside one try. If one throws, the ones after it are
            // skipped, those already applied stay in place, and only the error is logged.
            var harmony = new Harmony(PluginGuid);
            try
            {
                harmony.PatchAll(typeof(UnitAddedPatch));
                harmony.PatchAll(typeof(FactionLoadedPatch));
                harmony.PatchAll(typeof(ClickSuppressPatch));
                harmony.PatchAll(typeof(SubmitSuppressPatch));
                harmony.PatchAll(typeof(UnitListSortPatch));
                harmony.PatchAll(typeof(FactionListSortPatch));
                harmony.PatchAll(typeof(BattleListSortPatch));
                harmony.PatchAll(typeof(CampaignListSortPatch));
                harmony.PatchAll(typeof(MapListSortPatch));
                LogInfo("Harmony patches applied (faction editor + five custom content sorters).");
            }
            catch (System.Exception ex)
            {
                Log.LogError("Could not apply the Harmony patches: " + ex);
            }

            // DontDestroyOnLoad keeps the host and its components alive across scene changes, so
            // the editor button and the dropdown keep polling in whatever scene is loaded.
            var host = new GameObject("FactionUnitSort");
            Object.DontDestroyOnLoad(host);
            host.AddComponent<FactionUnitEditor>();
            host.AddComponent<UnitSortDropdown>();

            LogInfo("Faction Unit Sort " + PluginVersion + " loaded.");
        }

        /// <summary>
        /// Units, and any kind not listed here, fall through to the default branch and use
        /// CfgSortUnits.
        /// </summary>
        internal static ConfigEntry<ContentSortMode> ConfigFor(ContentKind kind)
        {
            switch (kind)
            {
                case ContentKind.Factions: return CfgSortFactions;
                case ContentKind.Battles: return CfgSortBattles;
                case ContentKind.Campaigns: return CfgSortCampaigns;
                case ContentKind.Maps: return CfgSortMaps;
                default: return CfgSortUnits;
            }
        }

        internal static void LogInfo(string message)
        {
            if (Log == null) return;
            // A null CfgVerbose, as before binding, counts as verbose and logs at info level.
            if (CfgVerbose != null && !CfgVerbose.Value) Log.LogDebug(message);
            else Log.LogInfo(message);
        }

        internal static void LogWarn(string message)
        {
            if (Log != null) Log.LogWarning(message);
        }

        /// <summary>
        /// Default makes ContentSort.Apply hand back the getter's own result. The time modes order
        /// by write time and the cost modes by unit cost; newest and highest mean descending.
        /// </summary>
        public enum ContentSortMode
        {
            Default = 0,
            TimeNewest = 1,
            TimeOldest = 2,
            CostHigh = 3,
            CostLow = 4,
        }
    }
}

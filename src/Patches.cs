using System;
using HarmonyLib;
using Landfall.TABS;

namespace FactionUnitSort
{
    /// <summary>
    /// FactionCreatorManager.OnClickUnit is called when a unit is added to the row.
    /// The newest button in the row gets a drag handler; entries that already have
    /// one are left alone.
    /// </summary>
    [HarmonyPatch(typeof(Landfall.TABS.FactionCreatorManager), "OnClickUnit")]
    internal static class UnitAddedPatch
    {
        [HarmonyPostfix]
        internal static void Postfix(Landfall.TABS.FactionCreatorManager __instance)
        {
            // The settings are read on every call, so a changed setting applies to the next click.
            // Errors are logged instead of being thrown into the game's method, which has already
            // run.
            if (!Plugin.CfgEnabled.Value || !Plugin.CfgDragReorder.Value) return;
            try { FactionUnits.AttachDragToNewest(__instance); }
            catch (Exception ex) { Plugin.LogWarn("[FactionSort] could not attach the drag handler: " + ex.Message); }
        }
    }

    /// <summary>
    /// After LoadFaction every unit button in the row that lacks a drag handler
    /// gets one.
    /// </summary>
    [HarmonyPatch(typeof(Landfall.TABS.FactionCreatorManager), "LoadFaction")]
    internal static class FactionLoadedPatch
    {
        [HarmonyPostfix]
        internal static void Postfix(Landfall.TABS.FactionCreatorManager __instance)
        {
            if (!Plugin.CfgEnabled.Value || !Plugin.CfgDragReorder.Value) return;
            try
            {
                int added = FactionUnits.AttachDragToAll(__instance);
                // Nothing is logged when every button already had a handler.
                if (added > 0) Plugin.LogInfo("[FactionSort] " + added + " unit(s) can be dragged");
            }
            catch (Exception ex) { Plugin.LogWarn("[FactionSort] could not attach the drag handlers: " + ex.Message); }
        }
    }

    /// <summary>
    /// A click fires on release after a drag, so a drop would otherwise also be a
    /// click on the unit button.  The handler refuses to run right after a drag.
    /// </summary>
    [HarmonyPatch(typeof(UnitButtonBase), "OnPointerClick")]
    internal static class ClickSuppressPatch
    {
        [HarmonyPrefix]
        internal static bool Prefix() { return !UnitDragReorder.SuppressClick; }
    }

    /// <summary>
    /// The same guard for OnSubmit on unit buttons.
    /// </summary>
    [HarmonyPatch(typeof(UnitButtonBase), "OnSubmit")]
    internal static class SubmitSuppressPatch
    {
        [HarmonyPrefix]
        internal static bool Prefix() { return !UnitDragReorder.SuppressClick; }
    }
}

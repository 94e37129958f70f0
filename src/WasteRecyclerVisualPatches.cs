using HarmonyLib;
using Mafi.Unity.Entities;
using System;
using System.Reflection;
using UnityEngine;

namespace TorvaRel;

/// <summary>
/// Harmony patch on EntityMb.Initialize — runs after the game has finished constructing an entity
/// GameObject. We use this to attach our visual mutation MB, which tints and scales the entity.
/// </summary>
public static class WasteRecyclerVisualPatches
{
    public static void ApplyPatches(Harmony harmony)
    {
        try
        {
            // Patch Initialize as found on EntityMb and rely on the component check to dedupe.
            MethodInfo initMethod = typeof(EntityMb).GetMethod(
                "Initialize",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

            if (initMethod != null)
            {
                MethodInfo patchMethod = typeof(WasteRecyclerVisualPatches).GetMethod(
                    nameof(OnEntityInitialized),
                    BindingFlags.NonPublic | BindingFlags.Static);
                // A postfix runs after Initialize, when the entity and its GameObject are set up.
                harmony.Patch(initMethod, postfix: new HarmonyMethod(patchMethod));
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Called for every entity, so it bails out early and swallows errors to keep other entities'
    /// initialization unaffected.
    /// </summary>
    private static void OnEntityInitialized(EntityMb __instance)
    {
        try
        {
            if (__instance == null) return;
            Mafi.Core.Entities.IEntity entity = __instance.Entity;
            if (entity == null || entity.Prototype == null) return;

            // Only apply to our recycler (compare by prototype ID).
            if (entity.Prototype.Id.Value != ColibriIds.Machines.WasteRecycler.Value)
                return;

            GameObject go = __instance.gameObject;
            if (go == null) return;

            // Only attach our visual MB once per entity.
            if (go.GetComponent<WasteRecyclerVisualMb>() != null)
                return;

            go.AddComponent<WasteRecyclerVisualMb>();
        }
        catch (Exception) { }
    }
}

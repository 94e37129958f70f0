/*
 * Serves as the mod's entry point: the constructor makes sure a config.json exists in the mod's
 * root folder before building the JSON config, and RegisterPrototypes installs the Harmony visual
 * patches once, then registers the recycler's data. Dispose removes the patches by the same
 * Harmony ID and clears the static flag, so a later instance can patch again. The remaining
 * interface members do nothing.
 */
using Mafi;
using Mafi.Collections;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using HarmonyLib;
using System;
using System.IO;

namespace TorvaRel;

public sealed class TorvaRelMod : IMod, IDisposable
{
    private static Harmony? s_harmony;
    private static bool s_patchesApplied;

    public bool IsUiOnly => false;

    public Option<IConfig> ModConfig { get; set; }

    public ModManifest Manifest { get; }
    public ModJsonConfig JsonConfig { get; }

    public TorvaRelMod(ModManifest manifest)
    {
        Manifest = manifest;

        string configPath = Path.Combine(manifest.RootDirectoryPath, "config.json");
        if (!File.Exists(configPath))
        {
            // Writes an empty JSON object only when no file exists, so an existing config is never
            // overwritten.
            File.WriteAllText(configPath, "{}");
        }

        JsonConfig = new ModJsonConfig(this);
    }

    public void RegisterPrototypes(ProtoRegistrator registrator)
    {
        // Register Harmony patches for visual prefab mutation (runs once).
        if (!s_patchesApplied)
        {
            // The flag is set before patching, so a failed ApplyPatches is not retried on a later
            // registration.
            s_patchesApplied = true;
            s_harmony = new Harmony("com.torvarel.mod");
            WasteRecyclerVisualPatches.ApplyPatches(s_harmony);
        }

        registrator.RegisterData<WasteRecyclerData>();
    }

    public void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool gameWasLoaded) { }
    public void EarlyInit(DependencyResolver resolver) { }

    public void MigrateJsonConfig(VersionSlim savedVersion, Dict<string, object> savedValues) { }

    public void Dispose()
    {
        s_harmony?.UnpatchAll("com.torvarel.mod");
        s_harmony = null;
        s_patchesApplied = false;
    }

    public void Initialize(DependencyResolver resolver, bool gameWasLoaded) { }
}

/*
 * Runs the mod outside the game. It seeds a protos database with the game's Research Lab 3 node
 * and a Waste Sorting Plant, has the mod register its protos over that database, and prints the
 * machine, recipe and research node the mod added. It then builds a recycler and a plant
 * GameObject from prefab-like materials, runs two frames of LateUpdate calls through reflection,
 * and prints each object's scale, whether it got the visual component, and its material colours.
 * Spawning has to come after registration, because Spawn calls EntityMb.Initialize, and the mod's
 * patch on that method is what adds the visual component.
 */
using Mafi;
using Mafi.Base;
using Mafi.Core.Buildings.Waste;
using Mafi.Core.Entities;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Unity.Entities;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace TorvaRel.Example;

/// <summary>
/// Does the game's part: builds the game's own protos, loads the mod, spawns a recycler and a vanilla
/// Waste Sorting Plant, runs two frames and prints what came back.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // The game keeps each mod in a folder named by its ID.
        string modDir = args.Length > 0
            ? args[0]
            : Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), TorvaRelModIds.Id);
        // A folder given in args[0] is used as it is; a config.json already in it is kept.
        Directory.CreateDirectory(modDir);

        // These two protos go in before the mod registers. The tests show that the mod's research
        // node lists Research Lab 3 as its parent and that the machine takes this plant's prefab
        // path.
        ProtosDb protosDb = new ProtosDb();
        protosDb.Add(new ResearchNodeProto(Ids.Research.ResearchLab3, "Research Lab 3", 10));
        WasteSortingPlantProto plantProto = protosDb.Add(new WasteSortingPlantProto(
            new Proto.ID("WasteSortingPlant"),
            new WasteSortingPlantProto.Gfx("Assets/Base/Buildings/Waste/WasteSortingPlant.prefab")));

        // Constructing the mod writes an empty config.json when the folder has none, so the read
        // below finds a file.
        TorvaRelMod mod = new TorvaRelMod(new ModManifest(modDir));
        IMod loaded = mod;
        // Called through the IMod interface, in the same way the game calls a loaded mod.
        loaded.RegisterPrototypes(new ProtoRegistrator(protosDb));
        Console.WriteLine($"Mod folder: {modDir}");
        Console.WriteLine($"config.json: {File.ReadAllText(Path.Combine(modDir, "config.json"))}");

        // GetOrThrow throws KeyNotFoundException when the ID is missing or belongs to a proto of
        // another type.
        MachineProto machine = protosDb.GetOrThrow<MachineProto>(ColibriIds.Machines.WasteRecycler);
        Console.WriteLine($"Machine {machine.Id.Value} \"{machine.Title}\"");
        Console.WriteLine($"  prefab: {machine.PrefabPath}");
        Console.WriteLine($"  power: {machine.ElectricityConsumption.Kw} kW, animation: {machine.AnimationParams}");
        Console.WriteLine($"  costs: {string.Join(", ", machine.Costs!.Amounts.Select(c => $"{c.Key} {c.Value}"))}");
        Console.WriteLine($"  layout:\n    {string.Join("\n    ", machine.Layout)}");

        RecipeProto recipe = protosDb.GetOrThrow<RecipeProto>(ColibriIds.Recipes.WasteRecyclerSort);
        // Machine stays null until RecipeProto.BindTo has run, hence the null-conditional.
        Console.WriteLine($"Recipe {recipe.Id.Value}: {recipe.Duration.Seconds} s on {recipe.Machine?.Id.Value}");
        Console.WriteLine($"  in: {string.Join(", ", recipe.Inputs.Select(i => $"{i.Quantity} {i.Product.Value} ({i.Port})"))}");
        Console.WriteLine($"  out: {string.Join(", ", recipe.Outputs.Select(o => $"{o.Quantity} {o.Product.Value} ({o.Port})"))}");

        ResearchNodeProto node = protosDb.GetOrThrow<ResearchNodeProto>(ColibriIds.Research.WasteRecycler);
        Console.WriteLine($"Research {node.Id.Value} \"{node.Title}\" ({node.Difficulty}) at {node.GridPosition}");
        Console.WriteLine($"  parents: {string.Join(", ", node.Parents.Select(p => p.Id.Value))}");
        Console.WriteLine($"  unlocks: {string.Join(", ", node.Unlocks.Select(u => u.Value))}");

        // Materials as a prefab has them: a name hint, a plain colour, a texture, and one the plant shares.
        Material steel = NewMaterial("Steel", new Color(0.6f, 0.6f, 0.6f, 1f));
        Material planks = NewMaterial("WoodPlanks", Color.white);
        Material hull = NewMaterial("Hull", new Color(0.8f, 0.2f, 0.15f, 1f));
        Material roof = NewMaterial("Roof", Color.white);
        Texture2D rust = new Texture2D(16, 16);
        rust.SetPixels(Enumerable.Repeat(new Color(0.5f, 0.45f, 0.3f, 1f), 16 * 16).ToArray());
        roof.SetTexture("_MainTex", rust);

        // Gives two child renderers, one with planks and steel and one with hull and roof. Steel
        // is also handed to the plant, so one material instance is shared by a recycler and a
        // non-recycler.
        GameObject recycler = Spawn("WasteRecycler", machine, new[] { planks, steel }, new[] { hull, roof });
        GameObject plant = Spawn("WasteSortingPlant", plantProto, new[] { steel });
        // Two frames, not one: the tests show the recycler's scale stays at 1.3 after the second
        // frame, so this also shows that scaling happens only once.
        for (int frame = 0; frame < 2; frame++)
        {
            RunFrame(recycler);
            RunFrame(plant);
        }
        Print(recycler);
        Print(plant);

        // The game disposes its mods on exit.
        mod.Dispose();
    }

    private static Material NewMaterial(string name, Color color)
    {
        Material material = new Material(name);
        material.SetColor("_Color", color);
        return material;
    }

    /// <summary>A GameObject with an EntityMb and one child renderer per set of materials, initialized as the game does.</summary>
    public static GameObject Spawn(string name, Proto proto, params Material[][] childMaterials)
    {
        // Children are added before Initialize runs, so renderers already exist when the patched
        // Initialize runs; the tests show that a renderer added later is still tinted on a later
        // frame.
        GameObject go = new GameObject(name);
        foreach (Material[] materials in childMaterials)
        {
            GameObject child = new GameObject(name + "_Mesh");
            child.transform.SetParent(go.transform);
            // The setter stores a copy of the array, so changing the caller's array afterwards
            // does not change the renderer.
            child.AddComponent<MeshRenderer>().sharedMaterials = materials;
        }
        // Initialize is the single call the mod's Harmony postfix hangs on. Without it, no object
        // gets the recycler's visual component.
        go.AddComponent<EntityMb>().Initialize(new Entity(proto));
        return go;
    }

    /// <summary>The engine calls LateUpdate by name on every MonoBehaviour that has one.</summary>
    public static void RunFrame(GameObject go)
    {
        // The array is collected before any call, so a component added during this loop first runs
        // on the next frame. EntityMb has no LateUpdate, so the null-conditional skips it.
        foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
        {
            mb.GetType()
                .GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(mb, null);
        }
    }

    private static void Print(GameObject go)
    {
        Console.WriteLine($"{go.name}: scale {go.transform.localScale}, visual patch: {go.GetComponent<WasteRecyclerVisualMb>() != null}");
        foreach (MeshRenderer renderer in go.GetComponentsInChildren<MeshRenderer>())
        {
            foreach (Material material in renderer.sharedMaterials)
            {
                // Only _Color is read here, and every material built by NewMaterial above sets
                // that property.
                Console.WriteLine($"  {material.name}: {material.GetColor("_Color")}");
            }
        }
    }
}

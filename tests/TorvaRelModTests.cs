/*
 * xUnit tests that load the mod as the game does. Each test gets a fresh class instance, so every
 * test has its own temp folder and a mod registered over a new database that holds Research Lab 3
 * and a single Waste Sorting Plant. Registration, recipe binding, prefab lookup, the Harmony
 * postfix on EntityMb.Initialize, and the LateUpdate scaling and tinting are each checked against
 * fixed expected values. Dispose on the class disposes the mod, which removes its patch, and
 * deletes the folder. Test parallelization is off because patches and tint caches outlive a single
 * test.
 */
using HarmonyLib;
using Mafi;
using Mafi.Base;
using Mafi.Core.Buildings.Waste;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Unity.Entities;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using TorvaRel.Example;
using UnityEngine;
using Xunit;

// Harmony patches and the tint caches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaRel.Tests;

/// <summary>Each test loads the mod as the game does, over the game's Research Lab 3 node and a Waste Sorting Plant.</summary>
public sealed class TorvaRelModTests : IDisposable
{
    /// <summary>
    /// The prefab path of the plant that Register seeds; the machine is expected to copy it.
    /// </summary>
    private const string PlantPrefab = "Assets/Test/WasteSortingPlant.prefab";
    /// <summary>
    /// The path expected when no plant in the database gives a non-empty prefab path.
    /// </summary>
    private const string DefaultPrefab = "Assets/Base/Buildings/Waste/RecyclablesSorter.prefab";
    /// <summary>
    /// Expected tints, compared by exact equality, so they must match the values the mod sets.
    /// </summary>
    private static readonly Color s_brown = new Color(0.45f, 0.32f, 0.22f, 1f);
    private static readonly Color s_red = new Color(0.75f, 0.1f, 0.1f, 1f);
    private static readonly Color s_neutral = new Color(0.55f, 0.52f, 0.5f, 1f);

    /// <summary>
    /// An empty folder for each test, so the constructor always starts with no config.json.
    /// </summary>
    private readonly string m_modDir = Directory.CreateTempSubdirectory().FullName;
    private readonly TorvaRelMod m_mod;
    private readonly ProtosDb m_protosDb;
    private readonly MachineProto m_machine;

    public TorvaRelModTests()
    {
        m_mod = new TorvaRelMod(new ModManifest(m_modDir));
        m_protosDb = Register(m_mod);
        m_machine = m_protosDb.GetOrThrow<MachineProto>(ColibriIds.Machines.WasteRecycler);
    }

    public void Dispose()
    {
        m_mod.Dispose();
        Directory.Delete(m_modDir, true);
    }

    [Fact]
    public void Load_CreatesAnEmptyConfigWhenAbsentAndKeepsOnePresent()
    {
        // The folder started empty, so the mod wrote "{}" and the parsed root has no properties.
        Assert.Equal("{}", File.ReadAllText(Path.Combine(m_modDir, "config.json")));
        Assert.Empty(m_mod.JsonConfig.Root.EnumerateObject());

        string otherDir = Directory.CreateTempSubdirectory().FullName;
        // A config that already exists must be neither overwritten nor reformatted; the exact text
        // is compared afterwards.
        File.WriteAllText(Path.Combine(otherDir, "config.json"), "{\"darker\": true}");
        TorvaRelMod other = new TorvaRelMod(new ModManifest(otherDir));
        Assert.Equal("{\"darker\": true}", File.ReadAllText(Path.Combine(otherDir, "config.json")));
        Assert.True(other.JsonConfig.Root.GetProperty("darker").GetBoolean());
        Directory.Delete(otherDir, true);
    }

    [Fact]
    public void RegisterPrototypes_AddsTheWasteRecyclerMachine()
    {
        Assert.Equal("Waste Recycler", m_machine.Title);
        Assert.Contains("Takes 1500 Waste per 120-second cycle", m_machine.Description);
        // Compared as an ordered sequence, so the mod has to add these costs in exactly this
        // order.
        Assert.Equal(
            new[] { ("CP", 80), ("CP2", 120), ("CP3", 60), ("Steel", 120), ("Workers", 15), ("MaintenanceT1", 8) },
            m_machine.Costs!.Amounts.Select(c => (c.Key, c.Value)));
        Assert.Equal(300.Kw(), m_machine.ElectricityConsumption);
        Assert.Equal(new[] { Ids.ToolbarCategories.Waste_Settlement }, m_machine.Categories);
        Assert.Equal(7, m_machine.Layout.Length);
        // The first and last characters of rows 1, 3 and 5 are the port letters W, R, B and S that
        // the recipe's ingredients name.
        Assert.StartsWith("W~>", m_machine.Layout[1]);
        Assert.EndsWith(">~R", m_machine.Layout[1]);
        Assert.EndsWith(">~B", m_machine.Layout[3]);
        Assert.EndsWith(">~S", m_machine.Layout[5]);
        Assert.Equal(PlantPrefab, m_machine.PrefabPath);
        Assert.Equal(AnimationParams.Loop(120.Percent()), m_machine.AnimationParams);
    }

    [Fact]
    public void PrefabPath_IsTheFirstPlantsNonEmptyOneElseTheDefault()
    {
        // Plants are searched in the order they were added. A has a null path, so B's path wins
        // and C is never reached.
        Assert.Equal("b.prefab", VanillaPrefabHelper.GetWasteSortingPlantPrefabPath(
            ProtosDbWith(Plant("A", null), Plant("B", "b.prefab"), Plant("C", "c.prefab"))));
        Assert.Equal(DefaultPrefab, VanillaPrefabHelper.GetWasteSortingPlantPrefabPath(ProtosDbWith()));
        Assert.Equal(DefaultPrefab, VanillaPrefabHelper.GetWasteSortingPlantPrefabPath(
            ProtosDbWith(Plant("A", ""), Plant("B", null))));
        // A null database also falls back to the default path instead of throwing.
        Assert.Equal(DefaultPrefab, VanillaPrefabHelper.GetWasteSortingPlantPrefabPath(null!));
    }

    [Fact]
    public void RegisterPrototypes_AddsTheRecipeBoundToTheMachine()
    {
        RecipeProto recipe = m_protosDb.GetOrThrow<RecipeProto>(ColibriIds.Recipes.WasteRecyclerSort);
        Assert.Equal(new[] { new RecipeProto.Ingredient(1500, Ids.Products.Waste, "W") }, recipe.Inputs);
        Assert.Equal(
            new[]
            {
                new RecipeProto.Ingredient(500, Ids.Products.Recyclables, "R"),
                new RecipeProto.Ingredient(60, Ids.Products.Biomass, "B"),
                new RecipeProto.Ingredient(40, Ids.Products.Sludge, "S"),
            },
            recipe.Outputs);
        Assert.Equal(120.Seconds(), recipe.Duration);
        Assert.Same(m_machine, recipe.Machine);
        // BindTo adds the recipe to the machine's list, so exactly one entry shows that the mod
        // binds it once.
        Assert.Equal(new[] { recipe }, m_machine.Recipes);
    }

    [Fact]
    public void RegisterPrototypes_AddsTheResearchNodeUnderResearchLab3()
    {
        ResearchNodeProto node = m_protosDb.GetOrThrow<ResearchNodeProto>(ColibriIds.Research.WasteRecycler);
        Assert.Equal("Waste Recycler", node.Title);
        Assert.Equal(20, node.Difficulty);
        Assert.Equal(m_machine.Description, node.Description);
        Assert.Equal(new[] { m_protosDb.GetOrThrow<ResearchNodeProto>(Ids.Research.ResearchLab3) }, node.Parents);
        // The machine is unlocked first and then the recipe, compared in that order.
        Assert.Equal(new Proto.ID[] { ColibriIds.Machines.WasteRecycler, ColibriIds.Recipes.WasteRecyclerSort }, node.Unlocks);
        Assert.Equal(new Vector2i(64, -6), node.GridPosition);
    }

    [Fact]
    public void RegisterPrototypes_PatchesInitializeOncePerProcess()
    {
        // A second mod instance in the same process registers again, yet only one postfix owned by
        // the mod's Harmony ID may be present.
        Register(new TorvaRelMod(new ModManifest(m_modDir)));

        Assert.Equal(new[] { "com.torvarel.mod" }, PostfixOwners());
    }

    [Fact]
    public void Initialize_MarksOnlyRecyclersAndOnlyOnce()
    {
        GameObject recycler = Program.Spawn("Recycler", m_machine);
        // Spawn has already called Initialize once; this second call checks that it does not add a
        // second visual component.
        recycler.GetComponent<EntityMb>()!.Initialize(new Entity(m_machine));
        GameObject plant = Program.Spawn("Plant", m_protosDb.All<WasteSortingPlantProto>().Single());

        Assert.Single(recycler.GetComponentsInChildren<WasteRecyclerVisualMb>());
        Assert.Empty(plant.GetComponentsInChildren<WasteRecyclerVisualMb>());
    }

    [Fact]
    public void LateUpdate_ScalesOnceAndTintsEachMaterialByItsRule()
    {
        // Per the expectation below, the textured roof ends up brown. The transparent blue half
        // must not pull that colour towards blue.
        Texture2D texture = new Texture2D(16, 16);
        // Opaque brown on the left half; the transparent blue right half must not count.
        texture.SetPixels(Enumerable.Range(0, 16 * 16)
            .Select(i => i % 16 < 8 ? new Color(0.5f, 0.45f, 0.3f, 1f) : new Color(0f, 0f, 1f, 0f))
            .ToArray());
        Material roof = NewMaterial("Roof", "_Color", new Color(0.9f, 0.9f, 0.9f, 1f));
        roof.SetTexture("_MainTex", texture);
        // Expected tints in order: OakFrame brown, RedWood red, CargoBox red, Hull red, Beam brown
        // (read from _BaseColor), Steel neutral, and Roof brown from its texture.
        Material[] materials =
        {
            NewMaterial("OakFrame", "_Color", Color.white),
            NewMaterial("RedWood", "_Color", Color.white),
            NewMaterial("CargoBox", "_Color", Color.white),
            NewMaterial("Hull", "_Color", new Color(0.8f, 0.2f, 0.15f, 1f)),
            NewMaterial("Beam", "_BaseColor", new Color(0.5f, 0.45f, 0.3f, 1f)),
            NewMaterial("Steel", "_Color", new Color(0.6f, 0.6f, 0.6f, 1f)),
            roof,
        };
        GameObject recycler = Program.Spawn("Recycler", m_machine, materials);

        Program.RunFrame(recycler);
        // A second frame must neither scale again (giving 1.69) nor tint again.
        Program.RunFrame(recycler);

        Assert.Equal(new Vector3(1.3f, 1.3f, 1.3f), recycler.transform.localScale);
        Assert.Equal(
            new[] { s_brown, s_brown, s_red, s_red, s_brown, s_neutral, s_brown },
            recycler.GetComponentsInChildren<MeshRenderer>().Single().sharedMaterials.Select(TintOf));
    }

    [Fact]
    public void LateUpdate_TintsClonesSharedByRecyclersAndLeavesTheOriginal()
    {
        Material steel = NewMaterial("Steel", "_Color", new Color(0.6f, 0.6f, 0.6f, 1f));
        GameObject first = Program.Spawn("Recycler", m_machine, new[] { steel });
        GameObject second = Program.Spawn("Recycler", m_machine, new[] { steel });
        // The same Steel instance goes to two recyclers and a plant.
        GameObject plant = Program.Spawn("Plant", m_protosDb.All<WasteSortingPlantProto>().Single(), new[] { steel });

        foreach (GameObject go in new[] { first, second, plant })
        {
            Program.RunFrame(go);
        }

        Material clone = MaterialOf(first);
        Assert.NotSame(steel, clone);
        // Both recyclers get one shared clone of the original instead of one clone each.
        Assert.Same(clone, MaterialOf(second));
        Assert.Equal(s_neutral, TintOf(clone));
        // The plant has no visual component, so it keeps the original, and the original keeps its
        // grey.
        Assert.Same(steel, MaterialOf(plant));
        Assert.Equal(new Color(0.6f, 0.6f, 0.6f, 1f), TintOf(steel));
    }

    [Fact]
    public void LateUpdate_WithNoRenderersYet_TintsOnALaterFrame()
    {
        GameObject recycler = Program.Spawn("Recycler", m_machine);
        // The first frame runs while there is no renderer, so there is nothing to tint yet.
        Program.RunFrame(recycler);

        GameObject mesh = new GameObject("Mesh");
        mesh.transform.SetParent(recycler.transform);
        mesh.AddComponent<MeshRenderer>().sharedMaterials = new[] { NewMaterial("Planks", "_Color", Color.white) };
        Program.RunFrame(recycler);

        // Tinting happens on the frame after the renderer appears, and the scale is still applied
        // only once.
        Assert.Equal(s_brown, TintOf(MaterialOf(recycler)));
        Assert.Equal(new Vector3(1.3f, 1.3f, 1.3f), recycler.transform.localScale);
    }

    [Fact]
    public void Dispose_RemovesOnlyThisModsPatchesAndALaterRegistrationPatchesAgain()
    {
        Harmony other = new Harmony("test.other");
        // A postfix from another Harmony owner on the same method, used to check that the mod
        // removes only its own patch.
        other.Patch(InitializeMethod(), postfix: new HarmonyMethod(typeof(TorvaRelModTests), nameof(OtherPostfix)));
        try
        {
            m_mod.Dispose();
            Assert.Equal(new[] { "test.other" }, PostfixOwners());
            // With the mod's patch gone, a newly spawned recycler gets no visual component.
            Assert.Null(Program.Spawn("Recycler", m_machine).GetComponent<WasteRecyclerVisualMb>());

            // Registering a new mod instance has to patch again after a Dispose.
            Register(new TorvaRelMod(new ModManifest(m_modDir)));
            Assert.NotNull(Program.Spawn("Recycler", m_machine).GetComponent<WasteRecyclerVisualMb>());
        }
        finally
        {
            // The other owner's patch is process-wide, so it is removed even when an assertion
            // fails, to keep it out of later tests.
            other.UnpatchAll("test.other");
        }
    }

    private static void OtherPostfix()
    {
    }

    /// <summary>Registers the mod over a new database holding the game's own protos, as the game loads it.</summary>
    private static ProtosDb Register(IMod mod)
    {
        // Each call builds a new database, so the mod never sees protos left over from another
        // registration.
        ProtosDb protosDb = ProtosDbWith(Plant("WasteSortingPlant", PlantPrefab));
        mod.RegisterPrototypes(new ProtoRegistrator(protosDb));
        return protosDb;
    }

    private static ProtosDb ProtosDbWith(params WasteSortingPlantProto[] plants)
    {
        ProtosDb protosDb = new ProtosDb();
        protosDb.Add(new ResearchNodeProto(Ids.Research.ResearchLab3, "Research Lab 3", 10));
        foreach (WasteSortingPlantProto plant in plants)
        {
            protosDb.Add(plant);
        }
        return protosDb;
    }

    private static WasteSortingPlantProto Plant(string id, string? prefabPath) =>
        new WasteSortingPlantProto(new Proto.ID(id), new WasteSortingPlantProto.Gfx(prefabPath));

    private static Material NewMaterial(string name, string colorProperty, Color color)
    {
        Material material = new Material(name);
        material.SetColor(colorProperty, color);
        return material;
    }

    private static Material MaterialOf(GameObject go) =>
        go.GetComponentsInChildren<MeshRenderer>().Single().sharedMaterials.Single();

    /// <summary>
    /// Matches the materials built here, which set either _BaseColor or _Color.
    /// </summary>
    private static Color TintOf(Material material) =>
        material.GetColor(material.HasProperty("_BaseColor") ? "_BaseColor" : "_Color");

    private static System.Reflection.MethodInfo InitializeMethod() => typeof(EntityMb).GetMethod(nameof(EntityMb.Initialize))!;

    /// <summary>
    /// The null coalescing gives an empty array when the method carries no patch info at all.
    /// </summary>
    private static string[] PostfixOwners() =>
        Harmony.GetPatchInfo(InitializeMethod())?.Postfixes.Select(p => p.owner).ToArray() ?? Array.Empty<string>();
}

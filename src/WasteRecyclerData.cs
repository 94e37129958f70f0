/*
 * Registers the Waste Recycler in three dependent steps: the machine prototype built on the
 * vanilla sorting plant's prefab, then its recipe through RecipeCompat, which needs the returned
 * machine, then a research node under Research Lab 3 that unlocks both by ID. The research node is
 * built at one grid position and then moved once it is in the prototype database.
 */
using Mafi;
using Mafi.Base;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace TorvaRel;

/// <summary>
/// Waste Recycler — late-game recycler that takes tons of waste and produces meaningful recyclables,
/// biomass, and sludge. Visual variant of vanilla Waste Sorting Plant with 30% larger size and darker tint.
/// </summary>
public class WasteRecyclerData : IModData
{
    public void RegisterData(ProtoRegistrator registrator)
    {
        ProtosDb protosDb = registrator.PrototypesDb;

        // Returns a fixed path when no sorting plant prototype with a non-empty prefab path is
        // found, so this step does not throw.
        string prefabPath = VanillaPrefabHelper.GetWasteSortingPlantPrefabPath(protosDb);

        // Shared by the machine and the research node; its numbers are written by hand and must be
        // kept in line with the recipe below.
        string description = "A late-game industrial recycler that turns raw settlement waste into useful materials. Takes 1500 Waste per 120-second cycle and outputs 500 Recyclables, 60 Biomass, and 40 Sludge. Visually 30% larger than the vanilla Waste Sorting Plant and tinted darker so they're easy to tell apart.";

        // The W input port and the R, B and S output ports in this layout are the names that the
        // recipe's AddInput and AddOutput calls use, so renaming a port here means renaming it
        // there as well.
        MachineProto machine = registrator.MachineProtoBuilder
            .Start("Waste Recycler", ColibriIds.Machines.WasteRecycler)
            .Description(description)
            .SetCost(Costs.Build.CP(80).CP2(120).CP3(60).Steel(120).Workers(15).MaintenanceT1(8))
            .SetElectricityConsumption(300.Kw())
            .SetCategories(Ids.ToolbarCategories.Waste_Settlement)
            .SetLayout(
                "   [4][4][4][4][4][4][4][4][4][4]   ",
                "W~>[4][4][4][4][4][4][4][4][4][4]>~R",
                "   [4][4][4][4][4][4][4][4][4][4]   ",
                "   [4][4][4][4][4][4][4][4][4][4]>~B",
                "   [4][4][4][4][4][4][4][4][4][4]   ",
                "   [4][4][4][4][4][4][4][4][4][4]>~S",
                "   [4][4][4][4][4][4][4][4][4][4]   ")
            .SetPrefabPath(prefabPath)
            .SetAnimationParams(AnimationParams.Loop(120.Percent()))
            .BuildAndAdd();

        // Recipe: 1500 Waste -> 500 Recyclables + 60 Biomass + 40 Sludge in 120 seconds.
        RecipeCompat.Finish(RecipeCompat
            .Start(registrator, ColibriIds.Recipes.WasteRecyclerSort, "Waste Recycling", machine)
            .AddInput(1500, Ids.Products.Waste, "W")
            .AddOutput(500, Ids.Products.Recyclables, "R")
            .AddOutput(60, Ids.Products.Biomass, "B")
            .AddOutput(40, Ids.Products.Sludge, "S"), machine, 120.Seconds());

        // Research node — requires Research Lab 3 and unlocks the Waste Recycler.
        ResearchNodeProto researchLab3Node = protosDb
            .GetOrThrow<ResearchNodeProto>(Ids.Research.ResearchLab3);

        // GetOrThrow above throws if Research Lab 3 is not registered, so this node is only built
        // when its parent exists; the grid position set here is replaced right after by looking
        // the node up by its ID.
        registrator.ResearchNodeProtoBuilder
            .Start("Waste Recycler", ColibriIds.Research.WasteRecycler, 20)
            .Description(description)
            .SetGridPosition(new Vector2i(64, 0))
            .AddParents(researchLab3Node)
            .AddMachineToUnlock(ColibriIds.Machines.WasteRecycler)
            .AddRecipeToUnlock(ColibriIds.Recipes.WasteRecyclerSort)
            .BuildAndAdd();

        // Move the registered node to its final grid position.
        protosDb.GetOrThrow<ResearchNodeProto>(ColibriIds.Research.WasteRecycler).GridPosition
            = new Vector2i(64, -6);
    }
}

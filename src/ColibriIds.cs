/*
 * Holds the fixed IDs of the recycler machine, its sorting recipe and its research node, which
 * registration, research unlocking and the visual patch's prototype check all refer to.
 */
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Research;

namespace TorvaRel;

/// <summary>
/// Unique mod-specific IDs. Use a stable prefix to avoid collisions.
/// </summary>
public static class ColibriIds
{
    public static class Machines
    {
        public static readonly MachineProto.ID WasteRecycler =
            new MachineProto.ID("TorvaRel_WasteRecycler");
    }

    public static class Recipes
    {
        /// <summary>
        /// The research node unlocks the recipe by this ID, so it must stay the ID the recipe is
        /// started with.
        /// </summary>
        public static readonly RecipeProto.ID WasteRecyclerSort =
            new RecipeProto.ID("TorvaRel_Recipe_WasteRecycler_Sort");
    }

    public static class Research
    {
        public static readonly ResearchNodeProto.ID WasteRecycler =
            new ResearchNodeProto.ID("TorvaRel_Research_WasteRecycler");
    }
}

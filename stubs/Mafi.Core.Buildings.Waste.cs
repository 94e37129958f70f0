// Stand-in for the game's Mafi.Core.Buildings.Waste: the vanilla Waste Sorting Plant proto.
using Mafi.Core.Prototypes;

namespace Mafi.Core.Buildings.Waste;

public class WasteSortingPlantProto : Proto
{
    public WasteSortingPlantProto(ID id, Gfx? graphics)
        : base(id)
    {
        Graphics = graphics;
    }

    public Gfx? Graphics { get; }

    public record Gfx(string? PrefabPath);
}

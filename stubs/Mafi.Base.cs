// Stand-in for the game's Mafi.Base: the costs builder and the IDs of the game's own protos.
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using System.Collections.Generic;

namespace Mafi.Base;

/// <summary>A building's costs: each call adds its amount to the named item.</summary>
public class Costs
{
    public static Costs Build => new Costs();

    public Dictionary<string, int> Amounts { get; } = new Dictionary<string, int>();

    public Costs CP(int amount) => Add("CP", amount);
    public Costs CP2(int amount) => Add("CP2", amount);
    public Costs CP3(int amount) => Add("CP3", amount);
    public Costs Steel(int amount) => Add("Steel", amount);
    public Costs Workers(int amount) => Add("Workers", amount);
    public Costs MaintenanceT1(int amount) => Add("MaintenanceT1", amount);

    private Costs Add(string item, int amount)
    {
        Amounts[item] = Amounts.GetValueOrDefault(item) + amount;
        return this;
    }
}

public static class Ids
{
    public static class Products
    {
        public static readonly Proto.ID Waste = new Proto.ID("Product_Waste");
        public static readonly Proto.ID Recyclables = new Proto.ID("Product_Recyclables");
        public static readonly Proto.ID Biomass = new Proto.ID("Product_Biomass");
        public static readonly Proto.ID Sludge = new Proto.ID("Product_Sludge");
    }

    public static class ToolbarCategories
    {
        public static readonly Proto.ID Waste_Settlement = new Proto.ID("ToolbarCategory_Waste_Settlement");
    }

    public static class Research
    {
        public static readonly ResearchNodeProto.ID ResearchLab3 = new ResearchNodeProto.ID("ResearchLab3");
    }
}

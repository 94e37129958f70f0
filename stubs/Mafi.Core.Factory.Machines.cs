// Stand-in for the game's Mafi.Core.Factory.Machines: the machine proto and the builder that adds it.
using Mafi.Base;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Prototypes;
using System.Collections.Generic;

namespace Mafi.Core.Factory.Machines;

public class MachineProto : Proto
{
    public MachineProto(ID id, string title)
        : base(id)
    {
        Title = title;
    }

    public string Title { get; }
    public string Description { get; internal set; } = "";
    public Costs? Costs { get; internal set; }
    public Electricity ElectricityConsumption { get; internal set; }
    public Proto.ID[] Categories { get; internal set; } = [];
    public string[] Layout { get; internal set; } = [];
    public string PrefabPath { get; internal set; } = "";
    public AnimationParams? AnimationParams { get; internal set; }

    /// <summary>The recipes bound to this machine.</summary>
    public List<RecipeProto> Recipes { get; } = new List<RecipeProto>();

    public new readonly record struct ID(string Value)
    {
        public static implicit operator Proto.ID(ID id) => new Proto.ID(id.Value);
    }
}

public class MachineProtoBuilder
{
    private readonly ProtosDb m_protosDb;

    public MachineProtoBuilder(ProtosDb protosDb)
    {
        m_protosDb = protosDb;
    }

    public State Start(string title, MachineProto.ID id) => new State(m_protosDb, new MachineProto(id, title));

    public class State : ProtoBuilderState<MachineProto>
    {
        internal State(ProtosDb protosDb, MachineProto proto)
            : base(protosDb, proto)
        {
        }

        public State Description(string description)
        {
            Proto.Description = description;
            return this;
        }

        public State SetCost(Costs costs)
        {
            Proto.Costs = costs;
            return this;
        }

        public State SetElectricityConsumption(Electricity power)
        {
            Proto.ElectricityConsumption = power;
            return this;
        }

        public State SetCategories(params Proto.ID[] categories)
        {
            Proto.Categories = categories;
            return this;
        }

        public State SetLayout(params string[] layout)
        {
            Proto.Layout = layout;
            return this;
        }

        public State SetPrefabPath(string prefabPath)
        {
            Proto.PrefabPath = prefabPath;
            return this;
        }

        public State SetAnimationParams(AnimationParams animationParams)
        {
            Proto.AnimationParams = animationParams;
            return this;
        }
    }
}

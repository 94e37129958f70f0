// Stand-in for the game's Mafi.Core.Research: the research node proto and its builder.
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Prototypes;
using System.Collections.Generic;

namespace Mafi.Core.Research;

public class ResearchNodeProto : Proto
{
    public ResearchNodeProto(ID id, string title, int difficulty)
        : base(id)
    {
        Title = title;
        Difficulty = difficulty;
    }

    public string Title { get; }
    public int Difficulty { get; }
    public string Description { get; internal set; } = "";
    public Vector2i GridPosition { get; set; }
    public List<ResearchNodeProto> Parents { get; } = new List<ResearchNodeProto>();

    /// <summary>The IDs of the machines and recipes that the node unlocks.</summary>
    public List<Proto.ID> Unlocks { get; } = new List<Proto.ID>();

    public new readonly record struct ID(string Value)
    {
        public static implicit operator Proto.ID(ID id) => new Proto.ID(id.Value);
    }
}

public class ResearchNodeProtoBuilder
{
    private readonly ProtosDb m_protosDb;

    public ResearchNodeProtoBuilder(ProtosDb protosDb)
    {
        m_protosDb = protosDb;
    }

    public State Start(string title, ResearchNodeProto.ID id, int difficulty) =>
        new State(m_protosDb, new ResearchNodeProto(id, title, difficulty));

    public class State : ProtoBuilderState<ResearchNodeProto>
    {
        internal State(ProtosDb protosDb, ResearchNodeProto proto)
            : base(protosDb, proto)
        {
        }

        public State Description(string description)
        {
            Proto.Description = description;
            return this;
        }

        public State SetGridPosition(Vector2i position)
        {
            Proto.GridPosition = position;
            return this;
        }

        public State AddParents(params ResearchNodeProto[] parents)
        {
            Proto.Parents.AddRange(parents);
            return this;
        }

        public State AddMachineToUnlock(MachineProto.ID id)
        {
            Proto.Unlocks.Add(id);
            return this;
        }

        public State AddRecipeToUnlock(RecipeProto.ID id)
        {
            Proto.Unlocks.Add(id);
            return this;
        }
    }
}

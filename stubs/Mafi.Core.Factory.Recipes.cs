// Stand-in for the game's Mafi.Core.Factory.Recipes: the recipe proto and the newer recipe-builder API,
// where Start takes only the ID and BindTo on the built recipe binds it to its machine.
using Mafi.Core.Factory.Machines;
using Mafi.Core.Prototypes;
using System.Collections.Generic;

namespace Mafi.Core.Factory.Recipes;

public class RecipeProto : Proto
{
    public RecipeProto(ID id)
        : base(id)
    {
    }

    public List<Ingredient> Inputs { get; } = new List<Ingredient>();
    public List<Ingredient> Outputs { get; } = new List<Ingredient>();
    public Duration Duration { get; private set; }
    public MachineProto? Machine { get; private set; }

    /// <summary>Binds the recipe, with its duration, to the machine that runs it.</summary>
    public void BindTo(MachineProto machine, Duration duration)
    {
        Machine = machine;
        Duration = duration;
        machine.Recipes.Add(this);
    }

    public new readonly record struct ID(string Value)
    {
        public static implicit operator Proto.ID(ID id) => new Proto.ID(id.Value);
    }

    public readonly record struct Ingredient(int Quantity, Proto.ID Product, string Port);
}

public class RecipeProtoBuilder
{
    private readonly ProtosDb m_protosDb;

    public RecipeProtoBuilder(ProtosDb protosDb)
    {
        m_protosDb = protosDb;
    }

    public State Start(RecipeProto.ID id) => new State(m_protosDb, new RecipeProto(id));

    public class State : ProtoBuilderState<RecipeProto>
    {
        internal State(ProtosDb protosDb, RecipeProto proto)
            : base(protosDb, proto)
        {
        }

        public State AddInput(int quantity, Proto.ID product, string port)
        {
            Proto.Inputs.Add(new RecipeProto.Ingredient(quantity, product, port));
            return this;
        }

        public State AddOutput(int quantity, Proto.ID product, string port)
        {
            Proto.Outputs.Add(new RecipeProto.Ingredient(quantity, product, port));
            return this;
        }
    }
}

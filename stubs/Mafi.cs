// Stand-in for the game's Mafi namespace: only the members that the mod, the example and the tests call.
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace Mafi;

/// <summary>A value that may be absent.</summary>
public readonly record struct Option<T>(T? Value)
    where T : class;

public readonly struct VersionSlim
{
}

public readonly record struct Duration(int Seconds);

public readonly record struct Electricity(int Kw);

public readonly record struct Percent(int Value);

public readonly record struct Vector2i(int X, int Y);

public static class NumberExtensions
{
    public static Duration Seconds(this int value) => new Duration(value);

    public static Electricity Kw(this int value) => new Electricity(value);

    public static Percent Percent(this int value) => new Percent(value);
}

/// <summary>
/// What the game hands a mod to register its protos: the protos database and the builders that
/// add to it.
/// </summary>
public class ProtoRegistrator
{
    public ProtoRegistrator(ProtosDb protosDb)
    {
        PrototypesDb = protosDb;
        MachineProtoBuilder = new MachineProtoBuilder(protosDb);
        RecipeProtoBuilder = new RecipeProtoBuilder(protosDb);
        ResearchNodeProtoBuilder = new ResearchNodeProtoBuilder(protosDb);
    }

    public ProtosDb PrototypesDb { get; }
    public MachineProtoBuilder MachineProtoBuilder { get; }
    public RecipeProtoBuilder RecipeProtoBuilder { get; }
    public ResearchNodeProtoBuilder ResearchNodeProtoBuilder { get; }

    public void RegisterData<T>()
        where T : IModData, new()
    {
        new T().RegisterData(this);
    }
}

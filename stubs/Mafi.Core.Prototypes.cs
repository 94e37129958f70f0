// Stand-in for the game's Mafi.Core.Prototypes: the protos and the database that stores them by ID.
using System.Collections.Generic;
using System.Linq;

namespace Mafi.Core.Prototypes;

public abstract class Proto
{
    protected Proto(ID id)
    {
        Id = id;
    }

    public ID Id { get; }

    /// <summary>A proto's identity; <see cref="Value"/> is its ID string.</summary>
    public readonly record struct ID(string Value);
}

public class ProtosDb
{
    private readonly Dictionary<string, Proto> m_protos = new Dictionary<string, Proto>();

    /// <summary>Adds the proto; throws where one with its ID is there already.</summary>
    public T Add<T>(T proto)
        where T : Proto
    {
        m_protos.Add(proto.Id.Value, proto);
        return proto;
    }

    /// <summary>The protos of type <typeparamref name="T"/>, in the order they were added.</summary>
    public IEnumerable<T> All<T>() => m_protos.Values.OfType<T>();

    public T GetOrThrow<T>(Proto.ID id)
        where T : Proto
    {
        return m_protos.TryGetValue(id.Value, out Proto? proto) && proto is T found
            ? found
            : throw new KeyNotFoundException($"No {typeof(T).Name} with ID '{id.Value}'.");
    }
}

/// <summary>What every proto builder's state shares: the proto being built and the database it goes to.</summary>
public abstract class ProtoBuilderState<T>
    where T : Proto
{
    private readonly ProtosDb m_protosDb;

    protected ProtoBuilderState(ProtosDb protosDb, T proto)
    {
        m_protosDb = protosDb;
        Proto = proto;
    }

    protected T Proto { get; }

    public T BuildAndAdd() => m_protosDb.Add(Proto);
}

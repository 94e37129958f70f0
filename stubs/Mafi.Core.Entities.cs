// Stand-in for the game's Mafi.Core.Entities: an entity and the proto it was built from.
using Mafi.Core.Prototypes;

namespace Mafi.Core.Entities;

public interface IEntity
{
    Proto Prototype { get; }
}

/// <summary>A plain entity, as the game creates one from a proto.</summary>
public class Entity : IEntity
{
    public Entity(Proto prototype)
    {
        Prototype = prototype;
    }

    public Proto Prototype { get; }
}

// Stand-in for the game's Mafi.Unity.Entities: the MonoBehaviour that ties an entity to its GameObject.
using Mafi.Core.Entities;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Mafi.Unity.Entities;

public class EntityMb : MonoBehaviour
{
    public IEntity? Entity { get; private set; }

    /// <summary>
    /// The game calls this once the entity's GameObject is set up. Kept from inlining so that a
    /// Harmony postfix on it always runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(IEntity entity)
    {
        Entity = entity;
    }
}

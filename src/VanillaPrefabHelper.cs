using Mafi.Core.Buildings.Waste;
using Mafi.Core.Prototypes;
using System;
using System.Linq;

namespace TorvaRel;

/// <summary>
/// Helper class to retrieve vanilla building assets for use in mod building definitions.
/// </summary>
public static class VanillaPrefabHelper
{
    /// <summary>
    /// Fetches the prefab path for the Waste Sorting Plant.
    /// Returns a default path if the plant cannot be found.
    /// </summary>
    public static string GetWasteSortingPlantPrefabPath(ProtosDb protosDb)
    {
        // Used when the lookup throws or no sorting plant has a non-empty prefab path.
        const string DEFAULT_PATH = "Assets/Base/Buildings/Waste/RecyclablesSorter.prefab";

        try
        {
            // The first plant with a usable prefab path wins; order follows ProtosDb enumeration.
            foreach (WasteSortingPlantProto proto in protosDb.All<WasteSortingPlantProto>())
            {
                if (proto != null && proto.Graphics?.PrefabPath != null && proto.Graphics.PrefabPath.Length > 0)
                {
                    return proto.Graphics.PrefabPath;
                }
            }
        }
        catch (Exception)
        {
            // Fall through to return the hardcoded default.
        }

        return DEFAULT_PATH;
    }
}

namespace TorvaRel;

/// <summary>
/// Mod IDs shown in the in-game mod menu.
/// </summary>
public static class TorvaRelModIds
{
    /// <summary>
    /// Kept as a const so it is usable in attributes and switch cases.
    /// </summary>
    public const string Id = "TorvaRel";
}

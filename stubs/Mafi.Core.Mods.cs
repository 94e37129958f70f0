// Stand-in for the game's Mafi.Core.Mods: what the game calls on a mod and hands to it.
using System.IO;
using System.Text.Json;

namespace Mafi.Core.Mods;

/// <summary>What the game calls on a mod it has loaded.</summary>
public interface IMod
{
    ModManifest Manifest { get; }

    void RegisterPrototypes(ProtoRegistrator registrator);
}

/// <summary>A class of protos that a mod registers through <see cref="ProtoRegistrator.RegisterData{T}"/>.</summary>
public interface IModData
{
    void RegisterData(ProtoRegistrator registrator);
}

public class ModManifest
{
    public ModManifest(string rootDirectoryPath)
    {
        RootDirectoryPath = rootDirectoryPath;
    }

    /// <summary>The mod's folder.</summary>
    public string RootDirectoryPath { get; }
}

/// <summary>The parsed <c>config.json</c> in the mod's folder; throws where the file is absent.</summary>
public class ModJsonConfig
{
    public ModJsonConfig(IMod mod)
    {
        string path = Path.Combine(mod.Manifest.RootDirectoryPath, "config.json");
        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
        Root = doc.RootElement.Clone();
    }

    public JsonElement Root { get; }
}

public class DependencyResolverBuilder
{
}

public class DependencyResolver
{
}

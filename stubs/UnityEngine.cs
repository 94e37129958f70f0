// Plain stand-in for Unity's UnityEngine: objects, components and materials kept in memory, with no
// rendering. Textures hold their pixels on the CPU so that Graphics.Blit and ReadPixels do real work.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    private static int s_nextInstanceId;
    private int m_instanceId = ++s_nextInstanceId;

    public string name { get; set; } = "";

    public int GetInstanceID() => m_instanceId;

    /// <summary>A copy of <paramref name="original"/> with its own instance ID.</summary>
    public static T Instantiate<T>(T original)
        where T : Object
    {
        T clone = (T)original.Clone();
        clone.m_instanceId = ++s_nextInstanceId;
        clone.name = original.name + "(Clone)";
        return clone;
    }

    /// <summary>Nothing to free without an engine; the object is left to the garbage collector.</summary>
    public static void Destroy(Object obj)
    {
    }

    protected virtual Object Clone() => (Object)MemberwiseClone();
}

public class GameObject : Object
{
    private readonly List<Component> m_components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }

    public T AddComponent<T>()
        where T : Component, new()
    {
        T component = new T { gameObject = this };
        m_components.Add(component);
        return component;
    }

    public T? GetComponent<T>()
        where T : class => m_components.OfType<T>().FirstOrDefault();

    /// <summary>The components of type <typeparamref name="T"/> on this object and all below it.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        m_components.OfType<T>()
            .Concat(transform.Children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
            .ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;

    public Transform transform => gameObject.transform;

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
}

public class MonoBehaviour : Behaviour
{
}

public class Transform : Component
{
    internal List<Transform> Children { get; } = new List<Transform>();

    public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

    public void SetParent(Transform parent)
    {
        parent.Children.Add(this);
    }
}

public readonly record struct Vector3(float x, float y, float z)
{
    public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
}

public readonly record struct Color(float r, float g, float b, float a)
{
    public static Color white => new Color(1f, 1f, 1f, 1f);
    public static Color clear => new Color(0f, 0f, 0f, 0f);
}

public class Material : Object
{
    private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
    private Dictionary<string, Texture?> m_textures = new Dictionary<string, Texture?>();

    public Material(string name)
    {
        this.name = name;
    }

    /// <summary>Whether the material's shader has the property: here, whether it was ever set.</summary>
    public bool HasProperty(string property) => m_colors.ContainsKey(property) || m_textures.ContainsKey(property);

    public Color GetColor(string property) => m_colors.GetValueOrDefault(property);

    public void SetColor(string property, Color color) => m_colors[property] = color;

    public Texture? GetTexture(string property) => m_textures.GetValueOrDefault(property);

    public void SetTexture(string property, Texture? texture) => m_textures[property] = texture;

    /// <summary>A clone has its own colours and texture slots.</summary>
    protected override Object Clone()
    {
        Material clone = (Material)base.Clone();
        clone.m_colors = new Dictionary<string, Color>(m_colors);
        clone.m_textures = new Dictionary<string, Texture?>(m_textures);
        return clone;
    }
}

public class MeshRenderer : Component
{
    private Material[] m_materials = [];

    /// <summary>Like Unity's, the getter returns a copy: edits take effect only when assigned back.</summary>
    public Material[] sharedMaterials
    {
        get => (Material[])m_materials.Clone();
        set => m_materials = (Material[])value.Clone();
    }
}

/// <summary>A texture with its pixels row by row from the bottom left.</summary>
public class Texture : Object
{
    internal Texture(int width, int height)
    {
        this.width = width;
        this.height = height;
        Pixels = new Color[width * height];
    }

    public int width { get; }
    public int height { get; }
    internal Color[] Pixels { get; }
}

public enum TextureFormat
{
    RGBA32,
}

public enum RenderTextureFormat
{
    ARGB32,
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        : base(width, height)
    {
    }

    public Color[] GetPixels() => (Color[])Pixels.Clone();

    public void SetPixels(Color[] colors) => colors.CopyTo(Pixels, 0);

    /// <summary>Copies the rectangle of the active render texture into this texture at (destX, destY).</summary>
    public void ReadPixels(Rect source, int destX, int destY)
    {
        RenderTexture active = RenderTexture.active ?? throw new InvalidOperationException("No active render texture.");
        for (int y = 0; y < (int)source.height; y++)
        {
            for (int x = 0; x < (int)source.width; x++)
            {
                Pixels[(destY + y) * width + destX + x] = active.Pixels[((int)source.y + y) * active.width + (int)source.x + x];
            }
        }
    }

    /// <summary>Uploads the pixels to the GPU in Unity; there is none here, and the pixels are already kept.</summary>
    public void Apply()
    {
    }
}

public class RenderTexture : Texture
{
    private RenderTexture(int width, int height)
        : base(width, height)
    {
    }

    public static RenderTexture? active { get; set; }

    public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
        new RenderTexture(width, height);

    public static void ReleaseTemporary(RenderTexture temporary)
    {
    }
}

public static class Graphics
{
    /// <summary>Scales the source's pixels into the target, each target pixel taking the source pixel under its centre.</summary>
    public static void Blit(Texture source, RenderTexture dest)
    {
        for (int y = 0; y < dest.height; y++)
        {
            for (int x = 0; x < dest.width; x++)
            {
                int sx = (2 * x + 1) * source.width / (2 * dest.width);
                int sy = (2 * y + 1) * source.height / (2 * dest.height);
                dest.Pixels[y * dest.width + x] = source.Pixels[sy * source.width + sx];
            }
        }
    }
}

public readonly record struct Rect(float x, float y, float width, float height);

public static class Mathf
{
    public static int Min(int a, int b) => Math.Min(a, b);
}

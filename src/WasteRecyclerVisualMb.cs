using UnityEngine;
using System;
using System.Collections.Generic;

namespace TorvaRel;

/// <summary>
/// Post-spawn visual mutation for the Waste Recycler. Attached from a Harmony patch on
/// EntityMb.Initialize so we run AFTER the prefab GameObject is created and instantiated.
///
/// Does two things, once per entity:
///   1) Scales the root transform by 1.3x for a visibly larger footprint than vanilla.
///   2) Tints every renderer's materials with a color picked per material (brown, red or neutral).
/// </summary>
public class WasteRecyclerVisualMb : MonoBehaviour
{
    private bool _scaled;
    private bool _tinted;

    /// <summary>
    /// Multiplies the prefab's existing scale, so a 1.0 root becomes 1.3 and anything already
    /// scaled grows further.
    /// </summary>
    private const float ScaleFactor = 1.3f;
    private const float BrownTintR = 0.45f;
    private const float BrownTintG = 0.32f;
    private const float BrownTintB = 0.22f;

    private const float RedTintR = 0.75f;
    private const float RedTintG = 0.1f;
    private const float RedTintB = 0.1f;

    private const float NeutralTintR = 0.55f;
    private const float NeutralTintG = 0.52f;
    private const float NeutralTintB = 0.5f;

    /// <summary>
    /// Work happens in LateUpdate rather than on attach so renderers created during spawn are
    /// present.
    /// </summary>
    private void LateUpdate()
    {
        // 1) Scale — do once.
        if (!_scaled)
        {
            try
            {
                // Guarded by _scaled so the multiply happens once; a second pass would compound to
                // 1.69x.
                transform.localScale = transform.localScale * ScaleFactor;
                _scaled = true;
            }
            catch (Exception) { }
        }

        // 2) Tint — once, after scaling is applied.
        if (!_tinted)
        {
            try
            {
                MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>(true);
                // Returning here leaves _tinted false, so tinting retries each frame until
                // renderers appear.
                if (renderers == null || renderers.Length == 0) return;

                foreach (MeshRenderer mr in renderers)
                {
                    if (mr == null) continue;

                    // sharedMaterials returns a copy of the array, so edits only take effect when
                    // assigned back below.
                    Material[] mats = mr.sharedMaterials;
                    if (mats == null) continue;

                    bool any = false;
                    for (int i = 0; i < mats.Length; i++)
                    {
                        Material src = mats[i];
                        if (src == null) continue;

                        // Cache is keyed by the source material, so every recycler reuses one
                        // clone per original and vanilla plants sharing that material are left
                        // untouched.
                        int key = src.GetInstanceID();
                        if (s_tintedCache.TryGetValue(key, out Material cached))
                        {
                            mats[i] = cached;
                            any = true;
                            continue;
                        }

                        // Tinting a clone keeps the vanilla material, and thus the vanilla sorting
                        // plant, unchanged.
                        Material clone = UnityEngine.Object.Instantiate(src);
                        Color tint = PickTintForMaterial(clone, src.name ?? "");

                        // Both colour property names are set so built-in and URP-style shaders are
                        // covered.
                        if (clone.HasProperty("_Color"))
                            clone.SetColor("_Color", tint);
                        if (clone.HasProperty("_BaseColor"))
                            clone.SetColor("_BaseColor", tint);

                        s_tintedCache[key] = clone;
                        mats[i] = clone;
                        any = true;
                    }

                    if (any)
                        mr.sharedMaterials = mats;
                }

                // Any exception before this leaves _tinted false and the whole pass reruns next
                // frame; cached clones keep it from duplicating materials.
                _tinted = true;
            }
            catch (Exception) { }
        }
    }

    /// <summary>Pick a tint based on the vanilla material name and its dominant color, so every sub-mesh gets a visibly different color.</summary>
    private static Color PickTintForMaterial(Material m, string nameHint)
    {
        // Name hints take priority over colour analysis; wood-related words are checked before
        // red-related ones.
        string n = nameHint.ToLowerInvariant();

        // Name-based hints: wood frame, box crate, etc.
        if (n.Contains("wood") || n.Contains("plank") || n.Contains("frame") || n.Contains("brown"))
            return new Color(BrownTintR, BrownTintG, BrownTintB, 1f);
        if (n.Contains("red") || n.Contains("crate") || n.Contains("box") || n.Contains("paint"))
            return new Color(RedTintR, RedTintG, RedTintB, 1f);

        // Fallback: inspect the material's base color to guess what the original looks like.
        Color color = Color.white;
        try
        {
            if (m.HasProperty("_BaseColor"))
                color = m.GetColor("_BaseColor");
            else if (m.HasProperty("_Color"))
                color = m.GetColor("_Color");
            // Also multiply in the main texture's average color if possible.
            Color texAvg = TryGetMainTextureAverage(m);
            // Alpha 0 from the texture helper means no usable average, leaving the base colour
            // alone.
            if (texAvg.a > 0f) color = new Color(color.r * texAvg.r, color.g * texAvg.g, color.b * texAvg.b, 1f);
        }
        catch { }

        float r = color.r;
        float g = color.g;
        float b = color.b;

        // Reddish = warm material → red paint.
        if (r > g + 0.1f && r > b + 0.1f && g < 0.45f && b < 0.45f)
            return new Color(RedTintR, RedTintG, RedTintB, 1f);

        // Brownish = wood → brown. Wood is R>G>B with R-B difference > 0.1.
        if (r > g && g > b && (r - b) > 0.1f && b < 0.45f)
            return new Color(BrownTintR, BrownTintG, BrownTintB, 1f);

        // Default: neutral gray/steel-ish.
        return new Color(NeutralTintR, NeutralTintG, NeutralTintB, 1f);
    }

    /// <summary>
    /// Returns alpha 0 as a sentinel for "no average" when there is no readable 2D texture or on
    /// any failure.
    /// </summary>
    private static Color TryGetMainTextureAverage(Material m)
    {
        try
        {
            Texture tex = null;
            if (m.HasProperty("_BaseMap")) tex = m.GetTexture("_BaseMap");
            if (tex == null && m.HasProperty("_MainTex")) tex = m.GetTexture("_MainTex");

            Texture2D t2d = tex as Texture2D;
            if (t2d == null) return Color.clear;

            int key = t2d.GetInstanceID();
            if (s_texAvgCache.TryGetValue(key, out Color val)) return val;

            // Downsample to at most 8x8 via a temporary render texture and read it back.
            int w = Mathf.Min(t2d.width, 8);
            int h = Mathf.Min(t2d.height, 8);
            if (w <= 0 || h <= 0) return Color.clear;

            var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(t2d, rt);
            // The previous active render texture is restored so other rendering is not redirected.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = rt;
            var tmp = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tmp.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            tmp.Apply();
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);

            Color[] pix = tmp.GetPixels();
            UnityEngine.Object.Destroy(tmp);
            float r = 0f, g = 0f, b = 0f, a = 0f;
            int n = 0;
            foreach (Color c in pix)
            {
                // Mostly transparent pixels are skipped so cut-out areas do not darken the
                // average.
                if (c.a < 0.5f) continue;
                r += c.r; g += c.g; b += c.b; a += c.a;
                n++;
            }
            // A fully transparent texture is cached with the sentinel so it is not resampled.
            if (n == 0) { s_texAvgCache[key] = Color.clear; return s_texAvgCache[key]; }
            Color avg = new Color(r / n, g / n, b / n, 1f);
            s_texAvgCache[key] = avg;
            return avg;
        }
        catch
        {
            return Color.clear;
        }
    }

    /// <summary>
    /// Static caches live for the process; entries keyed by instance ID persist across entities.
    /// </summary>
    private static readonly Dictionary<int, Material> s_tintedCache = new Dictionary<int, Material>();
    private static readonly Dictionary<int, Color> s_texAvgCache = new Dictionary<int, Color>();
}

using Mafi;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using System;
using System.Reflection;

namespace TorvaRel;

/// <summary>
/// Compatibility shim for the recipe builder API across game versions.
///
/// On first use it detects whether RecipeProtoBuilder.Start takes only the recipe ID (newer API, where
/// machine and duration are bound via BindTo on the result of BuildAndAdd) or a title, the ID and the
/// machine (older API, where the duration is set with SetDuration before BuildAndAdd). It then
/// dispatches the matching calls via reflection.
/// </summary>
public static class RecipeCompat
{
    static bool s_init;
    static bool s_isNew;          // true when Start(RecipeProto.ID) is available
    static MethodInfo? s_startNew;  // Start(RecipeProto.ID)
    static MethodInfo? s_startOld;  // Start(string, ID, MachineProto)
    static MethodInfo? s_buildAndAdd;
    static MethodInfo? s_setDuration; // SetDuration(Duration) — older API only
    static MethodInfo? s_bindTo;      // BindTo(machine, duration, ...) — newer API only

    /// <summary>
    /// Reflection lookups run once; later calls reuse the cached MethodInfo values.
    /// </summary>
    static void Init()
    {
        if (s_init) return;

        Type builderType = typeof(RecipeProtoBuilder);
        s_startNew = builderType.GetMethod("Start", new[] { typeof(RecipeProto.ID) });
        s_startOld = builderType.GetMethod("Start", new[] { typeof(string), typeof(RecipeProto.ID), typeof(MachineProto) });
        // Which API is used is decided solely by whether the single-ID Start overload exists.
        s_isNew = s_startNew != null;

        Type stateType = typeof(RecipeProtoBuilder.State);
        // BindTo is looked up on the type returned by BuildAndAdd, matched by name and by the
        // shape of its leading parameters.
        s_buildAndAdd = stateType.GetMethod("BuildAndAdd", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
        // Only the method set of the active API is resolved, so the other one stays null and must
        // never be invoked.
        if (s_isNew)
        {
            // If no BindTo matches, s_bindTo stays null and Finish throws on the newer API.
            foreach (MethodInfo m in s_buildAndAdd.ReturnType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != "BindTo") continue;
                ParameterInfo[] ps = m.GetParameters();
                // At least the two leading params (machine: MachineProto, duration: Duration); any
                // further parameters are filled in Finish. Pick the first method that matches.
                if (ps.Length >= 2 && ps[0].ParameterType == typeof(MachineProto) && ps[1].ParameterType == typeof(Duration))
                {
                    s_bindTo = m;
                    break;
                }
            }
        }
        else
        {
            s_setDuration = stateType.GetMethod("SetDuration", new[] { typeof(Duration) });
        }

        // Set last, so a throw during lookup leaves Init to retry on the next call.
        s_init = true;
    }

    /// <summary>Begin a recipe. On the newer API the recipe-machine link is set in Finish.</summary>
    public static RecipeProtoBuilder.State Start(ProtoRegistrator registrator, RecipeProto.ID recipeId, string title, MachineProto machine)
    {
        Init();
        RecipeProtoBuilder builder = registrator.RecipeProtoBuilder;
        // Title and machine are ignored on the newer API; they only reach the older Start.
        return (RecipeProtoBuilder.State)(s_isNew
            ? s_startNew!.Invoke(builder, new object[] { recipeId })
            : s_startOld!.Invoke(builder, new object[] { title, recipeId, machine }));
    }

    /// <summary>Attach <paramref name="machine"/> + <paramref name="duration"/> and add the recipe to its builder.</summary>
    public static void Finish(RecipeProtoBuilder.State state, MachineProto machine, Duration duration)
    {
        Init();
        if (s_isNew)
        {
            // Newer API: BuildAndAdd returns the object that BindTo is called on.
            object bindingState = s_buildAndAdd!.Invoke(state, null);
            // Arrays are sized from the resolved BindTo so calls keep working if extra parameters
            // appear.
            ParameterInfo[] bindArgs = s_bindTo!.GetParameters();
            object?[] callArgs = new object?[bindArgs.Length];
            callArgs[0] = machine;
            callArgs[1] = duration;
            // Fill any trailing parameters: int → 1, Nullable<T> → null, other value types →
            // default(T), reference types → null.
            for (int i = 2; i < bindArgs.Length; i++)
            {
                Type t = bindArgs[i].ParameterType;
                // Trailing int parameters get 1 rather than 0, presumably a count or multiplier; a
                // zero could disable the binding.
                if (t == typeof(int))
                    callArgs[i] = 1;
                else if (Nullable.GetUnderlyingType(t) != null)
                    callArgs[i] = null;
                else if (t.IsValueType)
                    callArgs[i] = Activator.CreateInstance(t);
                else
                    callArgs[i] = null;
            }
            s_bindTo!.Invoke(bindingState, callArgs);
        }
        else
        {
            // On the older API the duration must be set before BuildAndAdd, since the state is
            // consumed by building.
            s_setDuration!.Invoke(state, new object[] { duration });
            s_buildAndAdd!.Invoke(state, null);
        }
    }
}

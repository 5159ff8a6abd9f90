/*
 * Calls game methods by name through reflection. A method that is missing or renamed then yields
 * null and a single warning instead of an exception. Call builds a cache key from the target's
 * runtime type, the method name and the argument types. On a cache miss, Find resolves the method
 * once, and the result is cached even when it is null. Arguments the caller leaves out are filled
 * from parameter defaults, or with default values. Message, AddItemAt and Changed wrap Call for
 * the fixed members this mod uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Object = UnityEngine.Object;

namespace GarsaVik.EffortlessStorage;

/// <summary>
///   Guarded access for the member calls this mod makes, so a renamed
///   assembly_valheim method degrades instead of throwing.
/// </summary>
internal static class Compat
{
    private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Maps each call key to its resolved method. A failed lookup is stored as null, so it is never
    /// searched again.
    /// </summary>
    private static readonly Dictionary<string, MethodInfo> Cache = new();
    /// <summary>
    /// Holds each key already reported as not found, so the warning is logged only once per key.
    /// </summary>
    private static readonly HashSet<string> Warned = new();

    /// <summary>
    ///   Invokes by name on the runtime type's full hierarchy, searching each
    ///   type's own methods so private members found on a base type still
    ///   bind. Parameters past the given arguments are filled from their
    ///   defaults.
    /// </summary>
    internal static object? Call(object? target, string name, params object?[] lead)
    {
        if (target is null)
        {
            return null;
        }

        var t = target.GetType();
        // For example, Set called with a string and an int gives the key "<full type
        // name>.Set/String,Int32". The same name called with different argument types resolves on
        // its own.
        var key = t.FullName + "." + name + "/" + string.Join(",", lead.Select(a => a == null ? "null" : a.GetType().Name));
        if (!Cache.TryGetValue(key, out var m))
        {
            m = Find(t, name, lead);
            Cache[key] = m!;
            if (m != null)
            {
                Plugin.Log("Effortless Storage: using " + t.Name + "." + name + "(" + string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name)) + ")");
            }
        }

        if (m == null)
        {
            if (Warned.Add(key))
            {
                Plugin.Warn("Effortless Storage: " + t.Name + "." + name + " not found");
            }

            return null;
        }

        var ps = m.GetParameters();
        var args = new object?[ps.Length];
        // Extra parameters take their declared default if there is one. Otherwise a value type
        // gets a zeroed instance, and a reference type gets null.
        for (var i = 0; i < ps.Length; i++)
        {
            if (i < lead.Length)
            {
                args[i] = lead[i];
            }
            else if (ps[i].HasDefaultValue)
            {
                args[i] = ps[i].DefaultValue;
            }
            else
            {
                args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
            }
        }

        return m.Invoke(target, args);
    }

    // direct methods first
    private static MethodInfo? Find(Type t, string name, object?[] lead)
    {
        MethodInfo? best = null;

        // Walks from the runtime type up through its base types, looking only at methods each type
        // declares itself. The first type that has a match ends the search, so a derived method
        // hides base ones.
        for (var step = t; step != null; step = step.BaseType)
        {
            foreach (var m in step.GetMethods(All | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name)
                {
                    continue;
                }

                var ps = m.GetParameters();
                if (ps.Length < lead.Length)
                {
                    continue;
                }

                var ok = true;
                for (var i = 0; i < lead.Length && ok; i++)
                {
                    var pt = ps[i].ParameterType;
                    // A null argument fits only a parameter that is not a value type. A non-null
                    // argument must be assignable to the parameter's type.
                    ok = lead[i] == null ? !pt.IsValueType : pt.IsAssignableFrom(lead[i]!.GetType());
                }

                for (var i = lead.Length; i < ps.Length && ok; i++)
                {
                    ok = ps[i].HasDefaultValue || ps[i].ParameterType.IsValueType || ps[i].ParameterType.IsByRef == false;
                }

                // Among matches in the same type, the one with the fewest parameters wins.
                if (ok && (best == null || ps.Length < best.GetParameters().Length))
                {
                    best = m;
                }
            }

            if (best != null)
            {
                return best;
            }
        }

        return null;
    }

    internal static void Message(Player p, MessageHud.MessageType type, string text) =>
        Call(p, nameof(Player.Message), type, text);

    internal static bool AddItemAt(Inventory inv, ItemDrop.ItemData item, int amount, int x, int y)
    {
        var r = Call(inv, nameof(Inventory.AddItem), item, amount, x, y);
        // A missing method or a result that is not a bool counts as failure.
        return r is bool ok && ok;
    }

    internal static void Changed(Inventory inv) => Call(inv, "Changed");
}

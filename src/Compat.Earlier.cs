/*
 * Calls game methods by name through reflection, so callers can use them without binding to one
 * exact signature. Call builds a key from the target's runtime type, the method name and the
 * runtime type names of the leading arguments. It asks Find only on the first use of that key and
 * caches the result. It then fills any extra parameters and invokes the method. A found method is
 * logged once, and a missing one is warned about once per key and makes the call return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GarsaVik.EffortlessStorage
{
    internal static class Compat
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Maps each call key to its resolved method, including null for a failed lookup, so a
        /// missing method is never searched for twice.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> Cache = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// Keys already warned about, so a missing method produces a single warning however often
        /// it is called.
        /// </summary>
        private static readonly HashSet<string> Warned = new HashSet<string>();

        internal static object Call(object target, string name, params object[] lead)
        {
            if (target == null) return null;
            var t = target.GetType();
            // For AddItemAt the key looks like the inventory's FullName +
            // ".AddItem/ItemData,Int32,Int32,Int32", because boxed ints report Int32. A null
            // argument contributes "null", so a call with a null argument and one with a typed
            // argument can resolve to different methods.
            var key = t.FullName + "." + name + "/" +
                string.Join(",", lead.Select(a => a == null ? "null" : a.GetType().Name).ToArray());

            MethodInfo m;
            if (!Cache.TryGetValue(key, out m))
            {
                m = Find(t, name, lead);
                Cache[key] = m;
                if (m != null)
                    Plugin.Log("Effortless Storage: using " + t.Name + "." + name + "(" +
                        string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name).ToArray()) + ")");
            }
            if (m == null)
            {
                if (Warned.Add(key)) Plugin.Warn("Effortless Storage: " + t.Name + "." + name + " not found");
                return null;
            }

            var ps = m.GetParameters();
            var args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                // The caller's arguments fill the first slots. A later parameter gets its declared
                // default if it has one, otherwise zero/default for a value type or null for a
                // reference type. For example, AddItem(item, 4, 1, 2) matching a five-parameter
                // overload gets a default fifth argument.
                if (i < lead.Length) args[i] = lead[i];
                else if (ps[i].HasDefaultValue) args[i] = ps[i].DefaultValue;
                else args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
            }
            return m.Invoke(target, args);
        }

        /// <summary>
        /// Walks from the runtime type up through its base types, looking only at methods declared
        /// at each level. Public and non-public instance methods are both searched.
        /// </summary>
        private static MethodInfo Find(Type t, string name, object[] lead)
        {
            MethodInfo best = null;
            for (var tt = t; tt != null; tt = tt.BaseType)
            {
                foreach (var m in tt.GetMethods(All | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    // A candidate must have at least as many parameters as there are leading
                    // arguments. A null argument only fits a non-value parameter type.
                    if (ps.Length < lead.Length) continue;

                    bool ok = true;
                    for (int i = 0; i < lead.Length && ok; i++)
                    {
                        var lt = ps[i].ParameterType;
                        if (lead[i] == null) ok = !lt.IsValueType;
                        else ok = lt.IsAssignableFrom(lead[i].GetType());
                    }
                    for (int i = lead.Length; i < ps.Length && ok; i++)
                        ok = ps[i].HasDefaultValue || ps[i].ParameterType.IsValueType || !ps[i].ParameterType.IsByRef;
                    if (!ok) continue;

                    // Within one type level, the accepted overload with the fewest parameters
                    // wins. This keeps the number of filled-in defaults small.
                    if (best == null || ps.Length < best.GetParameters().Length) best = m;
                }
                // The search stops at the most derived level with any match. An overload there
                // wins even if a base type has a shorter one.
                if (best != null) return best;
            }
            return null;
        }

        // Shows text through the player's MessageHud.
        internal static void Message(Player p, MessageHud.MessageType type, string text)
        {
            Call(p, "Message", type, text);
        }

        internal static bool AddItemAt(Inventory inv, ItemDrop.ItemData item, int amount, int x, int y)
        {
            // True only when the invoked method returned a boxed true. A missing method (null) or
            // a non-bool result both yield false.
            return Call(inv, "AddItem", item, amount, x, y) is bool b && b;
        }

        internal static void Changed(Inventory inv)
        {
            Call(inv, "Changed");
        }
    }
}

/*
 * Deposits a player's items into nearby chests, triggered from a rune, and moves an item only into
 * chests that already hold something with the same name. Run gathers the containers within the
 * configured radius of the rune, drops the ones it must not touch or that are busy, and sorts the
 * rest nearest first. For each item Keep lets through, it walks those chests in order and calls
 * Move to fill the chest. It tallies per-chest and leftover counts, which drive the rune's glow
 * and beams, the player messages and a log line. Label and Highlight are separate helpers that
 * decorate a single chest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarsaVik.EffortlessStorage
{
    internal static class Depositor
    {
        /// <summary>
        /// Returns true for anything that must stay with the player: null items or items without
        /// shared data, what is worn or held, the hotbar, and categories that are off in the rune's mask.
        /// </summary>
        private static bool Keep(ItemDrop.ItemData it, int mask)
        {
            // Items without shared data are kept because everything after this reads
            // m_shared.m_name.
            if (it == null || it.m_shared == null) { return true; }
            if (it.m_equipped) { return true; }
            if (it.m_gridPos.y == 0) { return true; }
            return !Categories.On(mask, Categories.Of(it));
        }

        internal static void Run(Player player, DepositRune rune)
        {
            var radius = Plugin.Radius.Value;
            var origin = rune.transform.position;
            var inv = player.GetInventory();
            var mine = player.GetPlayerID();
            // The rune's category mask is read once here and passed to Keep for every inventory
            // item.
            var mask = Categories.MaskOf(rune.GetComponent<ZNetView>());

            var chests = new List<Container>();
            // Counts chests skipped because they are in use or another player stands near them,
            // and the count is reported at the end.
            var busy = 0;
            foreach (var c in UnityEngine.Object.FindObjectsOfType<Container>())
            {
                if (!c || Vector3.Distance(c.transform.position, origin) > radius) { continue; }
                // Only things that are really ours: other peoples' chests, a hull, a cart, a locked chest all get left alone.
                var nview = c.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) { continue; }
                if (c.GetComponentInParent<Ship>() != null || c.GetComponentInParent<Vagon>() != null) { continue; }
                // Compat.Call returns an object, so only an explicit false result skips the chest;
                // a null or non-bool result lets it through.
                var ok = Compat.Call(c, "CheckAccess", mine);
                if (ok is bool b && !b) { continue; }
                if (!PrivateArea.CheckAccess(c.transform.position, 0f, false, false)) { continue; }
                if (c.IsInUse() || SomeoneElseAt(c.transform.position, player)) { busy++; continue; }
                chests.Add(c);
            }
            // Sorted by ascending distance, so nearer chests are filled before farther ones.
            chests.Sort((a, b) => Vector3.Distance(a.transform.position, origin).CompareTo(Vector3.Distance(b.transform.position, origin)));

            var moved = 0;
            // Maps each chest to item name and amount received; its Count is the number of chests
            // shown in the message, and its entries feed the beams.
            var where = new Dictionary<Container, Dictionary<string, int>>();
            // Holds names that matched some chest but could not be fully stored, with the amount
            // still carried.
            var left = new Dictionary<string, int>();

            // A snapshot is iterated because Move can remove the item from the inventory during
            // the loop.
            foreach (var it in inv.GetAllItems().ToList())
            {
                if (Keep(it, mask)) { continue; }
                var name = it.m_shared.m_name;
                var stored = false;
                foreach (var c in chests)
                {
                    var ci = c.GetInventory();
                    // Only chests already holding that name qualify, and stored becomes true even
                    // if the chest turns out to be full.
                    if (ci == null || !ci.GetAllItems().Any(x => x != null && x.m_shared != null && x.m_shared.m_name == name)) { continue; }
                    stored = true;
                    var nv = c.GetComponent<ZNetView>();
                    // Takes ownership of the chest's network object before its inventory is
                    // written.
                    if (!nv.IsOwner()) { nv.ClaimOwnership(); }
                    if (!inv.ContainsItem(it)) { break; }
                    var got = Move(inv, ci, it);
                    // Read after Move, because Move removes a fully moved item from the inventory.
                    var remaining = inv.ContainsItem(it) ? it.m_stack : 0;
                    if (got > 0)
                    {
                        moved += got;
                        if (!where.TryGetValue(c, out var dict)) { where[c] = dict = new Dictionary<string, int>(); }
                        dict[name] = (dict.TryGetValue(name, out var b) ? b : 0) + got;
                    }
                    // Ends this stack's chest loop once Move has taken it all (remaining is 0 when the
                    // item left the inventory); otherwise the next nearer-to-farther chest holding
                    // the same name gets the remainder.
                    if (remaining == 0) { break; }           // all of this stack is stored
                }
                // For example, 30 wood facing matching chests with room for only 20 leaves
                // left["wood"] = 10.
                if (stored && inv.ContainsItem(it))
                {
                    left[name] = (left.TryGetValue(name, out var b) ? b : 0) + it.m_stack;
                }
            }

            if (moved > 0)
            {
                rune.Glow();
                // What went in and how many chests got any of it.
                var key = where.Count == 1 ? "$evdavio_deposit_done1" : "$evdavio_deposit_done";
                Compat.Message(player, MessageHud.MessageType.Center,
                    string.Format(Localization.instance.Localize(key), moved, where.Count));
                rune.Beams(where.ToList());
            }
            else if (left.Count == 0) { Compat.Message(player, MessageHud.MessageType.Center, Localization.instance.Localize("$evdavio_deposit_none")); }

            if (left.Count > 0)
            {
                // Only the first two names are listed; with four kinds left, the text ends in "
                // +2".
                var names = string.Join(", ", left.Take(2).Select(kv => Localization.instance.Localize(kv.Key) + " ×" + kv.Value));
                if (left.Count > 2) { names += " +" + (left.Count - 2); }
                Compat.Message(player, MessageHud.MessageType.TopLeft,
                    string.Format(Localization.instance.Localize("$evdavio_deposit_left"), names));
            }
            if (busy > 0) { Compat.Message(player, MessageHud.MessageType.TopLeft, string.Format(Localization.instance.Localize("$evdavio_deposit_busy"), busy)); }

            Plugin.Log(string.Format("Effortless Storage: {0} items into {1} chests, {2} kinds left, {3} chests busy", moved, where.Count, left.Count, busy));
        }

        /// <summary>Edits the item in place so whatever holds it keeps the reference: tops up matching stacks, then clones the remainder into empty slots.</summary>
        private static int Move(Inventory from, Inventory to, ItemDrop.ItemData item)
        {
            var before = item.m_stack;
            // Clamped to at least 1 so each empty-slot pass takes at least one unit and the loop
            // always makes progress.
            var max = Math.Max(1, item.m_shared.m_maxStackSize);
            // Existing stacks are topped up only for stackable items, and only when name, quality
            // and variant all match.
            if (max > 1)
            {
                foreach (var x in to.GetAllItems())
                {
                    if (item.m_stack <= 0) { break; }
                    if (x == null || x.m_shared == null || x.m_shared.m_name != item.m_shared.m_name) { continue; }
                    if (x.m_quality != item.m_quality || x.m_variant != item.m_variant) { continue; }
                    // For example, with max 50, a chest stack of 45 and 12 carried, add is 5 and 7
                    // remain for the next stack or an empty slot.
                    var room = max - x.m_stack;
                    if (room <= 0) { continue; }
                    var add = Math.Min(room, item.m_stack);
                    x.m_stack += add;
                    item.m_stack -= add;
                }
            }
            while (item.m_stack > 0)
            {
                // An empty slot is looked up through Compat.Call; a missing result or a negative
                // coordinate means the chest is full, and the remainder stays with the player.
                var empty = Compat.Call(to, "FindEmptySlot", false);
                if (!(empty is Vector2i p) || p.x < 0 || p.y < 0) { break; }
                var n = Math.Min(max, item.m_stack);
                // A clone goes into the chest so the original item object stays with the player's
                // inventory while only its m_stack shrinks.
                var copy = item.Clone();
                copy.m_stack = n;
                copy.m_equipped = false;
                if (!Compat.AddItemAt(to, copy, n, p.x, p.y)) { break; }
                item.m_stack -= n;
            }
            var moved = before - item.m_stack;
            if (moved > 0)
            {
                // A fully moved item leaves the source inventory; a partial move only marks the
                // source changed. The target is marked changed in both cases.
                if (item.m_stack <= 0) { from.RemoveItem(item); } else { Compat.Changed(from); }
                Compat.Changed(to);
            }
            return moved;
        }

        private static bool SomeoneElseAt(Vector3 pos, Player me)
        {
            foreach (var p in Player.GetAllPlayers())
            {
                if (!p || p == me) { continue; }
                // Any other player within 4 units of the chest makes it count as busy in Run.
                if (Vector3.Distance(p.transform.position, pos) < 4f) { return true; }
            }
            return false;
        }

        /// <summary>Says what went into a chest, above it: the what and the how much.</summary>
        internal static void Label(Container c, Dictionary<string, int> got)
        {
            try
            {
                // Up to three entries are shown, with an ellipsis when more names went in.
                var lines = string.Join(" · ", got.Take(3).Select(kv => Localization.instance.Localize(kv.Key) + " ×" + kv.Value));
                if (got.Count > 3) { lines += " …"; }
                // Nothing is shown when there is no chat instance.
                Chat.instance?.SetNpcText(c.gameObject, Vector3.up * 1.4f, 30f, 5f, "", lines, false);
            }
            catch (Exception e) { Plugin.Warn("Effortless Storage: label failed (" + e.Message + ")"); }
        }

        /// <summary>Lights up the chest's piece highlight: finds the first Highlight method on its WearNTear and fills in its arguments.</summary>
        internal static void Highlight(Container c)
        {
            try
            {
                var wnt = c.GetComponent<WearNTear>();
                if (wnt == null) { return; }
                // Uses the first method named Highlight that reflection returns. Color parameters
                // get a fixed tint, floats get 2.5, and any other parameter gets its default
                // value, or zero or null when it has none.
                foreach (var m in typeof(WearNTear).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    if (m.Name != "Highlight") { continue; }
                    var ps = m.GetParameters();
                    var args = new object[ps.Length];
                    for (var i = 0; i < ps.Length; i++)
                    {
                        if (ps[i].ParameterType == typeof(Color)) { args[i] = new Color(0.9f, 0.77f, 0.45f); }
                        else if (ps[i].ParameterType == typeof(float)) { args[i] = 2.5f; }
                        else { args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null); }
                    }
                    m.Invoke(wnt, args);
                    break;
                }
            }
            catch { /* presentation only */ }
        }
    }
}

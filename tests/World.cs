using System;
using System.IO;
using System.Linq;
using GarsaVik.EffortlessStorage;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

// The stand-ins keep the host's global state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host for a test: the mod loader adds the plugin, the game loads its prefabs (one
/// vanilla stone piece among them) and places runes, chests and players; the console is captured.
/// </summary>
internal sealed class World : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    internal readonly StringWriter Output = new();
    internal readonly Plugin Mod;
    internal readonly GameObject Stone;

    internal World()
    {
        Host.Reset();
        Console.SetOut(Output);
        Mod = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Stone = new GameObject("stone_wall_1x1");
        Stone.AddComponent<Piece>().m_placeEffect = new EffectList();
        Stone.AddComponent<WearNTear>().m_hitEffect = new EffectList();
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
    }

    internal DepositRune PlaceRune(Vector3 at) =>
        UnityEngine.Object.Instantiate(PieceManager.Instance.GetPiece(Plugin.PrefabName).PiecePrefab, at, Quaternion.identity).GetComponent<DepositRune>();

    internal Player AddPlayer(Vector3 at, long id = 1, bool local = true)
    {
        var go = new GameObject("Player" + id);
        go.transform.position = at;
        go.AddComponent<PlayerController>();
        var p = go.AddComponent<Player>();
        p.m_playerID = id;
        if (local)
        {
            Player.m_localPlayer = p;
        }
        return p;
    }

    internal Container AddChest(Vector3 at, params ItemDrop.ItemData[] items)
    {
        var go = new GameObject("Chest");
        go.transform.position = at;
        go.AddComponent<ZNetView>();
        go.AddComponent<WearNTear>();
        var c = go.AddComponent<Container>();
        for (var i = 0; i < items.Length; i++)
        {
            c.GetInventory().AddItem(items[i], items[i].m_stack, i % c.m_width, i / c.m_width);
        }
        return c;
    }

    internal static ItemDrop.ItemData Item(string name, int stack = 1, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material, float food = 0f) =>
        new() { m_stack = stack, m_shared = { m_name = name, m_itemType = type, m_maxStackSize = 50, m_food = food } };

    // Puts the item in the player's inventory at x, y and answers the stack it became.
    internal static ItemDrop.ItemData Give(Player p, ItemDrop.ItemData item, int x, int y)
    {
        p.GetInventory().AddItem(item, item.m_stack, x, y);
        return p.GetInventory().GetAllItems().Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    }

    internal static int Count(Inventory inv, string name) =>
        inv.GetAllItems().Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    public void Dispose() => Console.SetOut(_console);
}

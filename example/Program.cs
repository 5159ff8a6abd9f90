// Plays the host on the stand-ins: the mod loader loads the mod, the game places the rune, the
// chests and the player, and the player hovers over the rune, uses it and chooses its categories.
using System;
using System.Linq;
using GarsaVik.EffortlessStorage;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;
using Type = ItemDrop.ItemData.ItemType;

// The mod loader.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game: its prefabs are loaded, one vanilla stone piece among them, and the rune is placed.
var stone = new GameObject("stone_wall_1x1");
// The stone piece is made before the vanilla-prefab callback fires, so it already exists when the
// mod's handler runs.
stone.AddComponent<Piece>();
stone.AddComponent<WearNTear>();
PrefabManager.InvokeOnVanillaPrefabsAvailable();
// The rune is a copy of the prefab the mod registered under Plugin.PrefabName, placed at the
// origin, so the chests below are 3, 6 and 30 units from it.
var rune = Object.Instantiate(PieceManager.Instance.GetPiece(Plugin.PrefabName).PiecePrefab, Vector3.zero, Quaternion.identity)
    .GetComponent<DepositRune>();
new GameObject("Camera").AddComponent<GameCamera>();

var playerObject = new GameObject("Player");
playerObject.transform.position = new Vector3(1f, 0f, 1f);
playerObject.AddComponent<PlayerController>();
// The new player becomes the local player; each Give puts a stack at the grid column and row that
// follow its size.
var player = Player.m_localPlayer = playerObject.AddComponent<Player>();
Give(player.GetInventory(), "Wood", 30, 0, 1);
// Give returns the item it added, so the sword can be marked as equipped.
Give(player.GetInventory(), "SwordIron", 1, 1, 1, Type.OneHandedWeapon).m_equipped = true;
Give(player.GetInventory(), "Resin", 10, 0, 0);
Give(player.GetInventory(), "Thunderstone", 2, 2, 1);
Give(player.GetInventory(), "CookedMeat", 5, 3, 1, Type.Consumable);

var chests = new[] { Chest("Chest by the door", new Vector3(3f, 0f, 0f)), Chest("Chest in the loft", new Vector3(0f, 0f, 6f)), Chest("Far chest", new Vector3(30f, 0f, 0f)) };
Give(chests[0].GetInventory(), "Wood", 40, 0, 0);
Give(chests[0].GetInventory(), "Resin", 5, 1, 0);
Give(chests[1].GetInventory(), "Wood", 5, 0, 0);
Give(chests[1].GetInventory(), "CookedMeat", 2, 1, 0, Type.Consumable);
Give(chests[2].GetInventory(), "Thunderstone", 1, 0, 0);

// The player.
Console.WriteLine("\n> hover\n" + rune.GetHoverText());
Console.WriteLine("\n> use");
rune.Interact(player, false, false);
Host.Run(3f);
Console.WriteLine("\n> alt-use");
rune.Interact(player, false, true);
ShowMenu();
Console.WriteLine("\n> click on Cooked food");
Input.ClickAt(GUI.Drawn.First(d => d.text.EndsWith("Cooked food")).rect.center);
Host.Frame();
ShowMenu();
Console.WriteLine("\n> Escape");
// The key is read in the frame that ShowMenu runs, and an empty Drawn then prints as a closed
// menu.
Input.Press(KeyCode.Escape);
ShowMenu();
Console.WriteLine("\n> use");
rune.Interact(player, false, false);
Host.Run(3f);
Localization.instance.SetLanguage("Italian");
Console.WriteLine("\n> language: Italian, hover\n" + rune.GetHoverText());

Console.WriteLine("\n> what each one holds");
foreach (var (name, inventory) in chests.Select(c => (c.m_name, c.GetInventory())).Append(("Player", player.GetInventory())))
{
    Console.WriteLine(name + ": " + string.Join(", ", inventory.GetAllItems().Select(i => i.m_shared.m_name + " ×" + i.m_stack)));
}

static void ShowMenu()
{
    Host.Frame();
    // Empty labels are skipped, and controls that share a y are joined on one line, so each
    // printed line is one row of the menu.
    Console.WriteLine(GUI.Drawn.Count == 0 ? "(menu closed)" : string.Join("\n", GUI.Drawn.Where(d => d.text != "").GroupBy(d => d.rect.y).Select(row => string.Join("  ", row.Select(d => d.text)))));
}

static Container Chest(string name, Vector3 at)
{
    var go = new GameObject(name);
    go.transform.position = at;
    // AddComponent wakes Container at once, so the ZNetView and WearNTear are added first and
    // already exist during its Awake.
    go.AddComponent<ZNetView>();
    go.AddComponent<WearNTear>();
    var chest = go.AddComponent<Container>();
    chest.m_name = name;
    return chest;
}

static ItemDrop.ItemData Give(Inventory inventory, string name, int stack, int x, int y, Type type = Type.Material)
{
    // Every stack may reach 50, and only consumables get a food value, 30. The item returned is
    // the inventory's last, taken as the one just added.
    inventory.AddItem(new ItemDrop.ItemData { m_shared = { m_name = name, m_itemType = type, m_maxStackSize = 50, m_food = type == Type.Consumable ? 30f : 0f } }, stack, x, y);
    return inventory.GetAllItems().Last();
}

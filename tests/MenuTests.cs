/*
 * Drives the per-rune category menu: an alternate use opens it, a frame is drawn, and its labels
 * are read from GUI.Drawn. A checkbox is clicked through Input.ClickAt, Escape closes the menu,
 * and a deposit then shows that the rune's stored mask decides which items move. While the menu is
 * open, player input is off and the cursor shows; both are restored on close.
 */
using System.Linq;
using GarsaVik.EffortlessStorage;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void Alt_use_opens_the_menu_and_a_toggle_changes_what_this_rune_deposits()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(new Vector3(1f, 0f, 0f));
        new GameObject("Camera").AddComponent<GameCamera>();
        var chest = w.AddChest(new Vector3(3f, 0f, 0f), World.Item("CookedMeat"), World.Item("MeadHealthMinor"));
        World.Give(player, World.Item("CookedMeat", 4, ItemDrop.ItemData.ItemType.Consumable, 30f), 0, 1);
        World.Give(player, World.Item("MeadHealthMinor", 2, ItemDrop.ItemData.ItemType.Consumable), 1, 1);

        Assert.True(rune.Interact(player, false, true));
        Host.Frame();
        Assert.False(player.GetComponent<PlayerController>().m_takingInput);
        Assert.True(Cursor.visible);
        Assert.Contains(GUI.Drawn, d => d.text == "Choose what to deposit");
        // The default mask enables 8 of the 13 categories.
        Assert.Contains(GUI.Drawn, d => d.text == "8 of 13 categories");
        Assert.Contains(GUI.Drawn, d => d.text == "cooked and prepared dishes");

        Input.ClickAt(GUI.Drawn.First(d => d.text == "[ ] Cooked food").rect.center);
        Host.Frame();
        // The choice is stored as an int in the rune's own ZDO under Categories.ZdoKey, as the
        // default mask with the Cat.Cibo bit added.
        Assert.Equal(Categories.DefaultMask | Categories.Bit(Cat.Cibo),
            rune.GetComponent<ZNetView>().GetZDO().GetInt(Categories.ZdoKey));

        Input.Press(KeyCode.Escape);
        Host.Frame();
        Assert.DoesNotContain(GUI.Drawn, d => d.text == "Choose what to deposit");
        Assert.True(player.GetComponent<PlayerController>().m_takingInput);
        Assert.False(Cursor.visible);

        rune.Interact(player, false, false);
        // Cooked meat now moves (1 + 4 = 5), while the mead, whose category is still off, stays
        // with the player.
        Assert.Equal(5, World.Count(chest.GetInventory(), "CookedMeat"));
        Assert.Equal(2, World.Count(player.GetInventory(), "MeadHealthMinor"));
    }
}

/*
 * Tests the deposit rune end to end inside a disposable World. Each test places a rune, players
 * and chests at chosen positions and gives the player stacks in given inventory cells. It then
 * calls Interact or GetHoverText and checks inventories, the messages collected in w.Output, and
 * the objects left in the scene. Host.Frame and Host.Run advance time, which some tests need to
 * get past the use cooldown or to let beams and glows finish. Plugin.Radius and the localization
 * language are shared state that a test may change partway through.
 */
using System.Linq;
using GarsaVik.EffortlessStorage;
using UnityEngine;
using Xunit;

public class DepositTests
{
    [Fact]
    public void Hover_names_the_uses_and_the_radius_refuses_in_a_foreign_ward_and_falls_back_on_failure()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        w.AddPlayer(Vector3.zero);
        // The hover text shows the radius rounded to whole metres, so 12.6 appears as 13 m in the
        // next assertion.
        Plugin.Radius.Value = 12.6f;

        var text = rune.GetHoverText();
        Assert.StartsWith("Deposit Rune\n[<color=yellow><b>E</b></color>] Deposit into chests\n", text);
        Assert.Contains("Chests within 13 m · only where the item already is", text);
        // With the config entry gone, the hover text drops the radius line and keeps only the name
        // and the use hint.
        Plugin.Radius = null;
        Assert.Equal("Deposit Rune\n[<color=yellow><b>E</b></color>] Deposit into chests", rune.GetHoverText());
        // A ward at the origin, where the rune stands, replaces the use hint with the no-access
        // line.
        new GameObject("Ward").AddComponent<PrivateArea>();
        Assert.Equal("Deposit Rune\nYou have no access here", rune.GetHoverText());
    }

    [Fact]
    public void Use_tops_up_the_nearest_chest_then_fills_a_free_slot()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        // The player is at x=1, so the chest at x=3 is nearer than the one at x=6 and is the one
        // filled.
        var player = w.AddPlayer(new Vector3(1f, 0f, 0f));
        var near = w.AddChest(new Vector3(3f, 0f, 0f), World.Item("Wood", 45));
        var far = w.AddChest(new Vector3(6f, 0f, 0f), World.Item("Wood", 10));
        World.Give(player, World.Item("Wood", 20), 0, 1);
        World.Give(player, World.Item("Stone", 5), 1, 1);

        Assert.True(rune.Interact(player, false, false));
        // Wood stacks to 50 here: 5 of the 20 top up the stack of 45, and the remaining 15 go into
        // a new slot. The far chest is untouched, and stone stays with the player because no chest
        // holds any.
        Assert.Equal(new[] { 50, 15 }, near.GetInventory().GetAllItems().Select(i => i.m_stack));
        Assert.Equal(10, World.Count(far.GetInventory(), "Wood"));
        Assert.Equal(0, World.Count(player.GetInventory(), "Wood"));
        Assert.Equal(5, World.Count(player.GetInventory(), "Stone"));
        Assert.Contains("[Center] Deposited 20 items in 1 chest", w.Output.ToString());
    }

    [Fact]
    public void Deposit_shows_beams_then_a_label_over_the_chest_and_the_rune_comes_to_rest()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(new Vector3(1f, 0f, 0f));
        var kinds = new[] { "Wood", "Stone", "Flint", "Resin" };
        var chest = w.AddChest(new Vector3(4f, 0f, 0f), kinds.Select(k => World.Item(k)).ToArray());
        for (var i = 0; i < kinds.Length; i++)
        {
            // The player carries Wood 2, Stone 3, Flint 4 and Resin 5, all in row 1.
            World.Give(player, World.Item(kinds[i], i + 2), i, 1);
        }

        rune.Interact(player, false, false);
        Host.Frame();
        // One frame after depositing into a single chest, exactly one beam exists.
        Assert.Single(Object.FindObjectsOfType<LineRenderer>());
        // A second deposit while the first glow still runs.
        World.Give(player, World.Item("Wood", 1), 0, 1);
        Host.Run(1.1f);
        rune.Interact(player, false, false);
        Host.Run(3f);
        // The label lists at most three kinds with their counts and marks the rest with an
        // ellipsis, so Resin ×5 is not named.
        Assert.Contains($"[label over {chest.name}] Wood ×2 · Stone ×3 · Flint ×4 …", w.Output.ToString());
        Assert.True(chest.GetComponent<WearNTear>().m_highlightUntil > 0f);
        Assert.Empty(Object.FindObjectsOfType<LineRenderer>());
        // Once every effect has run out, no beams remain and the rune's only light is back at 0.6.
        Assert.Equal(0.6f, Object.FindObjectsOfType<Light>().Single().intensity);
        Assert.DoesNotContain(rune.transform.Cast<Transform>(), t => t.name == "Sphere");
    }

    [Fact]
    public void Italian_reads_the_messages_menu_and_categories_in_Italian()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(Vector3.zero);
        w.AddChest(new Vector3(2f, 0f, 0f), World.Item("Wood"));
        World.Give(player, World.Item("Wood", 3), 0, 1);
        Localization.instance.SetLanguage("Italian");

        // 20 m is the default radius, since this test leaves the config untouched.
        Assert.Contains("Scrigni entro 20 m", rune.GetHoverText());
        rune.Interact(player, false, false);
        Assert.Contains("[Center] Depositati 3 oggetti in 1 scrigno", w.Output.ToString());
        Assert.Equal(("Legno e pietra", "carne cruda, pesce, miele, funghi, bacche"), (Categories.Name(0), Categories.Hint(5)));
    }

    [Fact]
    public void Equipped_and_hotbar_items_stay_and_nothing_to_deposit_says_so()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(Vector3.zero);
        w.AddChest(new Vector3(2f, 0f, 0f), World.Item("Wood"), World.Item("Flint"));
        // Row 0 is the hotbar, so this Wood stays even though the chest holds Wood. The Flint
        // stays because it is equipped.
        World.Give(player, World.Item("Wood", 3), 0, 0);
        World.Give(player, World.Item("Flint", 3), 0, 1).m_equipped = true;

        rune.Interact(player, false, false);
        Assert.Equal(2, player.GetInventory().GetAllItems().Count);
        // When nothing qualifies, the player gets this message in the centre instead of a deposit
        // count.
        Assert.Contains("[Center] Nothing to deposit: no nearby chest holds what you carry", w.Output.ToString());
    }

    [Fact]
    public void Busy_chests_are_skipped_and_counted()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(Vector3.zero);
        // This chest is flagged in use directly.
        w.AddChest(new Vector3(2f, 0f, 0f), World.Item("Wood")).SetInUse(true);
        w.AddChest(new Vector3(-8f, 0f, 0f), World.Item("Wood"));
        // The second busy chest is the one at x=-8, which has another player standing 2 m away.
        // Together the two give the count of 2 in the message.
        w.AddPlayer(new Vector3(-6f, 0f, 0f), 2, false);
        World.Give(player, World.Item("Wood", 3), 0, 1);

        rune.Interact(player, false, false);
        Assert.Equal(3, World.Count(player.GetInventory(), "Wood"));
        Assert.Contains("[TopLeft] 2 chests skipped: someone is using them", w.Output.ToString());
    }

    [Fact]
    public void Chests_out_of_range_on_ships_or_carts_private_or_warded_are_left_alone()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(Vector3.zero);
        // At 25 m this chest lies beyond the default 20 m radius.
        w.AddChest(new Vector3(25f, 0f, 0f), World.Item("Wood"));
        var onShip = w.AddChest(new Vector3(3f, 0f, 0f), World.Item("Wood"));
        onShip.transform.SetParent(new GameObject("Ship").AddComponent<Ship>().transform, true);
        var onCart = w.AddChest(new Vector3(0f, 0f, 3f), World.Item("Wood"));
        onCart.transform.SetParent(new GameObject("Cart").AddComponent<Vagon>().transform, true);
        var locked = w.AddChest(new Vector3(-3f, 0f, 0f), World.Item("Wood"));
        (locked.m_privacy, locked.m_creator) = (Container.PrivacySetting.Private, 9);
        w.AddChest(new Vector3(12f, 0f, 0f), World.Item("Wood"));
        var ward = new GameObject("Ward").AddComponent<PrivateArea>();
        (ward.transform.position, ward.m_radius) = (new Vector3(12f, 0f, 0f), 4f);
        World.Give(player, World.Item("Wood", 3), 0, 1);

        rune.Interact(player, false, false);
        // All five chests are excluded, so the player keeps all 3 Wood.
        Assert.Equal(3, World.Count(player.GetInventory(), "Wood"));
    }

    [Fact]
    public void A_full_chest_keeps_the_rest_with_the_player()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(Vector3.zero);
        // Ten stacks of 48 (one Wood, nine Stone) leave no free slot, so only the Wood stack can
        // take more: 2 more, bringing it to 50.
        w.AddChest(new Vector3(2f, 0f, 0f), Enumerable.Range(0, 10).Select(i => World.Item(i == 0 ? "Wood" : "Stone", 48)).ToArray());
        World.Give(player, World.Item("Wood", 5), 0, 1);

        rune.Interact(player, false, false);
        Assert.Contains("[Center] Deposited 2 items in 1 chest", w.Output.ToString());
        // Of the 5 Wood, 2 fit and 3 are reported as kept.
        Assert.Contains("[TopLeft] Chests full, kept: Wood ×3", w.Output.ToString());
        // With the chest full, nothing moves and the player is told why.
        w.Output.GetStringBuilder().Clear();
        // Waiting 1.1 s lets the cooldown pass before the second use.
        Host.Run(1.1f);
        rune.Interact(player, false, false);
        Assert.Contains("[TopLeft] Chests full, kept: Wood ×3", w.Output.ToString());
        Assert.DoesNotContain("Nothing to deposit", w.Output.ToString());
    }

    [Fact]
    public void A_held_key_the_cooldown_and_other_players_do_nothing()
    {
        using var w = new World();
        var rune = w.PlaceRune(Vector3.zero);
        var player = w.AddPlayer(Vector3.zero);
        var other = w.AddPlayer(new Vector3(-30f, 0f, 0f), 2, false);
        var chest = w.AddChest(new Vector3(2f, 0f, 0f), World.Item("Wood"));
        World.Give(player, World.Item("Wood", 3), 0, 1);
        // Two Wood stacks, 3 in row 1 and 4 in row 2, for 7 in all.
        World.Give(player, World.Item("Wood", 4), 0, 2);

        // The second argument marks a held key, so the use is refused and nothing moves.
        Assert.False(rune.Interact(player, true, false));
        // The other player's use is refused as well, and the chest still holds its single Wood.
        Assert.False(rune.Interact(other, false, false));
        Assert.Equal(1, World.Count(chest.GetInventory(), "Wood"));
        Assert.True(rune.Interact(player, false, false));
        World.Give(player, World.Item("Wood", 5), 0, 1);
        // An immediate second use falls inside the cooldown and returns false.
        Assert.False(rune.Interact(player, false, false));
        Host.Run(1.1f);
        Assert.True(rune.Interact(player, false, false));
        // 1 already in the chest, plus 3 and 4 from the first deposit, plus 5 after the cooldown,
        // makes 13.
        Assert.Equal(13, World.Count(chest.GetInventory(), "Wood"));
    }
}

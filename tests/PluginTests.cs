/*
 * Checks what loading the mod sets up inside World: config entries and their limits, the RuneMenu
 * component, the English and Italian strings, and the rune piece registered through Jotunn's
 * PieceManager. The piece's prefab borrows its hit and place effects from the vanilla stone piece
 * exposed as w.Stone, which the Assert.Same checks compare by reference.
 */
using System.Linq;
using GarsaVik.EffortlessStorage;
using Jotunn.Managers;
using Xunit;

public class PluginTests
{
    [Fact]
    public void Loading_binds_the_config_adds_both_languages_and_the_menu()
    {
        using var w = new World();

        Assert.Equal(20f, Plugin.Radius.Value);
        Plugin.Radius.Value = 50f;
        // The radius is capped: writing 50 reads back as 40.
        Assert.Equal(40f, Plugin.Radius.Value);
        Assert.True(Plugin.Labels.Value);
        Assert.NotNull(w.Mod.GetComponent<RuneMenu>());
        Assert.Equal("Deposit Rune", Localization.instance.Localize("$evdavio_depositrune"));
        Localization.instance.SetLanguage("Italian");
        Assert.Equal("Runa del Deposito", Localization.instance.Localize("$evdavio_depositrune"));
        // The log line carries the plugin name as its source.
        Assert.Contains("[Info   :Effortless Storage] Effortless Storage 1.1.0 ready", w.Output.ToString());
    }

    [Fact]
    public void Vanilla_prefabs_put_the_rune_in_the_hammer()
    {
        using var w = new World();

        var piece = PieceManager.Instance.GetPiece(Plugin.PrefabName);
        Assert.Equal(("Hammer", "Furniture", "piece_workbench"),
            (piece.Config.PieceTable, piece.Config.Category, piece.Config.CraftingStation));
        // Only the requirements that are recovered are compared, as name and amount.
        Assert.Equal(new[] { "Stone 10", "Wood 5", "Resin 2" },
            piece.Config.Requirements.Where(r => r.Recover).Select(r => r.Item + " " + r.Amount));
        var prefab = piece.PiecePrefab;
        Assert.NotNull(prefab.GetComponent<DepositRune>());
        // The prefab's ZNetView is persistent.
        Assert.True(prefab.GetComponent<ZNetView>().m_persistent);
        Assert.Same(w.Stone.GetComponent<WearNTear>().m_hitEffect, prefab.GetComponent<WearNTear>().m_hitEffect);
        Assert.Same(w.Stone.GetComponent<Piece>().m_placeEffect, piece.Piece.m_placeEffect);
        Assert.Equal("Deposit Rune", Localization.instance.Localize(piece.Piece.m_name));
        // The piece icon is a 128 by 128 texture.
        Assert.Equal((128, 128), (piece.Piece.m_icon.texture.width, piece.Piece.m_icon.texture.height));
        // The child named Rune must have a material with a texture.
        Assert.NotNull(prefab.transform.Find("Rune").GetComponent<UnityEngine.MeshRenderer>().sharedMaterial.mainTexture);
        Assert.Contains("Deposit Rune added to the hammer (Furniture)", w.Output.ToString());
    }
}

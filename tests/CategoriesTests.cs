/*
 * Checks how Categories files items and how it stores a rune's chosen set. The theory builds an
 * item from its type, skill, name and food value and compares Categories.Of by enum name. The
 * facts check that a drop prefab's name wins over the shared name, and how the mask behaves before
 * and after SetMask.
 */
using System.Linq;
using GarsaVik.EffortlessStorage;
using UnityEngine;
using Xunit;
using Type = ItemDrop.ItemData.ItemType;

public class CategoriesTests
{
    [Theory]
    // Gear by its type; weapons that train a gathering skill are tools.
    [InlineData(Type.Torch, Skills.SkillType.None, "Torch", 0f, "Attrezzi")]
    [InlineData(Type.TwoHandedWeapon, Skills.SkillType.Pickaxes, "PickaxeIron", 0f, "Attrezzi")]
    [InlineData(Type.OneHandedWeapon, Skills.SkillType.Swords, "SwordIron", 0f, "Armi")]
    [InlineData(Type.Ammo, Skills.SkillType.None, "ArrowWood", 0f, "Armi")]
    [InlineData(Type.Helmet, Skills.SkillType.None, "HelmetBronze", 0f, "Armature")]
    [InlineData(Type.Trophy, Skills.SkillType.None, "TrophyDeer", 0f, "Trofei")]
    [InlineData(Type.Fish, Skills.SkillType.None, "Fish1", 0f, "Crudi")]
    // Consumables by name: cooked before seeds, then seeds, raw edibles, then by food value.
    [InlineData(Type.Consumable, Skills.SkillType.None, "CarrotSoup", 20f, "Cibo")]
    [InlineData(Type.Consumable, Skills.SkillType.None, "CarrotSeeds", 0f, "Semi")]
    [InlineData(Type.Consumable, Skills.SkillType.None, "Raspberry", 8f, "Crudi")]
    [InlineData(Type.Consumable, Skills.SkillType.None, "Eyescream", 15f, "Cibo")]
    [InlineData(Type.Consumable, Skills.SkillType.None, "MeadHealthMinor", 0f, "Pozioni")]
    // The name lists, in their order.
    [InlineData(Type.Material, Skills.SkillType.None, "Coins", 0f, "Preziosi")]
    [InlineData(Type.Material, Skills.SkillType.None, "AncientSeed", 0f, "Semi")]
    [InlineData(Type.Material, Skills.SkillType.None, "MeadBaseTasty", 0f, "Pozioni")]
    [InlineData(Type.Material, Skills.SkillType.None, "CookedMeat", 0f, "Cibo")]
    [InlineData(Type.Material, Skills.SkillType.None, "RawMeat", 0f, "Crudi")]
    [InlineData(Type.Material, Skills.SkillType.None, "BreadDough", 0f, "Crudi")]
    [InlineData(Type.Material, Skills.SkillType.None, "BarleyFlour", 0f, "Crudi")]
    [InlineData(Type.Material, Skills.SkillType.None, "FineWood", 0f, "Legno")]
    [InlineData(Type.Material, Skills.SkillType.None, "DeerHide", 0f, "Pelli")]
    [InlineData(Type.Material, Skills.SkillType.None, "CopperOre", 0f, "Minerali")]
    [InlineData(Type.Material, Skills.SkillType.None, "Thunderstone", 0f, "Resto")]
    public void Of_files_gear_by_type_then_consumables_then_name_lists(Type type, Skills.SkillType skill, string name, float food, string expected)
    {
        var item = World.Item(name, 1, type, food);
        item.m_shared.m_skillType = skill;
        Assert.Equal(expected, Categories.Of(item).ToString());
    }

    [Fact]
    public void Of_reads_the_drop_prefab_name_before_the_shared_name()
    {
        using var w = new World();
        var item = World.Item("$item_wood");
        // The shared name is a $ token rather than a plain name, while the drop prefab is named
        // Wood, so Legno shows that the prefab name was read.
        item.m_dropPrefab = new GameObject("Wood");
        Assert.Equal(Cat.Legno, Categories.Of(item));
    }

    [Fact]
    public void Mask_is_the_default_until_stored_keeps_zero_and_drops_high_bits()
    {
        using var w = new World();
        var view = new GameObject("rune").AddComponent<ZNetView>();

        // With nothing stored, these eight are expected on, in enum order, since i runs from 0 to
        // Count - 1; Attrezzi, Armi, Armature, Cibo and Pozioni are off.
        Assert.Equal(new[] { "Legno", "Minerali", "Pelli", "Preziosi", "Semi", "Crudi", "Trofei", "Resto" },
            Enumerable.Range(0, Categories.Count).Where(i => Categories.On(Categories.MaskOf(view), (Cat)i)).Select(i => ((Cat)i).ToString()));
        // Zero must read back as zero rather than as the default, so turning every category off
        // sticks.
        Categories.SetMask(view, 0);
        Assert.Equal(0, Categories.MaskOf(view));
        // The owner is set to 7 first. The test then expects SetMask to leave the view owned and
        // to store only Bit(Cat.Semi) under ZdoKey, with bit 20 dropped.
        view.GetZDO().m_owner = 7;
        Categories.SetMask(view, (1 << 20) | Categories.Bit(Cat.Semi));
        Assert.True(view.IsOwner());
        Assert.Equal(Categories.Bit(Cat.Semi), view.GetZDO().GetInt(Categories.ZdoKey));
    }
}

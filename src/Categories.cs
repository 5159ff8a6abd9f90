/*
 * Sorts an item into one of 13 deposit categories, and keeps each chest's chosen categories as a
 * bitmask in an integer on its ZDO. Of checks the item type first: gear, trophies, fish and
 * consumables are decided there. Every other item is filed by testing its prefab name against the
 * name lists in a fixed order, and the first list that matches wins. MaskOf and SetMask read and
 * write the mask through a ZNetView. Name and Hint give the label for a category index, in Italian
 * or in English.
 */
using UnityEngine;

namespace GarsaVik.EffortlessStorage;

/// <summary>
///   The deposit categories and how an item is filed, by its prefab name
///   and item type.
/// </summary>
internal static class Categories
{
    /// <summary>
    /// Category indexes run from 0 to 12. AllMask, Enabled and the rows of Names all depend on this
    /// count.
    /// </summary>
    internal const int Count = 13;

    /// <summary>
    /// The ZDO integer key under which a chest keeps its category mask.
    /// </summary>
    internal const string ZdoKey = "evdavio_storage_cats";

    /// <summary>
    /// Eight categories are switched on when a chest has no stored choice or no valid ZDO.
    /// </summary>
    internal static readonly int DefaultMask =
        Bit(Cat.Legno) | Bit(Cat.Minerali) | Bit(Cat.Pelli) | Bit(Cat.Preziosi) |
        Bit(Cat.Semi) | Bit(Cat.Crudi) | Bit(Cat.Trofei) | Bit(Cat.Resto);

    /// <summary>
    /// With Count 13 this is 8191, so only bits 0 to 12 are set.
    /// </summary>
    internal const int AllMask = (1 << Count) - 1;

    internal static int Bit(Cat c) => 1 << (int)c;

    internal static bool On(int mask, Cat c) => (mask & Bit(c)) != 0;

    /// <summary>
    /// Counts the set bits among the 13 category bits and ignores any higher bit. For example, a
    /// mask of 5 (binary 101) gives 2.
    /// </summary>
    internal static int Enabled(int mask)
    {
        var n = 0;
        for (var i = 0; i < Count; i++)
        {
            if ((mask & (1 << i)) != 0)
            {
                n++;
            }
        }

        return n;
    }

    internal static int MaskOf(ZNetView nview)
    {
        // A missing or invalid view leaves zdo null, and that returns the default mask.
        var zdo = nview != null && nview.IsValid() ? nview.GetZDO() : null;
        if (zdo == null)
        {
            return DefaultMask;
        }

        // The default of -1 marks a key that was never written. A stored value loses any bit above
        // the 13th, so 8192 | 3 reads back as 3.
        var v = zdo.GetInt(ZdoKey, -1);
        return v < 0 ? DefaultMask : v & AllMask;
    }

    /// <summary>
    ///   ZDOs are owned by one peer; claim before writing.
    /// </summary>
    internal static void SetMask(ZNetView nview, int mask)
    {
        // With a missing or invalid view nothing is written, and the call returns quietly.
        if (nview == null || !nview.IsValid())
        {
            return;
        }

        if (!nview.IsOwner())
        {
            nview.ClaimOwnership();
        }

        // The call goes through Compat, which picks the ZDO Set overload that takes a string and
        // an int. The mask is trimmed to the 13 category bits before it is stored.
        Compat.Call(nview.GetZDO(), "Set", ZdoKey, mask & AllMask);
    }

    // An item with no drop prefab falls back to its shared name.
    private static string PrefabOf(ItemDrop.ItemData it)
    {
        var p = it.m_dropPrefab;
        if (p == null)
        {
            var shared = it.m_shared;
            if (shared == null)
            {
                return "";
            }

            return shared.m_name ?? "";
        }
        return p.name;
    }

    /// <summary>
    /// This matches a name that ends in Seed or Seeds, or that starts with a listed crop. The crop
    /// list has no end anchor, so longer names that begin with a crop match too, barley flour
    /// excepted. All lists here ignore case.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Seeds = new(
        "(Seed|Seeds)$|^(Carrot|Turnip|Onion|Barley(?!flour)|Flax|JotunPuffs|Magecap|Fiddleheadfern|Thistle|Dandelion|Vineberry|Sap|Acorn|" +
        "BeechSeeds|BirchSeeds|AncientSeed|PineCone|FirCone)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private static readonly System.Text.RegularExpressions.Regex Raw = new(
        "(Meat|Entrails|Egg|Honey|Bloodbag|Ooze|Guck|Raspberry|Blueberries|Cloudberry|Mushroom|Fish\\d|FishRaw|Royaljelly|" +
        "Hare|Chicken|BugMeat|Necktail|NeckTail|SerpentMeat|Asksvin|Voltureliver|MushroomBlue|Bread_?Dough|Barleyflour|BarleyFlour)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    /// <summary>
    ///   Prefabs a player eats as they are found: berries, mushrooms, honey
    ///   and the like. They are filed as raw ingredients, not as food.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex RawEdible = new(
        "^(Raspberr|Blueberr|Cloudberr|Honey|Mushroom|Royaljelly|RoyalJelly|Vineberry|Fiddlehead|" +
        "MushroomBlue|MushroomYellow|MushroomJotunPuffs|MushroomMagecap|Onion|Carrot|Turnip)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    /// <summary>
    /// The words match anywhere, so a single word like Pie or Bread inside a longer name is enough;
    /// bread dough is left to the raw list.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Cooked = new(
        "(Cooked|Grilled|Baked|Roast|Jam|Stew|Soup|Sausage|Pie|Bread(?!_?Dough)|Wrap|Salad|Omelette|Platter|Skewer|Porridge|Mince|Broth|Cake|Muffin|Tart|Feast)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private static readonly System.Text.RegularExpressions.Regex WoodStone = new(
        "^(Wood|FineWood|RoundLog|ElderBark|YggdrasilWood|Blackwood|Stone|Flint|Resin|Grausten|BlackMarble|Obsidian|Crystal|Tar|Ashwood|CeramicPlate|SharpeningStone|Bark)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private static readonly System.Text.RegularExpressions.Regex Metal = new(
        "(Ore|Scrap|Metal|Copper|Tin|Bronze|Iron|Silver|Flametal|Coal|Nails|Ingot|DvergrNeedle|MechanicalSpring|Eitr|Sulfur|Charred)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private static readonly System.Text.RegularExpressions.Regex Hides = new(
        "(Hide|Pelt|Leather|Feather|Chitin|Carapace|ScaleHide|Scale|Wool|LinenThread|JuteRed|JuteBlue)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private static readonly System.Text.RegularExpressions.Regex Precious = new(
        "^(Coins|Amber|AmberPearl|Ruby|SilverNecklace|Pearl|GoldBar|Gemstone|GemstoneBlue|GemstoneGreen|GemstoneRed|Bell|SmokePuff)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>
    /// Reads it.m_shared directly, so the item must have shared data. The item type is checked
    /// first, then the prefab name against the name lists.
    /// </summary>
    internal static Cat Of(ItemDrop.ItemData it)
    {
        var s = it.m_shared;
        var type = s.m_itemType;
        var prefab = PrefabOf(it);

        // Gear goes first, by what it is: a Torch is a tool, and so is a
        // weapon-type item that trains pickaxes, woodcutting or fishing.
        switch (type)
        {
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Torch:
                return Cat.Attrezzi;
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.Attach_Atgeir:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                // A weapon-type item counts as a tool only when it trains Pickaxes, WoodCutting or
                // Fishing. Any other skill makes it a weapon.
                if (s.m_skillType == Skills.SkillType.Pickaxes ||
                    s.m_skillType == Skills.SkillType.WoodCutting ||
                    s.m_skillType == Skills.SkillType.Fishing)
                {
                    return Cat.Attrezzi;
                }

                return Cat.Armi;
            case ItemDrop.ItemData.ItemType.Ammo:
            case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                return Cat.Armi;
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Helmet:
            case ItemDrop.ItemData.ItemType.Chest:
            case ItemDrop.ItemData.ItemType.Customization:
            case ItemDrop.ItemData.ItemType.Legs:
            case ItemDrop.ItemData.ItemType.Shoulder:
            case ItemDrop.ItemData.ItemType.Utility:
            case ItemDrop.ItemData.ItemType.Trinket:
                return Cat.Armature;
            case ItemDrop.ItemData.ItemType.Trophy:
                return Cat.Trofei;
            case ItemDrop.ItemData.ItemType.Fish:
                return Cat.Crudi;
            case ItemDrop.ItemData.ItemType.Consumable:
                // The checks for consumables run in this order: cooked, then seeds, then raw
                // edible. A consumable named Carrot matches ^Carrot in Seeds first, so it is filed
                // as seeds even though RawEdible lists it too.
                if (Cooked.IsMatch(prefab))
                {
                    // A cooked-looking consumable that gives no food, with m_food of 0, is filed
                    // with potions.
                    return s.m_food > 0 ? Cat.Cibo : Cat.Pozioni;
                }

                if (Seeds.IsMatch(prefab))
                {
                    return Cat.Semi;
                }

                if (RawEdible.IsMatch(prefab))
                {
                    return Cat.Crudi;
                }

                // When no name list matches, the food value decides: any food above zero means
                // cooked food, and anything else is a potion.
                return s.m_food > 0f ? Cat.Cibo : Cat.Pozioni;
            default:
                break;
        }

        // Items that are not gear, trophy, fish or consumable go through these checks in order.
        // SilverNecklace matches Precious here before Metal could claim it for its Silver.
        if (Precious.IsMatch(prefab))
        {
            return Cat.Preziosi;
        }

        if (Seeds.IsMatch(prefab))
        {
            return Cat.Semi;
        }

        // Both prefixes are matched with ordinal comparison that ignores case, so MeadBase and
        // potionX both count as potions.
        if (prefab.StartsWith("Mead", System.StringComparison.OrdinalIgnoreCase) ||
            prefab.StartsWith("Potion", System.StringComparison.OrdinalIgnoreCase))
        {
            return Cat.Pozioni;
        }

        if (Cooked.IsMatch(prefab))
        {
            return Cat.Cibo;
        }

        // BreadDough misses Cooked because of the (?!_?Dough) lookahead, then matches Bread_?Dough
        // here. BarleyFlour misses Seeds because of Barley(?!flour), which ignores case, and it
        // lands here too.
        if (Raw.IsMatch(prefab))
        {
            return Cat.Crudi;
        }

        // The wood and stone list is anchored at the start of the name. Hides and Metal match
        // anywhere in the name, so the order of these three checks decides overlaps.
        if (WoodStone.IsMatch(prefab))
        {
            return Cat.Legno;
        }

        if (Hides.IsMatch(prefab))
        {
            return Cat.Pelli;
        }

        if (Metal.IsMatch(prefab))
        {
            return Cat.Minerali;
        }

        // Any name that no list matches goes to the catch-all category.
        return Cat.Resto;
    }

    // Only Italian and English are written out in full, the rest read in English
    internal static bool Italian()
    {
        try
        {
            // Any exception while reading the language is swallowed, and the labels fall back to
            // English.
            return Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Italian";
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Columns 0 and 1 hold the Italian name and hint, and columns 2 and 3 the English ones. Row i
    /// is the label for category index i.
    /// </summary>
    internal static string Name(int i) => Names[i, Italian() ? 0 : 2];
    internal static string Hint(int i) => Names[i, Italian() ? 1 : 3];

    private static readonly string[,] Names =
    {
        { "Legno e pietra", "legna, legno fine, pietra, resina, nucleo...", "Wood and stone", "wood, fine wood, stone, resin, core wood..." },
        { "Minerali e metalli", "rame, stagno, ferro, argento, lingotti, rottami", "Ores and metals", "copper, tin, iron, silver, bars, scrap" },
        { "Pelli e cuoio", "pelle di cervo, cuoio, pelle di troll, piume", "Hides and leather", "deer hide, leather scraps, troll hide, feathers" },
        { "Preziosi", "monete, ambra, perle, rubini", "Valuables", "coins, amber, pearls, rubies" },
        { "Semi e raccolto", "semi, carote, rape, orzo, lino", "Seeds and crops", "seeds, carrots, turnips, barley, flax" },
        { "Ingredienti crudi", "carne cruda, pesce, miele, funghi, bacche", "Raw ingredients", "raw meat, fish, honey, mushrooms, berries" },
        { "Cibo pronto", "piatti cotti e cucinati", "Cooked food", "cooked and prepared dishes" },
        { "Pozioni e idromele", "idromele, pozioni, basi d'idromele", "Potions and mead", "meads, potions, mead bases" },
        { "Trofei", "teste e trofei dei nemici e dei boss", "Trophies", "enemy and boss trophies" },
        { "Armi e munizioni", "spade, archi, frecce, bombe", "Weapons and ammo", "swords, bows, arrows, bombs" },
        { "Armature e scudi", "elmi, corazze, mantelli, scudi", "Armor and shields", "helmets, chests, capes, shields" },
        { "Attrezzi", "martello, zappa, piccone, ascia, torce", "Tools", "hammer, hoe, pickaxe, axe, torches" },
        { "Tutto il resto", "quello che non rientra nelle categorie sopra", "Everything else", "whatever is not in the categories above" },
    };
}

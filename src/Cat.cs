namespace GarsaVik.EffortlessStorage;

/// <summary>
/// The deposit categories, one per row of Categories.Names and in its order.
/// </summary>
internal enum Cat
{
    Legno,
    Minerali,
    Pelli,
    Preziosi,
    Semi,
    Crudi,
    Cibo,
    Pozioni,
    Trofei,
    Armi,
    Armature,
    Attrezzi,
    Resto
}

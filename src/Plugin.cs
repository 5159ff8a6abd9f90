/*
 * Serves as the BepInEx entry point for the Deposit Rune mod. Awake binds the two config settings,
 * registers the English and Italian strings, and adds the RuneMenu component. It also applies the
 * MenuInputBlock Harmony patches. Building the piece waits for Jotunn's vanilla-prefabs event,
 * because its costs name vanilla items. The NetworkCompatibility attribute requires every peer to
 * run the mod, with versions matching up to the minor number.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GarsaVik.EffortlessStorage;

/// <summary>
/// The Deposit Rune: a hammer piece that sends what the player carries into
/// the nearby chests.
/// </summary>
[BepInPlugin(Guid, "Effortless Storage", Version)]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "it.garsavik.effortlessstorage";

    public const string Name = "Effortless Storage";

    public const string Version = "1.1.0";

    /// <summary>
    /// The name given to the rune prefab that RuneBuilder builds.
    /// </summary>
    public const string PrefabName = "EVDAVIO_DepositRune";
    /// <summary>
    /// Holds the search radius in meters. It starts at 20, and the config keeps it between 5 and
    /// 40.
    /// </summary>
    internal static ConfigEntry<float>? Radius;

    internal static ConfigEntry<bool>? Labels;

    /// <summary>
    /// Set at the start of Awake. Until then Log and Warn do nothing, because they reach the logger
    /// through Self.
    /// </summary>
    internal static Plugin? Self;

    private void Awake()
    {
        Self = this;

        Radius = Config.Bind("General", "Radius", 20f,
            new ConfigDescription("Chests within this distance (meters) of the rune. / Scrigni entro questa distanza (metri) dalla runa.",
                new AcceptableValueRange<float>(5f, 40f)));
        Labels = Config.Bind("General", "Show labels", true, "Show over each chest what it received. / Mostra sopra ogni scrigno cosa ha ricevuto.");

        AddTranslations();

        // The handler removes itself on first run, so the piece is registered once.
        PrefabManager.OnVanillaPrefabsAvailable += AddPiece;
        gameObject.AddComponent<RuneMenu>();
        // The Harmony instance is keyed by the plugin GUID.
        MenuInputBlock.Apply(new Harmony(Guid));

        Logger.LogInfo($"{Name} {Version} ready");
    }

    internal static void Log(string s) => Self?.Logger.LogInfo(s);

    internal static void Warn(string s) => Self?.Logger.LogWarning(s);

    private void AddTranslations()
    {
        var en = LocalizationManager.Instance.GetLocalization();
        var lang = "English";
        // The English keys are the ones referenced with a $ prefix, such as $evdavio_depositrune.
        // Entries with {0} or {1} expect format arguments when they are shown.
        en.AddTranslation(ref lang, new Dictionary<string, string>
        {
            { "evdavio_depositrune", "Deposit Rune" },
            { "evdavio_depositrune_desc", "Sends what you carry to the nearby chests that already hold it." },
            { "evdavio_deposit_use", "Deposit into chests" },
            { "evdavio_deposit_hint", "Chests within {0} m · only where the item already is" },
            { "evdavio_deposit_done", "Deposited {0} items in {1} chests" },
            { "evdavio_deposit_done1", "Deposited {0} items in 1 chest" },
            { "evdavio_deposit_none", "Nothing to deposit: no nearby chest holds what you carry" },
            { "evdavio_deposit_left", "Chests full, kept: {0}" },
            { "evdavio_deposit_busy", "{0} chests skipped: someone is using them" },
            { "evdavio_deposit_noaccess", "You have no access here" },
            { "evdavio_deposit_menu", "Choose what to deposit" },
            { "evdavio_deposit_menu_hint", "{0} of {1} categories" },
        });

        var it = LocalizationManager.Instance.GetLocalization();
        var ital = "Italian";
        // The same keys are given Italian text, so both languages cover every string.
        it.AddTranslation(ref ital, new Dictionary<string, string>
        {
            { "evdavio_depositrune", "Runa del Deposito" },
            { "evdavio_depositrune_desc", "Manda quello che hai addosso negli scrigni vicini che già lo contengono." },
            { "evdavio_deposit_use", "Deposita negli scrigni" },
            { "evdavio_deposit_hint", "Scrigni entro {0} m · solo dove l'oggetto c'è già" },
            { "evdavio_deposit_done", "Depositati {0} oggetti in {1} scrigni" },
            { "evdavio_deposit_done1", "Depositati {0} oggetti in 1 scrigno" },
            { "evdavio_deposit_none", "Niente da depositare: nessuno scrigno vicino contiene quello che hai" },
            { "evdavio_deposit_left", "Scrigni pieni, tenuti: {0}" },
            { "evdavio_deposit_busy", "{0} scrigni saltati: qualcuno li sta usando" },
            { "evdavio_deposit_noaccess", "Qui non hai accesso" },
            { "evdavio_deposit_menu", "Scegli cosa depositare" },
            { "evdavio_deposit_menu_hint", "{0} categorie su {1}" },
        });
    }

    private void AddPiece()
    {
        // The handler unsubscribes before building, so even a failed build is not retried on a
        // later event.
        PrefabManager.OnVanillaPrefabsAvailable -= AddPiece;
        try
        {
            var go = RuneBuilder.Build(PrefabName);

            // The piece goes in the hammer's Furniture tab and needs a nearby workbench to place.
            var cfg = new PieceConfig
            {
                Name = "$evdavio_depositrune",
                Description = "$evdavio_depositrune_desc",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Furniture,
                CraftingStation = CraftingStations.Workbench,
                Icon = RuneBuilder.Icon()
            };
            // The cost is 10 stone, 5 wood and 2 resin.
            cfg.AddRequirement(new RequirementConfig("Stone", 10, 0, true));
            cfg.AddRequirement(new RequirementConfig("Wood", 5, 0, true));
            cfg.AddRequirement(new RequirementConfig("Resin", 2, 0, true));

            PieceManager.Instance.AddPiece(new CustomPiece(go, false, cfg));
            Logger.LogInfo($"{Name}: Deposit Rune added to the hammer (Furniture)");
        }
        catch (Exception e)
        {
            Logger.LogError($"{Name}: could not create the Deposit Rune: {e}");
        }
    }
}

/*
 * Registers the Deposit Rune mod with BepInEx and Jotunn. Awake stores the instance for the static
 * log helpers, binds two config entries and adds English and Italian strings under the same keys.
 * It then waits for the vanilla prefabs before adding the rune to the hammer. The piece is added
 * once and costs stone, wood and resin at a workbench. Setup failures are logged instead of
 * thrown.
 */
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace GarsaVik.EffortlessStorage
{
    // One rune, built with the hammer. Sends what the player carries to every nearby
    // chest already holding one of those kinds - only the kinds already there.
    [BepInPlugin("it.garsavik.effortlessstorage", "Effortless Storage", "1.0.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "it.garsavik.effortlessstorage";
        public const string Name = "Effortless Storage";
        public const string Version = "1.0.0";
        /// <summary>
        /// Passed to RuneBuilder.Build as the name of the rune prefab.
        /// </summary>
        public const string PrefabName = "EVDAVIO_DepositRune";

        /// <summary>
        /// Search distance in meters. It defaults to 20 and is limited to the 5–40 range by the
        /// acceptable-value constraint.
        /// </summary>
        internal static ConfigEntry<float> Radius;
        internal static ConfigEntry<bool> Labels;

        /// <summary>
        /// Set in Awake. Until then Log and Warn do nothing, which also silences Compat's messages.
        /// </summary>
        internal static Plugin Self;

        private void Awake()
        {
            Self = this;
            Radius = Config.Bind("General", "Radius", 20f, new ConfigDescription(
                "Chests within this distance (meters) of the rune. / Scrigni entro questa distanza (metri) dalla runa.",
                new AcceptableValueRange<float>(5f, 40f)));
            Labels = Config.Bind("General", "Show labels", true,
                "Show over each chest what it received. / Mostra sopra ogni scrigno cosa ha ricevuto.");

            AddTranslations();
            PrefabManager.OnVanillaPrefabsAvailable += AddPiece;
            Logger.LogInfo("Effortless Storage 1.0.0 ready");
        }

        internal static void Log(string s) { if (Self != null) Self.Logger.LogInfo(s); }
        internal static void Warn(string s) { if (Self != null) Self.Logger.LogWarning(s); }

        private void AddTranslations()
        {
            var loc = LocalizationManager.Instance.GetLocalization();
            // AddTranslation takes the language by reference, so the language name lives in a
            // variable that is reassigned for the second table.
            string l = "English";
            loc.AddTranslation(ref l, new Dictionary<string, string> {
                { "evdavio_depositrune", "Deposit Rune" },
                { "evdavio_depositrune_desc", "Sends what you carry to the nearby chests that already hold it." },
                { "evdavio_deposit_use", "Deposit into chests" },
                { "evdavio_deposit_hint", "Chests within {0} m · only where the item already is" },
                { "evdavio_deposit_done", "Deposited {0} items in {1} chests" },
                { "evdavio_deposit_done1", "Deposited {0} items in 1 chest" },
                { "evdavio_deposit_none", "Nothing to deposit: no nearby chest holds what you carry" },
                { "evdavio_deposit_left", "Chests full, kept: {0}" },
                { "evdavio_deposit_busy", "{0} chests skipped: someone is using them" },
                { "evdavio_deposit_noaccess", "You have no access here" } });
            // Same keys as the English table, so both languages must be kept in step when a key is
            // added.
            l = "Italian";
            loc.AddTranslation(ref l, new Dictionary<string, string> {
                { "evdavio_depositrune", "Runa del Deposito" },
                { "evdavio_depositrune_desc", "Manda quello che hai addosso negli scrigni vicini che già lo contengono." },
                { "evdavio_deposit_use", "Deposita negli scrigni" },
                { "evdavio_deposit_hint", "Scrigni entro {0} m · solo dove l'oggetto c'è già" },
                { "evdavio_deposit_done", "Depositati {0} oggetti in {1} scrigni" },
                { "evdavio_deposit_done1", "Depositati {0} oggetti in 1 scrigno" },
                { "evdavio_deposit_none", "Niente da depositare: nessuno scrigno vicino contiene quello che hai" },
                { "evdavio_deposit_left", "Scrigni pieni, tenuti: {0}" },
                { "evdavio_deposit_busy", "{0} scrigni saltati: qualcuno li sta usando" },
                { "evdavio_deposit_noaccess", "Qui non hai accesso" } });
        }

        private void AddPiece()
        {
            // Unsubscribes before doing any work, so the piece is registered at most once even if
            // the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddPiece;
            try
            {
                GameObject prefab = RuneBuilder.Build(PrefabName);
                var cfg = new PieceConfig
                {
                    Name = "$evdavio_depositrune",
                    Description = "$evdavio_depositrune_desc",
                    PieceTable = PieceTables.Hammer,
                    Category = PieceCategories.Furniture,
                    CraftingStation = CraftingStations.Workbench,
                    Icon = RuneBuilder.Icon()
                };
                // Each requirement is 10 stone, 5 wood and 2 resin with no per-level increase. The
                // true flag makes the cost recoverable when the piece is removed.
                cfg.AddRequirement(new RequirementConfig("Stone", 10, 0, true));
                cfg.AddRequirement(new RequirementConfig("Wood", 5, 0, true));
                cfg.AddRequirement(new RequirementConfig("Resin", 2, 0, true));

                PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, cfg));
                Logger.LogInfo("Effortless Storage: Deposit Rune added to the hammer (Furniture)");
            }
            catch (System.Exception e)
            {
                // A failure while building the prefab or registering the piece is logged with the
                // full exception. Plugin loading continues without the rune.
                Logger.LogError("Effortless Storage: could not create the Deposit Rune: " + e);
            }
        }
    }
}

// Stand-in for the modding library (Jotunn): the vanilla-prefabs event and prefab cache, empty
// prefabs, the piece registry, and translations handed to the game's Localization.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Extensions
{
    // The mod imports this namespace of extension methods but calls none of them.
    internal static class Unused
    {
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public static class PieceTables
    {
        public const string Hammer = "Hammer";
    }

    public static class PieceCategories
    {
        public const string Furniture = "Furniture";
    }

    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false) =>
            (Item, Amount, AmountPerLevel, Recover) = (item, amount, amountPerLevel, recover);

        public string Item { get; }
        public int Amount { get; }
        public int AmountPerLevel { get; }
        public bool Recover { get; }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public Sprite Icon { get; set; }
        public List<RequirementConfig> Requirements { get; } = new();

        public void AddRequirement(RequirementConfig requirement) => Requirements.Add(requirement);
    }
}

namespace Jotunn.Entities
{
    // A piece as registered: its prefab, and the config's texts and icon applied to its Piece.
    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            (PiecePrefab, Config) = (piecePrefab, pieceConfig);
            Piece = piecePrefab.GetComponent<Piece>();
            (Piece.m_name, Piece.m_description, Piece.m_icon) = (pieceConfig.Name, pieceConfig.Description, pieceConfig.Icon);
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }
    }

    // Each language's words go to the game's Localization.
    public class CustomLocalization
    {
        public void AddTranslation(ref string language, Dictionary<string, string> map)
        {
            foreach (var kv in map)
            {
                Localization.instance.AddWord(language, kv.Key, kv.Value);
            }
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new();

        public static event Action OnVanillaPrefabsAvailable;

        // Raised by the game once its own prefabs are loaded.
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        internal static void Reset() => OnVanillaPrefabsAvailable = null;

        // A prefab is kept out of the scene: a cube's renderer, filter and collider, and a ZNetView
        // where asked.
        public GameObject CreateEmptyPrefab(string name, bool addZNetView = true)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Cube" };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<BoxCollider>();
            if (addZNetView)
            {
                go.AddComponent<ZNetView>();
            }
            return go;
        }

        // Finds any loaded object by name, prefabs included.
        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : Object =>
                Host.Objects.FirstOrDefault(g => g.name == name) as T;
        }
    }

    public class LocalizationManager
    {
        private readonly CustomLocalization _localization = new();

        public static LocalizationManager Instance { get; } = new();

        public CustomLocalization GetLocalization() => _localization;
    }

    public class PieceManager
    {
        private readonly Dictionary<string, CustomPiece> _pieces = new();

        public static PieceManager Instance { get; internal set; } = new();

        public bool AddPiece(CustomPiece customPiece) => _pieces.TryAdd(customPiece.PiecePrefab.name, customPiece);

        public CustomPiece GetPiece(string pieceName) => _pieces.TryGetValue(pieceName, out var p) ? p : null;
    }
}

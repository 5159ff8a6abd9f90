// Stand-in for the game (its types in the global namespace): items and inventories that hold,
// stack and place them, chests, wards, per-object ZDO values, the player and its messages, the
// chat's labels, the game's language, pieces, and the player controller and camera that take
// input. Only the members the mod calls; messages and labels go to the console.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y) => (this.x, this.y) = (x, y);
}

public class Skills
{
    public enum SkillType { None, Swords, Pickaxes, WoodCutting, Fishing }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType
        {
            Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Trophy,
            TwoHandedWeapon, Torch, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public Skills.SkillType m_skillType;
            public float m_food;
        }

        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        // A copy shares the item's shared data.
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_width, m_height;

    public Inventory(string name, Sprite bkg, int w, int h) => (m_width, m_height) = (w, h);

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    // Places amount of the item at x, y: a copy in a free slot, or onto a stack of the same kind,
    // quality and variant that has room for all of it.
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (x < 0 || y < 0 || x >= m_width || y >= m_height)
        {
            return false;
        }
        var at = m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
        if (at == null)
        {
            var copy = item.Clone();
            (copy.m_stack, copy.m_gridPos) = (amount, new Vector2i(x, y));
            m_inventory.Add(copy);
            return true;
        }
        if (at.m_shared.m_name != item.m_shared.m_name || at.m_quality != item.m_quality || at.m_variant != item.m_variant ||
            at.m_stack + amount > at.m_shared.m_maxStackSize)
        {
            return false;
        }
        at.m_stack += amount;
        return true;
    }

    // The first free slot, row by row from the top, or (-1, -1).
    private Vector2i FindEmptySlot(bool topFirst)
    {
        for (var y = 0; y < m_height; y++)
        {
            for (var x = 0; x < m_width; x++)
            {
                if (!m_inventory.Any(i => i.m_gridPos.x == x && i.m_gridPos.y == y))
                {
                    return new Vector2i(x, y);
                }
            }
        }
        return new Vector2i(-1, -1);
    }

    // The game saves and redraws the inventory here; nothing is drawn in the stand-in.
    private void Changed()
    {
    }
}

public class Character : MonoBehaviour
{
}

public class Humanoid : Character
{
    protected Inventory m_inventory = new("Inventory", null, 8, 4);

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new();
    public long m_playerID;

    private void Awake() => s_players.Add(this);

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    public static List<Player> GetAllPlayers() => s_players;

    public long GetPlayerID() => m_playerID;

    // The game shows the message on screen; the stand-in prints it.
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
        System.Console.WriteLine($"[{type}] {msg}");
}

// The player controller hands the player its input each frame that TakeInput allows; the game's
// own menus, which would refuse it, are not in the stand-in.
public class PlayerController : MonoBehaviour
{
    public bool m_takingInput;

    private void Update() => m_takingInput = TakeInput();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => true;
}

// The camera locks and hides the mouse each frame while the player plays.
public class GameCamera : MonoBehaviour
{
    private void Update() => UpdateMouseCapture();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Chat
{
    public static Chat instance { get; } = new();

    // The game floats the text over the talker; the stand-in prints it.
    public void SetNpcText(GameObject talker, Vector3 offset, float cullDistance, float ttl, string topic, string text, bool large) =>
        System.Console.WriteLine($"[label over {talker.name}] {text}");
}

public class Localization
{
    // The game's own words the mod shows: the bindings of the use and alt keys.
    private static readonly Dictionary<string, string> GameWords = new() { { "KEY_Use", "E" }, { "KEY_AltPlace", "Shift" } };
    private readonly Dictionary<string, Dictionary<string, string>> m_translations = new();
    private string m_language = "English";

    public static Localization instance { get; internal set; } = new();

    public string GetSelectedLanguage() => m_language;

    public void SetLanguage(string language) => m_language = language;

    internal void AddWord(string language, string key, string text)
    {
        if (!m_translations.TryGetValue(language, out var words))
        {
            m_translations[language] = words = new Dictionary<string, string>();
        }
        words[key] = text;
    }

    // Each $word becomes its text in the selected language, an unknown one [word].
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m =>
        m_translations.TryGetValue(m_language, out var words) && words.TryGetValue(m.Groups[1].Value, out var s) ? s
        : GameWords.TryGetValue(m.Groups[1].Value, out var g) ? g : "[" + m.Groups[1].Value + "]");
}

public class ZDO
{
    // This peer; a new ZDO belongs to the peer that made it.
    public const long LocalPeer = 1;
    private readonly Dictionary<string, int> m_ints = new();
    public long m_owner = LocalPeer;

    public int GetInt(string name, int defaultValue = 0) => m_ints.TryGetValue(name, out var v) ? v : defaultValue;

    public void Set(string name, int value) => m_ints[name] = value;
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
    private ZDO m_zdo;

    // An object placed in the world gets its ZDO when it wakes; a prefab has none.
    private void Awake() => m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    public bool IsOwner() => m_zdo.m_owner == ZDO.LocalPeer;

    public void ClaimOwnership() => m_zdo.m_owner = ZDO.LocalPeer;
}

public class PrivateArea : MonoBehaviour
{
    public float m_radius = 32f;
    public List<long> m_permitted = new();

    // False for a point inside a ward that does not permit the local player.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        var id = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;
        return !Object.FindObjectsOfType<PrivateArea>().Any(a =>
            Vector3.Distance(a.transform.position, point) < a.m_radius + radius && !a.m_permitted.Contains(id));
    }
}

public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    // Places a copy of each effect prefab at the point.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) =>
        m_effectPrefabs.Select(p => Object.Instantiate(p, basePos, baseRot)).ToArray();
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting { Private, Public }

    public string m_name = "Chest";
    public int m_width = 5;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public long m_creator;
    public EffectList m_openEffects = new();
    private Inventory m_inventory;
    private bool m_inUse;

    public Inventory GetInventory() => m_inventory ??= new Inventory(m_name, null, m_width, m_height);

    public bool IsInUse() => m_inUse;

    public void SetInUse(bool inUse) => m_inUse = inUse;

    // A private chest opens to its creator alone.
    public bool CheckAccess(long playerID) => m_privacy != PrivacySetting.Private || playerID == m_creator;
}

public class Ship : MonoBehaviour
{
}

public class Vagon : MonoBehaviour
{
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_groundPiece;
    public EffectList m_placeEffect = new();
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone }

    public float m_health = 100f;
    public MaterialType m_materialType;
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
    public GameObject m_new, m_worn, m_broken;
    public EffectList m_hitEffect = new(), m_destroyedEffect = new(), m_switchEffect = new();
    public Color m_highlightColor;
    public float m_highlightUntil;

    // Tints the piece for a while; the tint is kept, not drawn.
    public void Highlight(Color color, float highlightTime)
    {
        m_highlightColor = color;
        m_highlightUntil = Time.time + highlightTime;
    }
}

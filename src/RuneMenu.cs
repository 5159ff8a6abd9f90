using UnityEngine;

namespace GarsaVik.EffortlessStorage;

/// <summary>
/// The menu of one rune: a toggle per category, stored in that rune's mask.
/// </summary>
public class RuneMenu : MonoBehaviour
{
    internal static RuneMenu? Instance;

    // The rune whose menu is open, null while closed. A rune torn down reads as null and closes it.
    private ZNetView? _rune;

    internal static bool IsOpen => Instance != null && Instance._rune != null;

    private void Awake()
    {
        Instance = this;
    }

    internal void Open(ZNetView rune)
    {
        _rune = rune;
    }

    private void Update()
    {
        if (_rune != null && Input.GetKeyDown(KeyCode.Escape))
        {
            _rune = null;
        }
    }

    private void OnGUI()
    {
        if (_rune == null)
        {
            return;
        }

        var mask = Categories.MaskOf(_rune);
        var area = new Rect((Screen.width - 560) / 2f, (Screen.height - 540) / 2f, 560, 540);
        GUI.Box(area, "");
        GUI.Label(new Rect(area.x + 20, area.y + 12, 520, 26), Localization.instance.Localize("$evdavio_deposit_menu"));
        GUI.Label(new Rect(area.x + 20, area.y + 38, 520, 22),
            string.Format(Localization.instance.Localize("$evdavio_deposit_menu_hint"), Categories.Enabled(mask), Categories.Count));
        for (var i = 0; i < Categories.Count; i++)
        {
            var y = area.y + 68 + i * 35;
            var on = Categories.On(mask, (Cat)i);
            // A flipped toggle stores the rune's new mask in its ZDO.
            if (GUI.Toggle(new Rect(area.x + 20, y, 200, 30), on, Categories.Name(i)) != on)
            {
                Categories.SetMask(_rune, mask ^ Categories.Bit((Cat)i));
            }

            GUI.Label(new Rect(area.x + 230, y, 310, 30), Categories.Hint(i));
        }
    }
}

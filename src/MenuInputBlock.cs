using HarmonyLib;
using UnityEngine;

namespace GarsaVik.EffortlessStorage;

/// <summary>
/// While the rune menu is open, the player takes no input and the mouse stays free to click it.
/// </summary>
internal static class MenuInputBlock
{
    internal static void Apply(Harmony harmony)
    {
        harmony.Patch(AccessTools.Method(typeof(PlayerController), "TakeInput"),
            new HarmonyMethod(typeof(MenuInputBlock), nameof(TakeInput)));
        harmony.Patch(AccessTools.Method(typeof(GameCamera), "UpdateMouseCapture"),
            new HarmonyMethod(typeof(MenuInputBlock), nameof(UpdateMouseCapture)));
    }

    // Answers false in place of the game's own check while the menu is open.
    private static bool TakeInput(ref bool __result)
    {
        if (!RuneMenu.IsOpen)
        {
            return true;
        }

        __result = false;
        return false;
    }

    // Frees and shows the cursor in place of the camera's capture while the menu is open.
    private static bool UpdateMouseCapture()
    {
        if (!RuneMenu.IsOpen)
        {
            return true;
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        return false;
    }
}

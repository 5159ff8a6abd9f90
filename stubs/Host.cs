// Stand-in for the host's main loop: the engine's scene, one call that runs a frame, and a reset
// of the host's global state between runs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Host
{
    internal static readonly List<GameObject> Objects = new();
    internal static readonly List<Coroutine> Coroutines = new();
    internal static int FrameCount;

    // One frame: advances Time, calls Update, steps the coroutines started before this frame, then
    // calls OnGUI.
    public static void Frame(float deltaTime = 1f / 30f)
    {
        FrameCount++;
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        Input.Down.Clear();
        Input.Down.UnionWith(Input.Pressed);
        Input.Pressed.Clear();
        (Input.Click, Input.PendingClick) = (Input.PendingClick, null);
        var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
        foreach (var mb in behaviours.Where(b => b))
        {
            mb.Message("Update");
        }
        foreach (var c in Coroutines.Where(c => c.m_frame < FrameCount).ToList())
        {
            c.Step();
        }
        Coroutines.RemoveAll(c => c.m_done);
        GUI.Drawn.Clear();
        foreach (var mb in behaviours.Where(b => b))
        {
            mb.Message("OnGUI");
        }
    }

    // Runs frames until seconds of game time have passed.
    public static void Run(float seconds)
    {
        for (var end = Time.time + seconds; Time.time < end;)
        {
            Frame();
        }
    }

    // Empties the scene and sets the engine, game and modding library back to their start.
    public static void Reset()
    {
        foreach (var go in Objects.ToList())
        {
            Object.DestroyImmediate(go);
        }
        Coroutines.Clear();
        (Time.time, Time.deltaTime) = (0f, 0f);
        (Cursor.lockState, Cursor.visible) = (CursorLockMode.None, true);
        Input.Pressed.Clear();
        Input.Down.Clear();
        (Input.PendingClick, Input.Click) = (null, null);
        GUI.Drawn.Clear();
        Localization.instance = new Localization();
        Jotunn.Managers.PrefabManager.Reset();
        Jotunn.Managers.PieceManager.Instance = new Jotunn.Managers.PieceManager();
    }
}

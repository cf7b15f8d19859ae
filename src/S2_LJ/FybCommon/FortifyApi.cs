using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.UI;
using MelonLoader;
using UnityEngine;

namespace S2_LJ.FybCommon;

/// <summary>
/// What mods share of the game: the save hook, data kept per save, notifications, keys and
/// on-screen text.
/// </summary>
internal static class FortifyApi
{
    /// <summary>Raised just before the game writes a save.</summary>
    public static event Action BeforeSave;

    public static KeyCode UseKey => KeyCode.E;
    public static bool KeyDown(KeyCode k) => Input.GetKeyDown(k);
    public static bool KeyHeld(KeyCode k) => Input.GetKey(k);

    private static MelonPreferences_Entry<bool> _devKeys;
    public static bool DevKeys =>
        (_devKeys ??= MelonPreferences.CreateCategory("FybCommon").CreateEntry("DevKeys", false, "Dev keys", "Keys for trying things out.")).Value;

    private static LoadManager Loads => Singleton<LoadManager>.Instance;
    public static bool InGame => Loads != null && Loads.IsGameLoaded && Cursor.lockState == CursorLockMode.Locked;

    private static SaveManager _hooked;

    /// <summary>Hooks the save of the game now running; called each frame, it hooks each save manager once.</summary>
    public static void Hook()
    {
        var sm = Singleton<SaveManager>.Instance;
        if (sm == null || sm == _hooked) return;
        _hooked = sm;
        sm.onSaveStart += () => BeforeSave?.Invoke();
    }

    // The loaded save's mod data, one JSON file in its folder.
    private static string DataFile()
    {
        string dir = Loads?.LoadedGameFolderPath;
        return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "ModData", "FybCommon.json");
    }

    private static Dictionary<string, string> ReadAll(string file) =>
        file != null && File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new()
            : new();

    /// <summary>The value kept under key in the loaded save; empty when there is none.</summary>
    public static string GetData(string key) =>
        ReadAll(DataFile()).TryGetValue(key, out string v) ? v ?? "" : "";

    public static void SetData(string key, string value)
    {
        string file = DataFile();
        if (file == null) return;
        var all = ReadAll(file);
        all[key] = value;
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, JsonSerializer.Serialize(all));
    }

    private static string _iconItem;
    public static void SetNotifyIcon(string itemId) => _iconItem = itemId;

    public static void Notify(string title, string text)
    {
        var icon = _iconItem != null ? Il2CppScheduleOne.Registry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>(_iconItem)?.Icon : null;
        Singleton<NotificationsManager>.Instance?.SendNotification(title, text, icon, 6f);
    }

    /// <summary>The interaction hint, under the middle of the screen.</summary>
    public static void Hint(string text)
    {
        if (string.IsNullOrEmpty(text)) return;
        var r = new Rect(Screen.width / 2f - 300, Screen.height * 0.55f, 600f, 30f);
        UiText(new Rect(r.x + 1, r.y + 1, r.width, r.height), text, 18, new Color(0, 0, 0, 0.7f), TextAnchor.MiddleCenter, false);
        UiText(r, text, 18, Color.white, TextAnchor.MiddleCenter, false);
    }

    public static void UiText(Rect r, string text, int size, Color color, TextAnchor anchor, bool bold)
    {
        var style = new GUIStyle { fontSize = size, alignment = anchor, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal };
        style.normal.textColor = color;
        GUI.Label(r, text, style);
    }
}

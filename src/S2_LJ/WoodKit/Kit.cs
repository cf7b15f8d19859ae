using System;
using System.Collections.Generic;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace S2_LJ.WoodKit;

internal enum PlaceKind { Ground }

// One catalog item: what the shop, the inventory and the world know it by.
internal sealed class ItemSpec
{
    public string Id, Name, Description;
    public PlaceKind Kind;
    public float Price, RotateStep;
    public int StackLimit = 10;
    public bool NotSold;
    public Color IconColor = Color.white;
    public Func<GameObject> BuildModel, IconModel;
    public GameObject Template;
}

// A held item's own handling: true when it took the frame, with the hint to show.
internal delegate bool PlaceHandler(ItemSpec s, Camera cam, Player pl, out string hint);

// The kit's settings, set by the mod at init.
internal static class Kit
{
    public static MelonLoader.MelonLogger.Instance Log;
    public static Func<float> PriceMultiplier = () => 1f;
    public static readonly Dictionary<string, PlaceHandler> CustomPlace = new(StringComparer.OrdinalIgnoreCase);
    public static KeyCode DevGiveKey = KeyCode.None;
    public static KeyCode RotateKey = KeyCode.R;
}

// Materials and the hidden parent that templates wait under.
internal static class Models
{
    private static Transform _root;

    public static Transform Root
    {
        get
        {
            if (_root != null) return _root;
            var go = new GameObject("WoodKit_Templates");
            go.SetActive(false);
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            return _root = go.transform;
        }
    }

    public static Shader Lit() => Shader.Find("Universal Render Pipeline/Lit");

    public static Material Mat(string name, Color color, float metallic, float smoothness)
    {
        var m = new Material(Lit()) { name = name, color = color };
        m.SetColor("_BaseColor", color);
        m.SetFloat("_Metallic", metallic);
        m.SetFloat("_Smoothness", smoothness);
        return m;
    }
}

// Where the player is looking.
internal static class Placement
{
    public static Camera GetCamera() => Camera.main;

    // The nearest hit along the view, up to reach, that is not part of the player.
    public static bool Aim(Camera cam, float reach, Player player, out RaycastHit hit)
    {
        hit = default;
        if (cam == null) return false;
        bool found = false;
        foreach (var h in Physics.RaycastAll(cam.transform.position, cam.transform.forward, reach))
            if ((player == null || !h.collider.transform.IsChildOf(player.transform)) && (!found || h.distance < hit.distance)) { hit = h; found = true; }
        return found;
    }
}

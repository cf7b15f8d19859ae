/*
 * Keeps the log piles left by felled trees and lets the player take from them. Pile lays a pile
 * model on the ground and records how many logs it holds. Once a frame, Update picks the nearest
 * pile in view of the camera, sets Hint for it, and on the use key calls Take. Take moves as many
 * logs into the inventory as Give can fit. Piles whose object is gone drop from the list, and
 * Clear destroys them all.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using S2_LJ.FybCommon;
using S2_LJ.WoodKit;
using UnityEngine;

namespace LumberjackMod;

/// <summary>
/// What a fell leaves lying: a pile of cut pine, about one log per stretch of trunk - carry
/// them to the Pawn Shop to sell, or stack them at your place as firewood.
/// </summary>
internal static class Logs
{
    /// <summary>The item id of a pine log.</summary>
    public const string LogId = "lj_log";

    /// <summary>
    /// Go is the pile model, Left the number of logs still in it.
    /// </summary>
    private sealed class PileOf { public GameObject Go; public int Left; }
    private static readonly List<PileOf> Piles = new();

    /// <summary>What the heads-up display says of the pile you are looking at, if any.</summary>
    public static string Hint;

    /// <summary>
    /// Whether the selling tip has been shown; it is set once, and Clear does not reset it.
    /// </summary>
    private static bool _told;

    /// <summary>Lays a pile of logs where the tree stood, its grain running the way it fell.</summary>
    public static void Pile(Vector3 at, Vector3 along, float treeHeight)
    {
        try
        {
            // Stand it on the ground the tree stood on - a log pile in the tree top would hang in the air.
            if (Physics.Raycast(at + Vector3.up * 2.5f, Vector3.down, out RaycastHit hit, 6f, ~0,
                    QueryTriggerInteraction.Ignore))
                at = hit.point;
            // Yaw in degrees from the fall direction on the ground: along (1,0,0) gives 0, along
            // (0,0,1) gives -90.
            float yaw = Mathf.Atan2(-along.z, along.x) * Mathf.Rad2Deg;
            GameObject go = LumberModels.LogPile(at, yaw);
            // Tree height over 2.2, rounded and held to 3 to 8: height 11 gives 5, height 4 gives
            // 3, height 20 gives 8.
            Piles.Add(new PileOf { Go = go, Left = Mathf.Clamp(Mathf.RoundToInt(treeHeight / 2.2f), 3, 8) });
        }
        catch (Exception e) { Kit.Log?.Warning("Lumberjack: the log pile (" + e.Message + ")."); }
    }

    /// <summary>Once a frame: the pile you are looking at, and taking from it with the use key.</summary>
    public static void Update()
    {
        // Cleared first, so the hint goes away when no pile is looked at.
        Hint = null;
        if (Piles.Count == 0) return;
        Camera cam = Placement.GetCamera();
        if (cam == null || Player.Local == null) return;
        PileOf best = null;
        float bestDist = 3.2f;
        // Walks backwards, so removing a destroyed pile does not skip the next one.
        for (int i = Piles.Count - 1; i >= 0; i--)
        {
            PileOf p = Piles[i];
            if (p.Go == null) { Piles.RemoveAt(i); continue; }
            Vector3 to = p.Go.transform.position + Vector3.up * 0.3f - cam.transform.position;
            float d = to.magnitude;
            // A pile counts within 3.2 units when the dot of the view with the direction to it is
            // at least 0.72, about 44 degrees off centre; the Max guards against division by zero.
            // Each hit narrows bestDist, so the nearest pile in view wins.
            if (d > bestDist || Vector3.Dot(cam.transform.forward, to / Mathf.Max(d, 0.01f)) < 0.72f) continue;
            best = p;
            bestDist = d;
        }
        if (best == null) return;
        Hint = $"[{FortifyApi.UseKey}] Take the logs ({best.Left})";
        if (FortifyApi.KeyDown(FortifyApi.UseKey)) Take(best);
    }

    private static void Take(PileOf p)
    {
        int gave = Give(p.Left);
        // When nothing fits, the pile is left as it was.
        if (gave <= 0)
        {
            Chop.Say("No room in your pockets for the logs.", 3f);
            return;
        }
        p.Left -= gave;
        try { LumberSound.Dig(p.Go.transform.position); } catch { }
        // An emptied pile is destroyed and dropped; a partly taken one keeps the rest.
        if (p.Left <= 0) { UnityEngine.Object.Destroy(p.Go); Piles.Remove(p); }
        Chop.Say(p.Left > 0 ? $"{gave} Pine Logs. No room for the other {p.Left}." : $"{gave} Pine Logs.", 3f);
        if (!_told)
        {
            _told = true;
            FortifyApi.Notify("Lumberjack", "Pine Logs: sell them at the Pawn Shop (haggle for a good price), or stack them at your place as firewood.");
        }
    }

    /// <summary>Adds a stack of logs to your pockets, as many as fit.</summary>
    private static int Give(int n)
    {
        try
        {
            PlayerInventory inv = PlayerSingleton<PlayerInventory>.Instance;
            ItemDefinition def = Il2CppScheduleOne.Registry.GetItem<ItemDefinition>(LogId);
            if (inv == null || def == null) return 0;
            // Tries the whole pile first, then one fewer each time, and adds one stack of the
            // largest count that fits: with 5 left and room for 3, it tries 5 and 4, then adds 3.
            for (int k = n; k > 0; k--)
            {
                ItemInstance item = def.GetDefaultInstance(k);
                if (item == null || !inv.CanItemFitInInventory(item, k)) continue;
                inv.AddItemToInventory(item);
                return k;
            }
        }
        catch (Exception e) { Kit.Log?.Warning("Lumberjack: giving logs (" + e.Message + ")."); }
        // 0 when n is 0 or less, the inventory or item is missing, nothing fits, or adding threw.
        return 0;
    }

    /// <summary>Nothing of an old save's is left lying about.</summary>
    public static void Clear()
    {
        foreach (PileOf p in Piles) if (p.Go != null) UnityEngine.Object.Destroy(p.Go);
        Piles.Clear();
        Hint = null;
    }

    /// <summary>Dev: asks the shop whether it takes logs and what they would fetch.</summary>
    public static void DevPawnCheck()
    {
        try
        {
            PawnShopInterface shop = Singleton<PawnShopInterface>.Instance;
            // The check is made with a stack of ten.
            ItemInstance item = Il2CppScheduleOne.Registry.GetItem<ItemDefinition>(LogId)?.GetDefaultInstance(10);
            if (shop == null || item == null) { Kit.Log?.Msg($"Lumberjack: pawn check: shop {shop != null}, log {item != null}."); return; }
            Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<ItemSlot> slots = shop.PawnSlots;
            // Only the first pawn slot's hard filters are checked.
            bool takes = slots != null && slots.Length > 0 && slots[0].DoesItemMatchHardFilters(item);
            Kit.Log?.Msg($"Lumberjack: the Pawn Shop {(takes ? "takes" : "won't take")} Pine Logs; ten are worth about ${shop.GetItemValue(item):0} to it.");
        }
        catch (Exception e) { Kit.Log?.Warning("Lumberjack: pawn check (" + e.Message + ")."); }
    }
}

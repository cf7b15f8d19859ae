/*
 * Registers the mod's preferences and its three catalog items at start-up, then each frame drives
 * Chop, Fall, Logs and Forest in that order while Host.Update returns true. Loaded and Unloaded
 * are handed to Host.Init as callbacks: Loaded resets the felled count and calls Forest.Load, and
 * Unloaded clears the four parts. Host.Ok is set only after every registration step has run, so an
 * exception during start-up leaves it false and OnGUI draws nothing. Per-frame exceptions are
 * caught and logged at most once every 30 seconds.
 */
using System;
using MelonLoader;
using S2_LJ.WoodKit;
using S2_LJ.FybCommon;
using Schedule2.Game;
using UnityEngine;

namespace LumberjackMod;


public sealed class LumberCore : MelonMod
{
    internal const string AxeId = "lj_axe";
    internal const string SawId = "lj_chainsaw";
    internal static MelonPreferences_Entry<int> AxeHits;
    internal static MelonPreferences_Entry<float> SawSeconds;
    internal static MelonPreferences_Entry<bool> Stumps;
    internal static MelonPreferences_Entry<bool> RegrowAll;
    private static MelonPreferences_Entry<float> _price;
    /// <summary>
    /// Starts at -100 so the first error is logged at once: at unscaled time 0 the gap is 100
    /// seconds, above the 30-second limit.
    /// </summary>
    private static float _warnedAt = -100f;

    /// <summary>
    /// Reset to zero in Loaded each time a save loads.
    /// </summary>
    internal static int Felled;

    public override void OnInitializeMelon()
    {
        try
        {
            Host.Init(this, "Lumberjack", "Lumberjack", "lj_", null, Loaded, Unloaded);
            FortifyApi.BeforeSave += Forest.Save;
            var cfg = MelonPreferences.GetCategory("Lumberjack");
            _price = cfg.CreateEntry("PriceMultiplier", 1f, "Price multiplier", "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
            AxeHits = cfg.CreateEntry("AxeHits", 6, "Axe hits per tree", "How many swings of the Felling Axe bring a tree down (a stump takes half as many).");
            SawSeconds = cfg.CreateEntry("SawSeconds", 3f, "Chainsaw seconds per tree", "How many seconds of cutting with the Chainsaw bring a tree down (a stump takes half as long).");
            Stumps = cfg.CreateEntry("Stumps", true, "Leave stumps", "A stump is left where each tree stood (off: no stumps at all).");
            RegrowAll = cfg.CreateEntry("RegrowAll", false, "Regrow all trees", "Turn this on and load your save: every tree you've cut down in it grows back, and this turns itself off again.");
            // The lambda reads the entry each time Kit calls it, and falls back to 1 when the
            // entry is null.
            Kit.PriceMultiplier = () => _price?.Value ?? 1f;
            FortifyApi.SetNotifyIcon(AxeId);

            // Only the axe supplies IconModel, and LumberModels.AxeIcon copies this item's
            // Template, so the icon can only be built after that template exists.
            Catalog.Add(new ItemSpec
            {
                Id = AxeId,
                Name = "Felling Axe",
                Kind = PlaceKind.Ground,
                Price = 160f,
                RotateStep = 0f,
                StackLimit = 1,
                IconColor = new Color(0.55f, 0.1f, 0.06f),
                BuildModel = LumberModels.Axe,
                IconModel = LumberModels.AxeIcon,
                Description = "A hickory-handled felling axe. Hold it, aim at a tree trunk and click to chop: a few good swings and it comes down. Clears room for building anywhere in Hyland Point.",
            });

            Catalog.Add(new ItemSpec
            {
                Id = SawId,
                Name = "Chainsaw",
                Kind = PlaceKind.Ground,
                Price = 900f,
                RotateStep = 0f,
                StackLimit = 1,
                IconColor = new Color(0.9f, 0.42f, 0.05f),
                BuildModel = LumberModels.Chainsaw,
                Description = "A gas chainsaw. Hold it, aim at a tree trunk and hold the mouse button: it's through in a few seconds. Cuts out stumps too.",
            });

            // Registered under Logs.LogId, the id the Logs code defines, and it is the only item
            // here with NotSold set.
            Catalog.Add(new ItemSpec
            {
                Id = Logs.LogId,
                Name = "Pine Log",
                Kind = PlaceKind.Ground,
                Price = 60f,
                RotateStep = 45f,
                StackLimit = 20,
                NotSold = true,
                IconColor = new Color(0.36f, 0.24f, 0.14f),
                BuildModel = LumberModels.Log,
                Description = "A length of pine from a tree you cut down. Sell your logs at the Pawn Shop, or stack them at your place as firewood.",
            });

            // Both tools share the one Chop.Held handler.
            Kit.CustomPlace[AxeId] = Chop.Held;
            Kit.CustomPlace[SawId] = Chop.Held;
            Kit.DevGiveKey = KeyCode.H;

            Host.Ok = true;
            LoggerInstance.Msg("Lumberjack loaded. The Felling Axe and the Chainsaw are at Dan's Hardware and Handy Hank's Hardware.");
        }
        catch (Exception e)
        {
            LoggerInstance.Error("Lumberjack couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
        }
    }

    private static void Loaded()
    {
        Felled = 0;
        Forest.Load();
        LumberSound.Prewarm();
    }

    private static void Unloaded()
    {
        Chop.Unload();
        Fall.Clear();
        Logs.Clear();
        Forest.Clear(true);
    }

    public override void OnUpdate()
    {
        // When Host.Update returns false, none of the four updates run that frame.
        if (!Host.Update()) return;
        try
        {
            // These updates share one try, so if one throws, the ones after it are skipped for
            // that frame.
            Chop.Update();
            Fall.Update();
            Logs.Update();
            Forest.Update();
            // Alt+H is a developer shortcut that only fires while FortifyApi.DevKeys is true.
            if (FortifyApi.DevKeys && FortifyApi.KeyHeld(KeyCode.LeftAlt) && FortifyApi.KeyDown(KeyCode.H))
            {
                Forest.DevGoToTree();
                Logs.DevPawnCheck();
            }
        }
        catch (Exception e)
        {
            // A warning is written only when more than 30 unscaled seconds have passed since the
            // last one, so an error that repeats every frame logs once per half minute.
            if (Time.unscaledTime - _warnedAt > 30f)
            {
                _warnedAt = Time.unscaledTime;
                LoggerInstance.Warning("Lumberjack: " + e.Message);
            }
        }
    }

    public override void OnGUI()
    {
        if (!Host.Ok || !FortifyApi.InGame) return;
        // Chop.Draw has its own empty catch, so a failure there does not stop the hints below from
        // drawing.
        try { Chop.Draw(); } catch { }
        Host.DrawHint();
        // The log hint is shown only while Logs.Hint is non-null.
        if (Logs.Hint != null) FortifyApi.Hint(Logs.Hint);
    }
}

/*
 * Drives the kit once a frame. Update watches LoadManager's loaded flag, and on each change it
 * either registers the catalog's items and lists them in two hardware shops, or calls the mod's
 * unloaded callback. While a save is loaded it hooks the save event, handles the equipped catalog
 * item through a custom handler or through ground placement, and gives every item on a dev key.
 * The hint built during Update is drawn later by DrawHint from the GUI pass. Nothing runs until
 * the mod sets Ok after Init.
 */
using System;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using S2_LJ.FybCommon;
using UnityEngine;

namespace S2_LJ.WoodKit;

/// <summary>
/// Runs the kit for a mod: registers and sells its catalog when a save loads, and handles the
/// catalog item the player holds.
/// </summary>
internal static class Host
{
    /// <summary>
    /// Listings go only to shops whose ShopName equals one of these exactly; any other shop in the
    /// scene gets none.
    /// </summary>
    private static readonly string[] Shops = { "Dan's Hardware", "Handy Hank's Hardware" };
    /// <summary>
    /// Farthest distance, in world units, at which the player can aim to place a ground item.
    /// </summary>
    private const float Reach = 4f;

    /// <summary>Set by the mod once its init went through; nothing runs or draws until then.</summary>
    public static bool Ok;

    /// <summary>
    /// _inSave is the state last seen, so loading and leaving are acted on once each. _hint is
    /// rebuilt every frame by Held. _yaw carries over between frames and items.
    /// </summary>
    private static Action _loaded, _unloaded;
    private static bool _inSave;
    private static string _hint;
    private static float _yaw;

    /// <summary>
    /// Sets the log and the preference category and stores the callbacks. It does not set Ok, so
    /// Update stays idle until the mod does.
    /// </summary>
    public static void Init(MelonMod mod, string id, string title, string idPrefix, object options, Action loaded, Action unloaded)
    {
        Kit.Log = mod.LoggerInstance;
        MelonPreferences.CreateCategory(id, title);
        _loaded = loaded;
        _unloaded = unloaded;
    }

    /// <summary>True while a save is loaded; tells the mod when one is loaded or left.</summary>
    public static bool Update()
    {
        if (!Ok) return false;
        LoadManager lm = Singleton<LoadManager>.Instance;
        bool inSave = lm != null && lm.IsGameLoaded;
        // Acts only on the frame where the flag changes. The state is stored before the callbacks
        // run, so a callback that throws is logged by its message only and is not retried on the
        // next frame.
        if (inSave != _inSave)
        {
            _inSave = inSave;
            _hint = null;
            try
            {
                if (inSave) Loaded();
                else _unloaded?.Invoke();
            }
            catch (Exception e) { Kit.Log?.Error("WoodKit: " + e.Message); }
        }
        if (!inSave) return false;
        FortifyApi.Hook();
        Held();
        // The dev give needs the DevKeys preference, the key pressed this very frame, and LeftAlt
        // not held. DevGiveKey defaults to None.
        if (FortifyApi.DevKeys && FortifyApi.KeyDown(Kit.DevGiveKey) && !FortifyApi.KeyHeld(KeyCode.LeftAlt)) GiveAll();
        return true;
    }

    /// <summary>
    /// Templates are built before anything else, so Held can instantiate them. An item already in
    /// the registry is not registered again and its icon model is not rebuilt. A shop that already
    /// lists the definition is skipped, so loading another save adds no duplicate listings. The
    /// price is fixed at load time: a spec price of 50 with a multiplier of 1.5 gives a listing at
    /// 75.
    /// </summary>
    private static void Loaded()
    {
        Catalog.BuildTemplates();
        foreach (ItemSpec s in Catalog.Items)
        {
            var def = Registry.GetItem<ItemDefinition>(s.Id);
            if (def == null)
            {
                // The icon model is parked under the hidden Models.Root.
                s.IconModel?.Invoke()?.transform.SetParent(Models.Root, false);
                Registry.AddToRegistry(def = new ItemDefinition
                {
                    ID = s.Id, name = s.Id, Name = s.Name, Description = s.Description,
                    StackLimit = s.StackLimit, BasePurchasePrice = s.Price, Icon = Icon(s.IconColor),
                });
            }
            if (s.NotSold) continue;
            foreach (ShopInterface shop in UnityEngine.Object.FindObjectsOfType<ShopInterface>())
                if (Shops.Contains(shop.ShopName) && !shop.Listings.Exists(l => l.Item == def))
                    shop.Listings.Add(new ShopListing { Item = def, Price = s.Price * Kit.PriceMultiplier() });
        }
        _loaded?.Invoke();
    }

    /// <summary>
    /// Builds a 64×64 sprite filled with one colour, pivoted at its centre.
    /// </summary>
    private static Sprite Icon(Color c)
    {
        var t = new Texture2D(64, 64);
        t.SetPixels(Enumerable.Repeat(c, 64 * 64).ToArray());
        t.Apply();
        return Sprite.Create(t, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    }

    // The held catalog item: its own handler, or a ground item placed where the player aims.
    private static void Held()
    {
        ItemSlot slot = PlayerSingleton<PlayerInventory>.Instance?.EquippedSlot;
        ItemSpec s = Catalog.Get(slot?.ItemInstance?.ID);
        // The hint is cleared every frame, so it disappears as soon as nothing relevant is held.
        _hint = null;
        if (s == null) return;
        Camera cam = Placement.GetCamera();
        Player pl = Player.Local;
        // A custom handler takes over the item entirely. Its hint is shown only when it returns
        // true.
        if (Kit.CustomPlace.TryGetValue(s.Id, out PlaceHandler h))
        {
            if (h(s, cam, pl, out string hint)) _hint = hint;
            return;
        }
        if (s.Kind != PlaceKind.Ground || s.Template == null) return;
        // Each press adds RotateStep and wraps at 360: with a step of 45, 315 becomes 0.
        if (FortifyApi.KeyDown(Core.RotateKey)) _yaw = (_yaw + s.RotateStep) % 360f;
        // Aim skips the player's own colliders and takes the nearest remaining hit within Reach.
        if (!Placement.Aim(cam, Reach, pl, out RaycastHit hit)) { _hint = "Aim at the ground to place the " + s.Name; return; }
        _hint = $"[Click] Place the {s.Name} at {hit.point}    [{Core.RotateKey}] Rotate";
        // Placement happens only on the frame of the click. The copy is named after the item id
        // and activated, so it shows even where its template is inactive.
        if (!GameInput.GetButtonDown(GameInput.ButtonCode.PrimaryClick)) return;
        GameObject go = UnityEngine.Object.Instantiate(s.Template);
        go.name = s.Id;
        go.SetActive(true);
        go.transform.position = hit.point;
        go.transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
        // One item is used per placement; the slot empties when its count reaches zero.
        slot.ChangeQuantity(-1);
    }

    // Dev: one of each catalog item, as far as they fit.
    private static void GiveAll()
    {
        // Items that are not registered, or that no longer fit, are skipped; each remaining item
        // adds one unit.
        PlayerInventory inv = PlayerSingleton<PlayerInventory>.Instance;
        foreach (ItemSpec s in Catalog.Items)
        {
            ItemInstance ii = Registry.GetItem<ItemDefinition>(s.Id)?.GetDefaultInstance(1);
            if (inv != null && ii != null && inv.CanItemFitInInventory(ii, 1)) inv.AddItemToInventory(ii);
        }
        Kit.Log?.Msg("Dev: gave one of each item.");
    }

    public static void DrawHint()
    {
        // Nothing is drawn outside a save. Hint itself draws nothing for a null or empty text.
        if (_inSave) FortifyApi.Hint(_hint);
    }
}

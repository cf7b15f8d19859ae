// The game's part for the example host and the tests, built from the stand-ins in stubs/: ground,
// a pine instance map with a trunk per tree, the player with a camera and an inventory, the shops,
// the pawn shop and the save folders; and MelonLoader's part: it loads the mod and runs its frames.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using UnityEngine;

/// <summary>
/// Builds the scene in the order the mod expects. Preferences are read before the mod is created,
/// and every game object and manager exists before OnInitializeMelon runs. Frame then drives the
/// mod one update and one GUI pass at a time.
/// </summary>
public sealed class World
{
    /// <summary>
    /// Tree n sits at TreeAt[n], is pixel n of Map and has its trunk in Trunks[n]; all three must
    /// stay in step.
    /// </summary>
    public static readonly Vector3[] TreeAt = { new(10, 0, 10), new(16, 0, 10), new(10, 0, 18), new(-12, 0, 6) };
    public readonly string Saves;
    public readonly MelonMod Mod;
    /// <summary>
    /// The 2×2 texture holds exactly the four trees. The float format keeps coordinates such as -12
    /// as they are rather than clamping them to 0..1.
    /// </summary>
    public readonly Texture2D Map = new(2, 2, TextureFormat.RGBAFloat);
    public readonly GameObject[] Trunks;
    public readonly Player Player;
    public readonly Camera Cam;
    public readonly PlayerInventory Inventory;
    public readonly ShopInterface[] Shops;
    public readonly LoadManager Loads;
    public readonly SaveManager SaveGame;
    public readonly NotificationsManager Notes;

    public World(string saves)
    {
        Saves = saves;
        Directory.CreateDirectory(saves);
        // Stored values are read before the mod creates its entries, so CreateEntry picks up the
        // saved values instead of the defaults.
        MelonPreferences.Load(Path.Combine(saves, "MelonPreferences.cfg"));
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(500, 1, 500);
        // A 500×500 box one unit thick, with its centre lowered by 0.5, has its top face at y = 0,
        // level with the tree bases.
        ground.center = Vector3.down * 0.5f;
        Map.SetPixels(TreeAt.Select(p => new Color(p.x, p.y, p.z, 1.2f)).ToArray());
        var im = new GameObject("Instancing").AddComponent<InstancingManager>();
        im.BackedInstanceObjects.Add(new InstanceObjectData { Id = "Pine_Tree", PositionData = Map, InstanceCount = TreeAt.Length });
        Trunks = TreeAt.Select(p =>
        {
            var t = new GameObject("Tree_Pine_rustle");
            t.AddComponent<FoliageRustleSound>();
            var box = t.AddComponent<BoxCollider>();
            box.size = new Vector3(0.8f, 10f, 0.8f);
            // The trunk box is 0.8 wide and spans y = 0 to 10 above the tree's base.
            box.center = new Vector3(0, 5f, 0);
            t.transform.position = p;
            return t;
        }).ToArray();
        var me = new GameObject("Player");
        Player = me.AddComponent<Player>();
        Inventory = me.AddComponent<PlayerInventory>();
        me.AddComponent<PlayerMovement>();
        var eye = new GameObject("Camera");
        eye.transform.SetParent(me.transform, false);
        // The eye sits 1.7 above the player's feet; LookAt aims from this point.
        eye.transform.localPosition = new Vector3(0, 1.7f, 0);
        Cam = eye.AddComponent<Camera>();
        // Host lists items only in the first two shops, so Gas-Mart stays without mod listings.
        Shops = new[] { "Dan's Hardware", "Handy Hank's Hardware", "Gas-Mart" }.Select(n =>
        {
            var s = new GameObject(n).AddComponent<ShopInterface>();
            s.ShopName = n;
            return s;
        }).ToArray();
        new GameObject("Pawn Shop").AddComponent<PawnShopInterface>();
        var game = new GameObject("Managers");
        Loads = game.AddComponent<LoadManager>();
        SaveGame = game.AddComponent<SaveManager>();
        Notes = game.AddComponent<NotificationsManager>();

        // MelonLoader's part: the type named by MelonInfo is the mod.
        var info = Assembly.Load("Lumberjack").GetCustomAttribute<MelonInfoAttribute>();
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Mod.OnInitializeMelon();
    }

    /// <summary>
    /// Drawn is cleared first, so afterwards it holds only this frame's GUI text. Update runs
    /// before GUI, and the clock advances last, by 1/30 s by default.
    /// </summary>
    public void Frame(float dt = 1f / 30f)
    {
        GUI.Drawn.Clear();
        Mod.OnUpdate();
        Mod.OnGUI();
        Time.Step(dt);
    }

    /// <summary>
    /// Runs frames of 1/30 s while the running total stays below seconds: Run(0.6f) gives about 18
    /// frames, give or take one from float rounding.
    /// </summary>
    public void Run(float seconds) { for (float t = 0; t < seconds; t += 1f / 30f) Frame(); }

    // Another save is loaded from the menu, as in the game.
    public void Load(string save)
    {
        // Going through the menu first gives the mod one frame with no save loaded, so it sees the
        // old save close before the new one opens.
        if (Loads.IsGameLoaded) Menu();
        Loads.LoadedGameFolderPath = Path.Combine(Saves, save);
        Directory.CreateDirectory(Loads.LoadedGameFolderPath);
        Loads.IsGameLoaded = true;
        // FortifyApi.InGame requires a locked cursor as well as a loaded game.
        Cursor.lockState = CursorLockMode.Locked;
        Frame();
    }

    public void Menu()
    {
        Loads.IsGameLoaded = false;
        Cursor.lockState = CursorLockMode.None;
        Frame();
    }

    /// <summary>
    /// Only the camera turns, towards p as seen from its own position, 1.7 above the player.
    /// </summary>
    public void LookAt(Vector3 p) => Cam.transform.rotation = Quaternion.LookRotation(p - Cam.transform.position, Vector3.up);

    public void Walk(Vector3 p) => Player.transform.position = p;

    // Next to tree n, facing its trunk.
    public void GoTo(int n)
    {
        // For tree 0 at (10,0,10), the player stands at (10,0,8.5) and the eye at (10,1.7,8.5)
        // looks slightly down at (10,1.2,10), about 1.6 away and well within the kit's reach of 4.
        Walk(TreeAt[n] + new Vector3(0, 0, -1.5f));
        LookAt(TreeAt[n] + Vector3.up * 1.2f);
    }

    /// <summary>
    /// Mouse0 is down for exactly one frame, then 0.6 s of frames follow with it released.
    /// </summary>
    public void Click() { Input.Press(KeyCode.Mouse0); Frame(); Input.Hold(KeyCode.Mouse0, false); Run(0.6f); }

    /// <summary>
    /// Mouse0 stays down for every frame of Run, and one more frame runs after the release.
    /// </summary>
    public void Hold(float seconds) { Input.Press(KeyCode.Mouse0); Run(seconds); Input.Hold(KeyCode.Mouse0, false); Frame(); }

    public void Key(KeyCode k, bool alt = false)
    {
        // LeftAlt is held only for the key's frame; the kit's dev give key is ignored while
        // LeftAlt is down.
        Input.Hold(KeyCode.LeftAlt, alt);
        Input.Press(k);
        Frame();
        Input.Hold(KeyCode.LeftAlt, false);
        Input.Hold(k, false);
    }

    public bool Equip(string id)
    {
        // FindIndex gives -1 when no slot holds the id, which leaves nothing equipped. The id
        // match here is exact and case-sensitive.
        Inventory.EquippedIndex = Inventory.Slots.FindIndex(s => s.ItemInstance?.ID == id);
        return Inventory.EquippedIndex >= 0;
    }

    public ShopListing Buy(string id)
    {
        // Takes the first matching listing across the shops in order and adds one unit at no cost.
        // If the inventory is full, AddItemToInventory places what fits, which may be nothing.
        // Returns null when no shop lists the id.
        var l = Shops.SelectMany(s => s.Listings).FirstOrDefault(x => x.Item.ID == id);
        if (l != null) Inventory.AddItemToInventory(l.Item.GetDefaultInstance(1));
        return l;
    }

    /// <summary>
    /// Tree n is pixel (n % width, n / width), so tree 3 is (1,1). A tree counts as felled once its
    /// pixel alpha drops to zero or its trunk is deactivated.
    /// </summary>
    public bool Standing(int n) => Map.GetPixel(n % Map.width, n / Map.width).a > 0 && Trunks[n].activeSelf;

    /// <summary>
    /// Log piles are found through their hit box, a BoxCollider named LJ_PileHit, and reported as
    /// that box's parent.
    /// </summary>
    public Transform[] Piles => UnityEngine.Object.FindObjectsOfType<BoxCollider>()
        .Where(b => b.name == "LJ_PileHit").Select(b => b.transform.parent).ToArray();
}

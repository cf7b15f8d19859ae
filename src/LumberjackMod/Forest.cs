/*
 * Keeps the trees felled in the loaded save and draws them out of the land's tree position maps,
 * which are float textures taken from the instancing manager. Fell finds the map pixel nearest a
 * struck trunk, zeroes its alpha, hides the trunk and records a Cut. Save and Load turn the cut
 * list into one string stored under the Felled key through FortifyApi, and back again. A loaded
 * save's cuts start with no pixel, so every two seconds Update matches each one to its pixel by x
 * and z, removes it again, hides the trunk and puts the stump in. Pristine holds each map's pixels
 * as first read, so a fresh visit starts from the full stand, and Clear ends a visit, optionally
 * standing the trees back up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S2_LJ.FybCommon;
using S2_LJ.WoodKit;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LumberjackMod;

/// <summary>
/// What you have cut down, one save at a time - and how those cuts are drawn on the trees'
/// position maps. The map is a texture whose pixels the land's own shader reads: a tree on the
/// land carries its position (x and z), its height (y) and its size (alpha), and a tree with
/// alpha 0 is nothing at all. Zeroing that pixel is exactly what a felled tree looks like, so
/// the stand thins out with no extra geometry.
/// </summary>
internal static class Forest
{
    /// <summary>One cut, in the ground's space: where the stump stands, how tall and wide the tree was.</summary>
    internal sealed class Cut
    {
        /// <summary>
        /// X and Z are the pixel's red and blue channels, Y its green, where the stump is placed,
        /// and S its alpha, the tree's size; Clear writes Y and S back to stand the tree up again.
        /// </summary>
        public float X, Y, Z, S;
        /// <summary>
        /// The map the tree was found in; null for a cut read from a save until Match finds it.
        /// </summary>
        public Texture2D Tex;
        /// <summary>
        /// The hidden trunk; when it is null, Update takes the nearest one within 1.2 units.
        /// </summary>
        public GameObject Trunk;
        public GameObject StumpGo;
        /// <summary>
        /// False once dug up, and saved as "0" in the fifth field, so MakeStump and Update put no
        /// stump back for it.
        /// </summary>
        public bool Stump = true;
        /// <summary>Where its pixel is in Tex, once found (-1 = not known yet).</summary>
        public int Pixel = -1;
    }

    /// <summary>
    /// The loaded save's cuts, in the order they were made or read; Save writes them in this order.
    /// </summary>
    private static readonly List<Cut> Cuts = new();

    /// <summary>The place's own tree maps (it has more than one), read back the way the land's shader reads them.</summary>
    private sealed class Data
    {
        public Texture2D Tex;
        /// <summary>
        /// The pixels that hold trees: the instance count capped at the texture's pixel count, so a
        /// scan never reads past the map.
        /// </summary>
        public int Count;
        public Mesh Mesh;
        public Material Mat;
        public Vector3 Offset;
    }

    /// <summary>
    /// One entry per distinct texture; Clear empties it so the next visit searches the place again.
    /// </summary>
    private static readonly List<Data> Datas = new();
    /// <summary>
    /// Keyed by texture instance id and never cleared, so a later visit in the same session
    /// restores from the same snapshot.
    /// </summary>
    private static readonly Dictionary<int, Color[]> Pristine = new();
    private static float _nextHeal;
    private static float _nextFind;
    /// <summary>
    /// True from Load until Clear; Update does nothing while it is false.
    /// </summary>
    private static bool _loaded;
    /// <summary>A fresh visit puts the maps back the way the place had them before this save's cuts are drawn.</summary>
    private static bool _resetPending;
    /// <summary>
    /// The folder of the save the cuts belong to; Update compares it with CurSave to notice that a
    /// different save is loaded.
    /// </summary>
    private static string _savePath = "";

    private const string SaveKey = "Felled";

    /// <summary>
    /// Empty when there is no load manager, no folder, or the lookup throws; callers treat empty as
    /// unknown.
    /// </summary>
    private static string CurSave()
    {
        try { LoadManager lm = Singleton<LoadManager>.Instance; return (lm != null ? lm.LoadedGameFolderPath : null) ?? ""; }
        catch { return ""; }
    }

    /// <summary>How many trees you have cut down here, still down.</summary>
    public static int Count => Cuts.Count;

    /// <summary>Whether the forest's place is loaded and its tree maps found.</summary>
    public static bool Ready { get { Find(); return Datas.Count > 0; } }

    private static void Find()
    {
        // Unity's null check is true for a destroyed texture, so a lost map sends the search round
        // again.
        if (Datas.Count > 0 && Datas.TrueForAll(d => d.Tex != null)) return;
        Datas.Clear();
        try
        {
            InstancingManager im = UnityEngine.Object.FindObjectOfType<InstancingManager>();
            Il2CppSystem.Collections.Generic.List<InstanceObjectData> objs = im != null ? im.BackedInstanceObjects : null;
            for (int i = 0; objs != null && i < objs.Count; i++)
            {
                InstanceObjectData o = objs[i];
                if (o == null) continue;
                // Only instanced objects whose id contains "tree", in any case, count.
                if ((o.Id ?? "").IndexOf("tree", StringComparison.OrdinalIgnoreCase) < 0) continue;
                Texture2D t = o.PositionData;
                // The map must be readable on the CPU and in RGBA float, since its pixels are read
                // and written as positions.
                if (t == null || !t.isReadable || t.format != TextureFormat.RGBAFloat) continue;
                Data d = Datas.Find(x => x.Tex == t);
                if (d != null)
                {
                    // A copy of the same map: keep the look of the one drawn from up close.
                    if (o.MinMaxLodDistance.x == 0 && o.Mesh != null)
                    {
                        d.Mesh = o.Mesh;
                        d.Mat = o.Material;
                        d.Offset = o.PositionOffset;
                    }
                    continue;
                }
                // Count example: 5000 instances on a 64 by 64 map gives min(5000, 4096) = 4096.
                Datas.Add(new Data
                {
                    Tex = t,
                    Count = Math.Min(o.InstanceCount, t.width * t.height),
                    Mesh = o.Mesh, Mat = o.Material, Offset = o.PositionOffset,
                });
            }
        }
        catch (Exception e) { Kit.Log?.Warning("Lumberjack: couldn't read the trees (" + e.Message + ")."); }
        // Runs after every rebuild, so a snapshot is taken, or a pending reset drawn, as soon as
        // maps exist.
        Reset();
    }

    /// <summary>
    /// Puts the pixels this save did not cut back the way the place had them - a second save in
    /// the same session must start from a stand that is entirely there.
    /// </summary>
    private static void Reset()
    {
        foreach (Data d in Datas)
        {
            try
            {
                if (d.Tex == null) continue;
                int id = d.Tex.GetInstanceID();
                if (!Pristine.TryGetValue(id, out Color[] now))
                {
                    // First sight of this map is the place as it came to you - but only before
                    // anything has been cut to redraw it without.
                    if (_resetPending || Cuts.Count == 0 || !_loaded)
                        Pristine[id] = d.Tex.GetPixels();
                    continue;
                }
                // An existing snapshot is written back only while a reset is pending, once per
                // fresh visit.
                if (!_resetPending) continue;
                // This puts every pixel back, cut ones included; Update's Match and Remove take
                // this save's cuts out again afterwards.
                d.Tex.SetPixels(now);
                Apply(d.Tex);
            }
            catch { }
        }
        // The flag only drops when there were maps to reset; with none found it stays set for the
        // next Find.
        if (Datas.Count > 0) _resetPending = false;
    }

    /// <summary>The mesh, material and offset a tree map is drawn with.</summary>
    public static (Mesh mesh, Material mat, Vector3 offset) Look(Texture2D tex)
    {
        // A texture that is not among the found maps gives a null mesh and material and a zero
        // offset.
        foreach (Data d in Datas)
            if (d.Tex == tex) return (d.Mesh, d.Mat, d.Offset);
        return (null, null, Vector3.zero);
    }

    /// <summary>
    /// Index to column and row, row by row: on a map 64 wide, index 130 is column 2, row 2.
    /// </summary>
    private static Color Get(Texture2D t, int i) => t.GetPixel(i % t.width, i / t.width);

    /// <summary>
    /// The tree whose pixel is closest to this point, if any is within reach.
    /// </summary>
    public static bool Nearest(Vector3 p, float reach, out Texture2D tex, out int pixel, out Vector4 tree)
    {
        tex = null; pixel = -1; tree = default;
        Find();
        // Distances are compared squared: a reach of 2.2 allows squared distances under 4.84.
        float best = reach * reach;
        foreach (Data d in Datas)
        {
            if (d.Tex == null) continue;
            Color[] all;
            // Each call reads the whole map; a map that throws on reading is passed over.
            try { all = d.Tex.GetPixels(); }
            catch { continue; }
            int n = Math.Min(d.Count, all.Length);
            for (int i = 0; i < n; i++)
            {
                Color c = all[i];
                // Alpha 0 is a tree already gone, so a felled tree is never picked twice.
                if (c.a <= 0f) continue;
                // Distance on the ground only: red is x, blue is z, and the height is ignored.
                float dx = c.r - p.x, dz = c.b - p.z;
                float d2 = dx * dx + dz * dz;
                // Only a strictly closer pixel replaces the best, so on a tie the first one in map
                // order wins.
                if (d2 >= best) continue;
                best = d2; tex = d.Tex; pixel = i; tree = new Vector4(c.r, c.g, c.b, c.a);
            }
        }
        return pixel >= 0;
    }

    /// <summary>Finds a recorded cut's tree from where it stands, since a fresh visit has no pixel to remove yet.</summary>
    private static bool Match(Cut c)
    {
        Find();
        // Save rounds x and z to two decimals, off by at most 0.005, so the tree's own pixel lies
        // well inside half a unit.
        const float reach = 0.5f;
        float best = reach * reach;
        foreach (Data d in Datas)
        {
            if (d.Tex == null) continue;
            Color[] all;
            try { all = d.Tex.GetPixels(); }
            catch { continue; }
            int n = Math.Min(d.Count, all.Length);
            for (int i = 0; i < n; i++)
            {
                // Unlike Nearest, this takes pixels with alpha 0 too, so a cut whose pixel is
                // already down still finds it.
                Color c2 = all[i];
                float dx = c2.r - c.X, dz = c2.b - c.Z;
                float d2 = dx * dx + dz * dz;
                if (d2 >= best) continue;
                best = d2; c.Tex = d.Tex; c.Pixel = i;
            }
        }
        return c.Pixel >= 0;
    }

    private static bool Remove(Cut c)
    {
        // A cut with no map or pixel yet has nothing to remove.
        if (c.Tex == null || c.Pixel < 0) return false;
        Color cur = Get(c.Tex, c.Pixel);
        // Already removed means alpha 0 and green far below the tree's height: with Y = 12, a
        // removed pixel has green -1988, under 12 - 1000 = -988, so it is left alone and false
        // tells the caller no redraw is needed.
        if (cur.a <= 0f && cur.g < c.Y - 1000f) return false;
        // Red and blue stay so Match can still find the pixel by x and z. SetPixel only changes
        // the CPU copy; the caller must Apply the texture before the land shows it.
        c.Tex.SetPixel(c.Pixel % c.Tex.width, c.Pixel / c.Tex.width, new Color(cur.r, c.Y - 2000f, cur.b, 0f));
        return true;
    }

    /// <summary>
    /// The rustling tree object nearest this place, if one stands within reach.
    /// </summary>
    public static GameObject TrunkNear(float x, float z, float reach = 1.6f)
    {
        GameObject best = null;
        // Squared again: the default reach of 1.6 allows up to 2.56.
        float d2 = reach * reach;
        try
        {
            foreach (FoliageRustleSound s in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
            {
                // Only rustling objects whose name begins with Tree count.
                if (s == null || !s.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                Vector3 p = s.transform.position;
                float e2 = (p.x - x) * (p.x - x) + (p.z - z) * (p.z - z);
                if (e2 >= d2) continue;
                d2 = e2; best = s.gameObject;
            }
        }
        catch { }
        // A failure partway through gives the best found so far, or null.
        return best;
    }

    /// <summary>Dev: fells the nearest standing tree the normal way - pixel and stump - for a save to test against.</summary>
    public static string DevFellNear()
    {
        Player me = Player.Local;
        if (me == null) return "no player";
        Vector3 p = me.transform.position;
        GameObject best = null;
        // Within 30 units on the ground; inactive trees, such as hidden trunks, are passed over.
        float bd = 30f * 30f;
        foreach (FoliageRustleSound s in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
        {
            if (s == null || !s.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
            if (!s.gameObject.activeInHierarchy) continue;
            Vector3 q = s.transform.position;
            float d = (q.x - p.x) * (q.x - p.x) + (q.z - p.z) * (q.z - p.z);
            if (d >= bd) continue;
            bd = d; best = s.gameObject;
        }
        if (best == null) return "no tree near";
        // Fell still gives null when no map pixel lies within 2.2 of the trunk.
        Cut c = Fell(best.transform);
        return c != null ? $"felled at {c.X:0.00} {c.Z:0.00}" : "fell failed";
    }

    /// <summary>Dev: whether the map still stands a tree at this point - for checking a pixel restore.</summary>
    public static string DevTreeAt(float x, float z)
    {
        Find();
        // Nearest ignores height, so y of 0 does not matter; only pixels with alpha above 0 count
        // as standing.
        return Nearest(new Vector3(x, 0, z), 0.6f, out _, out _, out _) ? "tree standing" : "no tree";
    }

    /// <summary>Dev: winds you up beside the nearest tree with a trunk, facing it - for seeing and testing a tree close up.</summary>
    public static void DevGoToTree()
    {
        try
        {
            Player me = Player.Local;
            if (me == null) return;
            Vector3 mine = me.transform.position;
            GameObject best = null;
            float bd = 250f * 250f;
            foreach (FoliageRustleSound s in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
            {
                if (s == null || !s.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                Vector3 p = s.transform.position;
                float d = (p.x - mine.x) * (p.x - mine.x) + (p.z - mine.z) * (p.z - mine.z);
                // A squared distance under 4 is a tree within 2 units, which is skipped; the
                // search reaches 250 units.
                if (d < 4f || d >= bd) continue;
                bd = d; best = s.gameObject;
            }
            if (best == null) { Kit.Log?.Msg("Dev: no tree with a trunk nearby."); return; }
            Vector3 tp = best.transform.position;
            // Stand off the side you came from and look at the tree.
            Vector3 away = mine - tp;
            away.y = 0f;
            // Standing right on the trunk leaves no side to come from, so the back direction is
            // used.
            if (away.sqrMagnitude < 0.01f) away = Vector3.back;
            away.Normalize();
            // A little way off the trunk; land on the ground there.
            Vector3 spot = tp + away * 2.1f;
            // A ray from 4 above the spot, through 12 units and past triggers, finds the ground;
            // on a miss the trunk's own height is kept.
            if (Physics.Raycast(spot + Vector3.up * 4f, Vector3.down, out RaycastHit rh, 12f, ~0, QueryTriggerInteraction.Ignore))
                spot = rh.point;
            // Lifted 0.1 above the ground and turned to face the trunk (-away).
            PlayerSingleton<PlayerMovement>.Instance.Teleport(spot + Vector3.up * 0.1f, Quaternion.LookRotation(-away, Vector3.up), true);
            Kit.Log?.Msg($"Dev: standing by the tree at ({tp.x:0.0}, {tp.y:0.0}, {tp.z:0.0}).");
        }
        catch (Exception e) { Kit.Log?.Warning("Dev tree: " + e.Message); }
    }

    /// <summary>
    /// The rustling tree your swing has met, if any - found from the collider it struck rather
    /// than by walking the whole level for it.
    /// </summary>
    public static Transform TrunkOf(Collider col)
    {
        if (col == null) return null;
        Transform t = col.transform;
        // Checks the struck collider's transform and up to three of its parents.
        for (int i = 0; i < 4 && t != null; i++, t = t.parent)
        {
            try { if (t.GetComponent<FoliageRustleSound>() != null) return t; }
            catch { }
            // Without the sound script, the name is the second way to know it.
            if (t.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)
                && t.name.IndexOf("rustle", StringComparison.OrdinalIgnoreCase) >= 0)
                return t;
        }
        return null;
    }

    /// <summary>
    /// Marks a swung tree down: its pixel goes, its trunk goes, and the cut is kept.
    /// The fell itself spawns nothing.
    /// </summary>
    public static Cut Fell(Transform trunk)
    {
        if (trunk == null) return null;
        // Found where the swing landed - near enough, since the trees stand clear of one
        // another rather than on almost top of each other.
        if (!Nearest(trunk.position, 2.2f, out Texture2D tex, out int px, out Vector4 tree)) return null;
        // The cut takes the pixel's values, not the trunk's. When no pixel was found above, the
        // trunk stays up and nothing is recorded.
        Cut c = new()
        {
            X = tree.x, Y = tree.y, Z = tree.z, S = tree.w,
            Tex = tex, Pixel = px, Trunk = trunk.gameObject,
        };
        // Redraws only when a pixel actually changed.
        if (Remove(c)) Apply(c.Tex);
        if (c.Trunk != null) c.Trunk.SetActive(false);
        Cuts.Add(c);
        return c;
    }

    private static void Apply(Texture2D t)
    {
        // Keeps the texture readable, which Find requires and every later GetPixels needs; mipmaps
        // are not rebuilt.
        try { t.Apply(updateMipmaps: false, makeNoLongerReadable: false); }
        catch (Exception e) { Kit.Log?.Warning("Lumberjack: couldn't redraw the trees (" + e.Message + ")."); }
    }

    /// <summary>Puts this tree's stump in, where it was.</summary>
    public static void MakeStump(Cut c)
    {
        // A dug stump or one already standing is skipped, so repeated calls from Update put in one
        // stump.
        if (c == null || !c.Stump || c.StumpGo != null) return;
        // With the Stumps setting off, none is made; a missing setting counts as on.
        if (LumberCore.Stumps != null && !LumberCore.Stumps.Value) return;
        // Size is held to 0.6 to 1.8: a tree of size 2.5 gets a 1.8 stump, one of 0.3 a 0.6 stump.
        c.StumpGo = LumberModels.Stump(new Vector3(c.X, c.Y, c.Z),
            Mathf.Clamp(c.S, 0.6f, 1.8f));
    }

    /// <summary>The cut whose stump this collider is, if it is one - so it can be dug up.</summary>
    public static Cut StumpOf(Collider col)
    {
        if (col == null) return null;
        foreach (Cut c in Cuts)
            if (c.StumpGo != null && col.transform.IsChildOf(c.StumpGo.transform)) return c;
        return null;
    }

    /// <summary>Pulls a stump out for good.</summary>
    public static void DigUp(Cut c)
    {
        if (c == null) return;
        // Save writes this as "0", so the stump stays gone on later visits.
        c.Stump = false;
        if (c.StumpGo != null) UnityEngine.Object.Destroy(c.StumpGo);
        c.StumpGo = null;
    }

    /// <summary>
    /// Every two seconds: a tree the land has redrawn gets its pixel removed again, and a fresh
    /// visit's stumps are put in once the place is there to stand them in.
    /// </summary>
    public static void Update()
    {
        if (!_loaded) return;
        // Unscaled time keeps the two-second beat whatever the time scale.
        float now = Time.unscaledTime;
        if (now < _nextHeal) return;
        _nextHeal = now + 2f;
        string current = CurSave();
        // Both paths must be known; when they differ, the old save's trees stand back up and a map
        // reset is queued.
        if (current.Length > 0 && _savePath.Length > 0 && current != _savePath)
        {
            Clear();
            // Clear turned loading off, so it is set again for this update to carry on.
            _loaded = true;
            _resetPending = true;
            Kit.Log?.Msg("Lumberjack: a different save is loaded, so the last save's felled trees are back.");
        }
        if (current.Length > 0) _savePath = current;

        // On a fresh visit the map list is rebuilt, and that rebuild runs Reset.
        if (_resetPending) Find();
        if (Cuts.Count == 0) return;
        if (!Ready)
        {
            // The place can load after the save - keep trying until it is there.
            if (now >= _nextFind) _nextFind = now + 5f;
            return;
        }
        // Each changed map is applied once after the loop, not once per cut.
        HashSet<int> done = new();
        List<Texture2D> touched = new();
        int regrew = 0, felled = 0;
        foreach (Cut c in Cuts)
        {
            try
            {
                // A cut read from a save has no pixel until it is matched; a tree not found yet is
                // tried again next round.
                if (c.Tex == null || c.Pixel < 0)
                {
                    if (!Match(c)) continue;
                    regrew++;
                }
                if (Remove(c))
                {
                    felled++;
                    if (done.Add(c.Tex.GetInstanceID())) touched.Add(c.Tex);
                }
                // Only a trunk within 1.2 units is taken as this cut's trunk.
                if (c.Trunk == null) c.Trunk = TrunkNear(c.X, c.Z, 1.2f);
                if (c.Trunk != null && c.Trunk.activeSelf) c.Trunk.SetActive(false);
                if (c.Stump && c.StumpGo == null) MakeStump(c);
                // Removes a stump that has been dug up, or whose setting was turned off after it
                // was made.
                if (!c.Stump || (LumberCore.Stumps != null && !LumberCore.Stumps.Value))
                {
                    if (c.StumpGo != null) { UnityEngine.Object.Destroy(c.StumpGo); c.StumpGo = null; }
                }
            }
            catch { }
        }
        foreach (Texture2D t in touched) Apply(t);
        if (regrew > 0 || felled > 0)
            Kit.Log?.Msg($"Lumberjack: {Cuts.Count} felled tree(s) kept down ({felled} redrawn).");
    }

    /// <summary>Fresh visit to a save of yours: the cuts it remembers, stumps and all.</summary>
    public static void Load()
    {
        // No restore here: the pending reset puts the maps back from their snapshots.
        Clear(restore: false);
        _resetPending = true;
        _loaded = true;
        _savePath = CurSave();
        // The first keep-down round comes nine seconds after loading.
        _nextHeal = Time.unscaledTime + 9f;
        // Regrow all trees: forgets this save's cuts once, then switches itself off.
        if (LumberCore.RegrowAll != null && LumberCore.RegrowAll.Value)
        {
            // Turned off and saved at once, so the regrow happens on this one load; the empty
            // string wipes this save's stored cuts.
            LumberCore.RegrowAll.Value = false;
            MelonPreferences.Save();
            FortifyApi.SetData(SaveKey, "");
            Kit.Log?.Msg("Lumberjack: every tree you cut down has grown back (Regrow all trees is off again).");
            return;
        }
        string blob = FortifyApi.GetData(SaveKey);
        if (string.IsNullOrEmpty(blob)) return;
        // Records are split by ';' and fields by ','. "12.50,3.00,-40.25,1.200,0" is a tree at x
        // 12.5 and z -40.25, height 3, size 1.2, whose stump was dug up.
        foreach (string part in blob.Split(';'))
        {
            string[] f = part.Split(',');
            // A record with fewer than four fields is skipped, and so is one whose x will not
            // parse.
            if (f.Length < 4) continue;
            if (!float.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) continue;
            // A y, z or s that fails to parse becomes 0.
            float y; float.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
            float z; float.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);
            float s; float.TryParse(f[3], NumberStyles.Float, CultureInfo.InvariantCulture, out s);
            // With no fifth field, the stump counts as standing.
            Cuts.Add(new Cut { X = x, Y = y, Z = z, S = s, Stump = f.Length < 5 || f[4] != "0" });
        }
        Kit.Log?.Msg($"Lumberjack: {Cuts.Count} tree(s) you cut down in this save.");
    }

    public static void Save()
    {
        // The invariant culture matches Load's parsing, so a locale that writes decimal commas
        // cannot break the fields.
        StringBuilder sb = new();
        foreach (Cut c in Cuts)
        {
            if (sb.Length > 0) sb.Append(';');
            // Positions are rounded to two decimals, size to three.
            sb.Append(c.X.ToString("0.00", CultureInfo.InvariantCulture)).Append(',')
              .Append(c.Y.ToString("0.00", CultureInfo.InvariantCulture)).Append(',')
              .Append(c.Z.ToString("0.00", CultureInfo.InvariantCulture)).Append(',')
              .Append(c.S.ToString("0.000", CultureInfo.InvariantCulture)).Append(',')
              .Append(c.Stump ? "1" : "0");
        }
        // With no cuts, an empty string is stored, which Load reads as none.
        FortifyApi.SetData(SaveKey, sb.ToString());
    }

    /// <summary>Forgets the loaded save's cuts; with restore it stands the felled trees back up.</summary>
    public static void Clear(bool restore = true)
    {
        if (restore)
        {
            List<Texture2D> touched = new();
            foreach (Cut c in Cuts)
            {
                try
                {
                    if (c.Tex != null && c.Pixel >= 0)
                    {
                        Color cur = Get(c.Tex, c.Pixel);
                        // Green back to the height and alpha back to the size undoes Remove; red
                        // and blue were never changed.
                        c.Tex.SetPixel(c.Pixel % c.Tex.width, c.Pixel / c.Tex.width, new Color(cur.r, c.Y, cur.b, c.S));
                        if (!touched.Contains(c.Tex)) touched.Add(c.Tex);
                    }
                    // Hidden trunks are shown again.
                    if (c.Trunk != null) c.Trunk.SetActive(true);
                }
                catch { }
            }
            foreach (Texture2D t in touched) Apply(t);
        }
        // A stump always goes when the list does.
        foreach (Cut c in Cuts) if (c.StumpGo != null) UnityEngine.Object.Destroy(c.StumpGo);
        Cuts.Clear();
        // Emptying the maps list makes the next Find search the place afresh.
        Datas.Clear();
        _loaded = false;
    }
}

/*
 * Keeps felled trees down by editing the instanced trees' position textures. In these textures
 * each tree is one pixel: r and b hold its x and z, g holds its height, and alpha holds a value
 * that is kept as S. Forest finds the readable float textures, picks the standing pixel nearest a
 * hit trunk, sinks it below the ground with alpha zero and hides the trunk object. It records each
 * tree as a Cut that is saved as text, and Update re-applies every Cut every two seconds once Load
 * has run. Logs tracks the log piles made by Pile, and its Update offers the pile in view to be
 * taken into the inventory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.PlayerScripts;
using S2_LJ.WoodKit;
using UnityEngine;
using FybCommon = S2_LJ.FybCommon;

namespace LumberjackMod;

// ---------------------------------------------------------------------------
//  The forest: felled trees are wound down in the instanced trees' position
//  data, their trunks are hidden, a stump is left where they stood, and the
//  list is kept in the save so they stay down.
// ---------------------------------------------------------------------------

internal static class Forest
{
    // The felled trees.
    private static readonly List<Cut> Cuts = [];
    /// <summary>
    /// X, Y, Z and S are the pixel's r, g, b and a at the moment of felling. Tex and Pixel locate
    /// the pixel, but a Cut read from the save has only the coordinates until Match finds its pixel
    /// again.
    /// </summary>
    internal sealed class Cut
    {
        public float X, Y, Z, S;
        public Texture2D Tex;
        public GameObject Trunk, StumpGo;
        public bool Stump = true;   // a stump is left where the tree stood
        /// <summary>
        /// The value -1 means the Cut is not yet tied to a texture pixel, and Update keeps calling
        /// Match until it is.
        /// </summary>
        public int Pixel = -1;
    }

    public static int Count => Cuts.Count;

    /// <summary>
    /// _nextHeal limits Update's work to one pass every two seconds of unscaled time.
    /// </summary>
    private static float _nextHeal, _nextFind;
    /// <summary>
    /// Load sets this flag and Clear resets it; Update does nothing while it is false.
    /// </summary>
    private static bool _loaded;
    private const string SaveKey = "Felled";
    /// <summary>
    /// Holds one entry per distinct position texture, however many instance objects share that
    /// texture.
    /// </summary>
    private static readonly List<Data> Datas = [];
    private sealed class Data
    {
        public Texture2D Tex; public int Count;
        public Mesh Mesh; public Material Mat; public Vector3 Offset;
    }

    /// <summary>
    /// Reading this property runs Find, which can rebuild the cache.
    /// </summary>
    public static bool Ready { get { Find(); return Datas.Count > 0; } }
    private static void Find()
    {
        // The cache is reused while every texture is still alive. A destroyed texture compares
        // equal to null in Unity, and that forces a rescan.
        if (Datas.Count > 0 && Datas.TrueForAll(d => d.Tex != null)) return;
        Datas.Clear();

        try
        {
            InstancingManager instancer = UnityEngine.Object.FindObjectOfType<InstancingManager>();
            var objects = instancer != null ? instancer.BackedInstanceObjects : null;
            for (int i = 0; objects != null && i < objects.Count; i++)
            {
                var o = objects[i];
                if (o == null || (o.Id ?? "").IndexOf("tree", StringComparison.OrdinalIgnoreCase) < 0) continue;
                Texture2D t = o.PositionData;
                // GetPixels and SetPixel need a CPU-readable copy, and only float channels can
                // hold world coordinates.
                if (t == null || !t.isReadable || t.format != TextureFormat.RGBAFloat) continue;
                Data d = Datas.Find(x => x.Tex == t);
                if (d != null)
                {
                    // Several objects can share one texture. The mesh and material come from the
                    // object whose LOD range starts at zero, if there is one.
                    if (o.MinMaxLodDistance.x == 0 && o.Mesh != null)
                    { d.Mesh = o.Mesh; d.Mat = o.Material; d.Offset = o.PositionOffset; }
                    continue;
                }
                // Count is capped at the pixel count, so the scan loops never index past the
                // texture.
                Datas.Add(new Data { Tex = t, Count = Math.Min(o.InstanceCount, t.width * t.height), Mesh = o.Mesh, Mat = o.Material, Offset = o.PositionOffset });
            }
        }
        catch (Exception e) { Kit.Log?.Warning("Lumberjack: couldn't read the trees (" + e.Message + ")."); }
    }

    // The mesh, the material, and the position offset for a tree on this texture.
    public static (Mesh, Material, Vector3) Look(Texture2D tex)
    {
        foreach (Data d in Datas) if (d.Tex == tex) return (d.Mesh, d.Mat, d.Offset);
        return (null, null, Vector3.zero);
    }

    /// <summary>
    /// Pixel indices run row by row. For example, with a width of 64, index 130 maps to (2, 2).
    /// </summary>
    private static Color Get(Texture2D t, int i) =>
        t.GetPixel(i % t.width, i / t.width);

    // The pixel of the standing tree whose column (r and b) is closest to the point.
    public static bool Nearest(Vector3 p, float reach, out Texture2D tex, out int pixel, out Vector4 tree)
    {
        tex = null; pixel = -1; tree = default;
        Find();
        // Squared distances in x and z are compared, so reach 2.2 becomes 4.84. Only pixels closer
        // than reach can win.
        float best = reach * reach;
        foreach (Data d in Datas)
        {
            if (d.Tex == null) continue;
            // GetPixels copies the whole texture once per scan. A texture that throws is skipped.
            Color[] px; try { px = d.Tex.GetPixels(); } catch { continue; }
            int n = Math.Min(d.Count, px.Length);
            for (int i = 0; i < n; i++)
            {
                Color c = px[i];
                // A pixel with alpha at or below zero is already felled, because Remove zeroes it.
                if (c.a <= 0) continue;
                float dx = c.r - p.x, dz = c.b - p.z;
                float dist = dx * dx + dz * dz;
                if (dist >= best) continue;
                best = dist; tex = d.Tex; pixel = i; tree = new Vector4(c.r, c.g, c.b, c.a);
            }
        }
        return pixel >= 0;
    }

    // Finds the pixel of a saved cut again by its place.
    private static bool Match(Cut c)
    {
        Find();
        // A pixel must lie within 0.5 units (0.25 squared). Felled pixels still count here, since
        // Remove keeps their r and b.
        float best = 0.25f;
        foreach (Data d in Datas)
        {
            if (d.Tex == null) continue;
            Color[] px; try { px = d.Tex.GetPixels(); } catch { continue; }
            int n = Math.Min(d.Count, px.Length);
            for (int i = 0; i < n; i++)
            {
                Color t = px[i];
                float dx = t.r - c.X, dz = t.b - c.Z;
                float dist = dx * dx + dz * dz;
                if (dist >= best) continue;
                best = dist; c.Tex = d.Tex; c.Pixel = i;
            }
        }
        return c.Pixel >= 0;
    }

    // Winds the cut's pixel down under the ground; false if it is down already.
    private static bool Remove(Cut c)
    {
        if (c.Tex == null || c.Pixel < 0) return false;
        Color t = Get(c.Tex, c.Pixel);
        // The pixel is treated as already down when alpha is zero and g lies more than 1000 below
        // the recorded height.
        if (t.a <= 0 && t.g < c.Y - 1000) return false;
        // The pixel's r and b are kept so Match can still find it. The change stays on the CPU
        // copy until the caller runs Apply.
        c.Tex.SetPixel(c.Pixel % c.Tex.width, c.Pixel / c.Tex.width, new Color(t.r, c.Y - 2000, t.b, 0));
        return true;
    }

    // The tree trunk object nearest the spot (x, z), within reach.
    public static GameObject TrunkNear(float x, float z, float reach = 1.6f)
    {
        GameObject best = null;
        float bestDist = reach * reach;
        try
        {
            // Trunks are FoliageRustleSound objects whose names start with "Tree". An exception
            // ends the search with the best trunk found so far.
            foreach (FoliageRustleSound rustle in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
            {
                if (rustle == null || !rustle.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                Vector3 p = rustle.transform.position;
                float dist = (p.x - x) * (p.x - x) + (p.z - z) * (p.z - z);
                if (dist >= bestDist) continue;
                bestDist = dist; best = rustle.gameObject;
            }
        }
        catch { }
        return best;
    }

    // Dev: teleports the player beside the nearest tree with a trunk.
    public static void DevGoToTree()
    {
        try
        {
            Player local = Player.Local;
            if (local == null) return;
            Vector3 me = local.transform.position;
            GameObject trunk = null;
            float bestDist = 250f * 250f;
            foreach (FoliageRustleSound rustle in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
            {
                if (rustle == null || !rustle.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                Vector3 p = rustle.transform.position;
                float dist = (p.x - me.x) * (p.x - me.x) + (p.z - me.z) * (p.z - me.z);
                // The search covers a 250-unit radius. A trunk within 2 units (4 squared) is
                // skipped, so a tree the player is standing at is not chosen.
                if (dist < 4f || dist >= bestDist) continue;
                bestDist = dist; trunk = rustle.gameObject;
            }
            if (trunk == null) { Kit.Log?.Msg("Dev: no tree with a trunk nearby."); return; }

            Vector3 tp = trunk.transform.position;
            // The player is placed 2.1 units from the trunk on their own side. If the player
            // stands right at the trunk, Vector3.back is used instead.
            Vector3 away = me - tp; away.y = 0;
            if (away.sqrMagnitude < 0.01f) away = Vector3.back;
            away.Normalize();
            Vector3 spot = tp + away * 2.1f;
            // A ray cast down from 4 units above the spot puts the player on the ground when it
            // hits within 12 units.
            if (Physics.Raycast(spot + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 12f, -1, QueryTriggerInteraction.Ignore))
                spot = hit.point;
            Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance
                .Teleport(spot + Vector3.up * 0.1f, Quaternion.LookRotation(-away, Vector3.up), true);
            Kit.Log?.Msg($"Dev: standing by the tree at ({tp.x:0.0}, {tp.y:0.0}, {tp.z:0.0}).");
        }
        catch (Exception ex) { Kit.Log?.Warning("Dev tree: " + ex.Message); }
    }

    // The trunk behind a hit, or null: the collider or one of its parents.
    public static Transform TrunkOf(Collider col)
    {
        if (col == null) return null;
        Transform t = col.transform;
        // The search checks the collider's own transform and at most three parents.
        for (int i = 0; i < 4 && t != null; i++, t = t.parent)
        {
            try
            {
                if (t.GetComponent<FoliageRustleSound>() != null) return t;
            }
            catch { }
            // A name match needs both "Tree" at the start and "rustle" anywhere in the name.
            if (t.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)
                && t.name.IndexOf("rustle", StringComparison.OrdinalIgnoreCase) >= 0) return t;
        }
        return null;
    }

    // Fells the tree whose trunk was hit: its pixel is wound down and its trunk hidden.
    public static Cut Fell(Transform trunk)
    {
        if (trunk == null) return null;
        // The search looks for a standing pixel within 2.2 units of the trunk. With none found,
        // nothing is recorded and null is returned.
        if (!Nearest(trunk.position, 2.2f, out Texture2D tex, out int pixel, out Vector4 tree)) return null;
        Cut c = new()
        {
            X = tree.x, Y = tree.y, Z = tree.z, S = tree.w,
            Tex = tex, Pixel = pixel, Trunk = trunk.gameObject,
        };
        // Fell does not make the stump; MakeStump or the next Update pass does that.
        if (Remove(c)) Apply(c.Tex);
        if (c.Trunk != null) c.Trunk.SetActive(false);
        Cuts.Add(c);
        return c;
    }

    private static void Apply(Texture2D t)
    {
        // The upload skips mipmaps and keeps the texture readable, which later GetPixel and
        // SetPixel calls need.
        try { t.Apply(false, false); }
        catch (Exception ex) { Kit.Log?.Warning("Lumberjack: couldn't redraw the trees (" + ex.Message + ")."); }
    }

    // The stump where the tree stood, unless stumps are turned off.
    public static void MakeStump(Cut c)
    {
        if (c == null || !c.Stump || c.StumpGo != null) return;
        var ride = LumberCore.Stumps;
        // A missing Stumps setting counts as on.
        if (ride != null && !ride.Value) return;
        // The stump's scale comes from S clamped to 0.6–1.8, so S = 2.5 gives a scale of 1.8.
        c.StumpGo = LumberModels.Stump(new Vector3(c.X, c.Y, c.Z), Mathf.Clamp(c.S, 0.6f, 1.8f));
    }

    // The cut whose stump was hit, or null.
    public static Cut StumpOf(Collider col)
    {
        if (col == null) return null;
        foreach (Cut c in Cuts)
            if (c.StumpGo != null && col.transform.IsChildOf(c.StumpGo.transform)) return c;
        return null;
    }

    public static void DigUp(Cut c)
    {
        if (c == null) return;
        // Stump = false is saved as "0", so the stump stays gone after a reload.
        c.Stump = false;
        if (c.StumpGo != null) UnityEngine.Object.Destroy(c.StumpGo);
        c.StumpGo = null;
    }

    // Every two seconds: keeps the felled trees down, their trunks hidden and their stumps in place.
    public static void Update()
    {
        if (!_loaded) return;
        float now = Time.unscaledTime;
        if (now < _nextHeal) return;
        _nextHeal = now + 2f;
        if (Cuts.Count == 0) return;
        // While no textures are found, the cuts simply wait for a later pass.
        if (!Ready)
        {
            if (now >= _nextFind) _nextFind = now + 5f;
            return;
        }

        // Each texture is uploaded once per pass, however many cuts it holds.
        HashSet<int> done = [];
        List<Texture2D> texDirty = [];
        int found = 0, drawn = 0;
        foreach (Cut c in Cuts)
        {
            try
            {
                // A cut with no pixel yet (loaded from the save) is matched again every pass until it is found.
                if (c.Tex == null || c.Pixel < 0)
                {
                    if (!Match(c)) continue;
                    found++;
                }
                if (Remove(c))
                {
                    drawn++;
                    if (done.Add(c.Tex.GetInstanceID())) texDirty.Add(c.Tex);
                }
                // Loaded cuts have no trunk, so a trunk within 1.2 units is looked up and hidden.
                if (c.Trunk == null) c.Trunk = TrunkNear(c.X, c.Z, 1.2f);
                if (c.Trunk != null && c.Trunk.activeSelf) c.Trunk.SetActive(false);

                if (c.Stump && c.StumpGo == null) MakeStump(c);
                // The stump object is destroyed once it has been dug up or the Stumps setting is
                // off.
                if (!(c.Stump && (LumberCore.Stumps == null || LumberCore.Stumps.Value)) && c.StumpGo != null)
                {
                    UnityEngine.Object.Destroy(c.StumpGo);
                    c.StumpGo = null;
                }
            }
            catch { }
        }

        foreach (Texture2D st in texDirty) Apply(st);

        if (found > 0 || drawn > 0)
            Kit.Log?.Msg($"Lumberjack: {Cuts.Count} felled tree(s) kept down ({drawn} redrawn).");
    }

    // Reads the felled trees of this save, or lets them all grow back when "Regrow all trees" is on
    // (it is turned off again and saved at once).
    public static void Load()
    {
        // The previous list is dropped without writing the old pixels back.
        Clear(false);
        _loaded = true;
        // The first keep-down pass waits 9 seconds after loading.
        _nextHeal = Time.unscaledTime + 9f;
        if (LumberCore.RegrowAll != null && LumberCore.RegrowAll.Value)
        {
            LumberCore.RegrowAll.Value = false;
            MelonLoader.MelonPreferences.Save();
            FybCommon.FortifyApi.SetData(SaveKey, "");
            Kit.Log?.Msg("Lumberjack: every tree you cut down has grown back (Regrow all trees is off again).");
            return;
        }
        string saved = FybCommon.FortifyApi.GetData(SaveKey);
        if (string.IsNullOrEmpty(saved)) return;
        // Entries have the form "x,y,z,s,stump" and are separated by semicolons. An entry with
        // fewer than four fields or an unreadable x is skipped, and y, z or s that fail to parse
        // become 0.
        foreach (string one in saved.Split(';'))
        {
            string[] f = one.Split(',');
            if (f.Length < 4) continue;
            if (!float.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) continue;
            float.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
            float.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z);
            float.TryParse(f[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float s);
            Cuts.Add(new Cut { X = x, Y = y, Z = z, S = s,
                Stump = f.Length < 5 || f[4] != "0" });
        }
        Kit.Log?.Msg($"Lumberjack: {Cuts.Count} tree(s) you cut down in this save.");
    }

    // Write the list out.
    public static void Save()
    {
        StringBuilder sb = new();
        // For example, a cut at (12.5, 3, -40.25) with S 1.2 and no stump is written as
        // "12.50,3.00,-40.25,1.200,0".
        foreach (Cut c in Cuts)
        {
            if (sb.Length > 0) sb.Append(';');
            sb.Append(c.X.ToString("0.00", CultureInfo.InvariantCulture)).Append(',');
            sb.Append(c.Y.ToString("0.00", CultureInfo.InvariantCulture)).Append(',');
            sb.Append(c.Z.ToString("0.00", CultureInfo.InvariantCulture)).Append(',');
            sb.Append(c.S.ToString("0.000", CultureInfo.InvariantCulture)).Append(',');
            sb.Append(c.Stump ? "1" : "0");
        }
        FybCommon.FortifyApi.SetData(SaveKey, sb.ToString());
    }

    // Forgets the felled trees; with restore, their pixels and trunks are put back first.
    public static void Clear(bool restore = true)
    {
        if (restore)
        {
            List<Texture2D> dirty = [];
            foreach (Cut c in Cuts)
                try
                {
                    if (c.Tex != null && c.Pixel >= 0)
                    {
                        Color t = Get(c.Tex, c.Pixel);
                        // Restoring writes the height back to Y and alpha back to S, which makes
                        // the pixel count as standing again.
                        c.Tex.SetPixel(c.Pixel % c.Tex.width, c.Pixel / c.Tex.width, new Color(t.r, c.Y, t.b, c.S));
                        if (!dirty.Contains(c.Tex)) dirty.Add(c.Tex);
                    }
                    if (c.Trunk != null) c.Trunk.SetActive(true);
                }
                catch { }
            foreach (Texture2D t in dirty) Apply(t);
        }
        // Stump objects are destroyed even when restore is false.
        foreach (Cut c in Cuts)
            if (c.StumpGo != null) UnityEngine.Object.Destroy(c.StumpGo);
        Cuts.Clear();
        // Clearing Datas makes the next Find scan the textures again.
        Datas.Clear();
        _loaded = false;
    }
}

// ---------------------------------------------------------------------------
//  A cut tree leaves a pile of pine logs where it stood: press the use key
//  while looking at it and the logs go into the inventory, to be sold at the
//  Pawn Shop.
// ---------------------------------------------------------------------------

internal static class Logs
{
    private static readonly List<PileOf> Piles = [];
    /// <summary>
    /// Left is the number of logs still in the pile.
    /// </summary>
    private sealed class PileOf { public GameObject Go; public int Left; }

    public const string LogId = "lj_log";

    // A pile of logs on the ground where the tree stood, more logs for a taller tree.
    public static void Pile(Vector3 at, Vector3 along, float treeHeight)
    {
        try
        {
            // A ray from 2.5 units above, reaching 6 units down, sets the pile on the ground.
            if (Physics.Raycast(at + Vector3.up * 2.5f, Vector3.down, out RaycastHit hit, 6f, -1, QueryTriggerInteraction.Ignore))
                at = hit.point;
            // The yaw is measured in the x–z plane. Along +x it gives 0 degrees, and along +z it
            // gives -90.
            float yaw = Mathf.Atan2(-along.z, along.x) * Mathf.Rad2Deg;
            var go = LumberModels.LogPile(at, yaw);
            // The log count is the tree height divided by 2.2, rounded and clamped to 3–8. Height
            // 11 gives 5, height 4 gives 3, and height 30 gives 8.
            Piles.Add(new PileOf { Go = go, Left = Mathf.Clamp(Mathf.RoundToInt(treeHeight / 2.2f), 3, 8) });
        }
        catch (Exception ex) { Kit.Log?.Warning("Lumberjack: the log pile (" + ex.Message + ")."); }
    }

    public static string Hint;
    private static bool _told;
    public static void Update()
    {
        // The hint is cleared every call and set only while a pile is in view.
        Hint = null;
        if (Piles.Count == 0) return;
        var cam = Placement.GetCamera();
        if (cam == null || Player.Local == null) return;
        PileOf best = null; float bestDist = 3.2f;   
        // The loop runs backwards so that RemoveAt does not skip entries when destroyed piles are
        // pruned.
        for (int i = Piles.Count - 1; i >= 0; i--)
        {
            var p = Piles[i];
            if (p.Go == null) { Piles.RemoveAt(i); continue; }   
            Vector3 to = (p.Go.transform.position + Vector3.up * 0.3f) - cam.transform.position;
            float dist = to.magnitude;
            // A pile must be within 3.2 units and lie within about 44 degrees of view, since the
            // dot product must reach 0.72. The Max call keeps the division away from zero.
            if (dist > bestDist || Vector3.Dot(cam.transform.forward, to / Mathf.Max(dist, 0.01f)) < 0.72f) continue;
            best = p; bestDist = dist;
        }
        if (best == null) return;
        Hint = $"[{FybCommon.FortifyApi.UseKey}] Take the logs ({best.Left})";
        if (FybCommon.FortifyApi.KeyDown(FybCommon.FortifyApi.UseKey)) Take(best);
    }

    // What went into the pack, out of the pile's count.
    private static void Take(PileOf p)
    {
        int got = Give(p.Left);
        // When nothing fits, the pile is left untouched.
        if (got <= 0) { Chop.Say("No room in your pockets for the logs.", 3f); return; }
        p.Left -= got;
        try { LumberSound.Dig(p.Go.transform.position); } catch { }
        // A partly taken pile stays in place with the logs that remain.
        if (p.Left <= 0) { UnityEngine.Object.Destroy(p.Go); Piles.Remove(p); }
        Chop.Say(p.Left > 0 ? $"{got} Pine Logs. No room for the other {p.Left}." : $"{got} Pine Logs.", 3f);
        // The static flag means the notification is shown once per session.
        if (!_told)
        {
            _told = true;
            FybCommon.FortifyApi.Notify("Lumberjack", "Pine Logs: sell them at the Pawn Shop (haggle for a good price), or stack them at your place as firewood.");
        }
    }

    // Puts up to the count into the pack; the amount that fitted.
    private static int Give(int n)
    {
        try
        {
            var inv = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance;
            var def = Il2CppScheduleOne.Registry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>(LogId);
            if (inv == null || def == null) return 0;
            // The full count is tried first, then one fewer each time until a single stack fits.
            // With 5 logs where only 3 fit, 3 are added and 3 is returned.
            for (int camp = n; camp > 0; camp--)
            {
                var one = def.GetDefaultInstance(camp);
                if (one != null && inv.CanItemFitInInventory(one, camp)) { inv.AddItemToInventory(one); return camp; }
            }
        }
        catch (Exception ex) { Kit.Log?.Warning("Lumberjack: giving logs (" + ex.Message + ")."); }
        return 0;
    }

    // Removes every log pile.
    public static void Clear()
    {
        foreach (var p in Piles) if (p.Go != null) UnityEngine.Object.Destroy(p.Go);
        Piles.Clear();
        // Clearing Hint hides the prompt at once.
        Hint = null;
    }

    public static void DevPawnCheck()
    {
        try
        {
            var shop = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.UI.PawnShopInterface>.Instance;
            var def = Il2CppScheduleOne.Registry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>(LogId);
            var one = def != null ? def.GetDefaultInstance(10) : null;
            if (shop == null || one == null) { Kit.Log?.Msg($"Lumberjack: pawn check: shop {shop != null}, log {one != null}."); return; }
            var slots = shop.PawnSlots;
            // The check passes a stack of ten logs through the hard filters of the first pawn slot
            // only.
            bool takes = slots != null && slots.Length > 0 && slots[0].DoesItemMatchHardFilters(one);
            Kit.Log?.Msg($"Lumberjack: the Pawn Shop {(takes ? "takes" : "won't take")} Pine Logs; ten are worth about ${shop.GetItemValue(one):0} to it.");
        }
        catch (Exception ex) { Kit.Log?.Warning("Lumberjack: pawn check (" + ex.Message + ")."); }
    }
}

/*
 * Builds the mod's GameObjects from embedded glTF models and gives each a box collider sized to
 * the model, placed either on the holder or on a child. Load converts each material's colour once,
 * tracked by instance id, so a material shared by several models is not converted again. Stump and
 * LogPile build their source model on first use, keep it hidden across scene loads, and return
 * active copies placed in the world. AxeIcon copies the axe's catalog template instead of loading
 * a file, and Chips spawns short-lived physics splinters.
 */
using System.Collections.Generic;
using UnityEngine;
using S2_LJ.WoodKit;

namespace LumberjackMod;

internal static class LumberModels
{
    /// <summary>
    /// Instance ids of materials already converted. HashSet.Add returns false for a repeat, which
    /// stops a second gamma conversion from brightening a shared material again.
    /// </summary>
    static readonly HashSet<int> Fixed = new HashSet<int>();
    static GameObject _stump;
    static Material _chip;

    // Loads an embedded model under a new holder and converts each of its materials' colours once.
    public static GameObject Load(string name, string file)
    {
        var holder = new GameObject(name);
        var model = GltfLoader.LoadEmbedded(file, holder.transform);
        model.name = "Model";
        foreach (var rend in holder.GetComponentsInChildren<Renderer>(true))
            foreach (var m in rend.sharedMaterials)
                if (m != null && Fixed.Add(m.GetInstanceID()))
                {
                    // Color.gamma turns a linear value into gamma space, so 0.5 becomes about
                    // 0.73.
                    m.color = m.color.gamma;
                    // Shaders that read _BaseColor instead of the main colour get the converted
                    // value too.
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", m.color);
                }
        return holder;
    }

    // ---- The Felling Axe: the model plus a hit box along the handle.
    public static GameObject Axe()
    {
        var holder = Load("lj_Axe", "LJ_Axe.glb");
        var hit = new GameObject("LJ_Hit");
        hit.transform.SetParent(holder.transform, false);
        // Centred 0.38 ahead with a depth of 0.8, the box runs from about -0.02 to 0.78 along z,
        // which covers the handle.
        hit.transform.localPosition = new Vector3(0.02f, 0.02f, 0.38f);
        var box = hit.AddComponent<BoxCollider>();
        box.size = new Vector3(0.20f, 0.06f, 0.8f);
        return holder;
    }

    // A store icon pose: the axe leans at 40 degrees.
    public static GameObject AxeIcon()
    {
        var src = Catalog.Get(LumberCore.AxeId)?.Template;
        // Returns null until Catalog.BuildTemplates has given the axe a template.
        if (src == null) return null;
        var holder = new GameObject("lj_AxeIcon");
        var mdl = UnityEngine.Object.Instantiate(src, holder.transform, false);
        mdl.SetActive(true);
        // Colliders are removed from the icon copy so the axe's hit box is not carried into the
        // icon.
        foreach (var col in mdl.GetComponentsInChildren<Collider>(true))
            UnityEngine.Object.Destroy(col);
        // The right-hand rotation applies first: the model is tipped -90 degrees about x, then
        // leaned -40 degrees about z.
        mdl.transform.localRotation = Quaternion.Euler(0f, 0f, -40f) * Quaternion.Euler(-90f, 0f, 0f);
        mdl.transform.localPosition = new Vector3(-0.15f, -0.25f, 0f);
        mdl.transform.localScale = new Vector3(1.6f, 1f, 1.6f);
        return holder;
    }

    // ---- The Chainsaw: the model plus a hit box along the bar.
    public static GameObject Chainsaw()
    {
        var holder = Load("lj_Chainsaw", "LJ_Chainsaw.glb");
        var hit = new GameObject("LJ_Hit");
        hit.transform.SetParent(holder.transform, false);
        hit.transform.localPosition = new Vector3(0f, 0.10f, 0.30f);
        var box = hit.AddComponent<BoxCollider>();
        // Centred at z 0.30 with a depth of 0.85, the box spans about -0.13 to 0.73 along the bar.
        box.size = new Vector3(0.16f, 0.22f, 0.85f);
        return holder;
    }

    // ---- The log: one collider.
    public static GameObject Log()
    {
        var holder = Load("lj_Log", "LJ_Log.glb");
        // The log's collider sits on the holder itself. Centred at 0.135 with a height of 0.29, it
        // spans -0.01 to 0.28.
        var box = holder.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.135f, 0f);
        box.size = new Vector3(1.12f, 0.29f, 0.3f);
        return holder;
    }

    // ---- A pile of logs, with one hit box.
    private static GameObject _pile;
    public static GameObject LogPile(Vector3 at, float yaw)
    {
        // Unity's null check is also true for a source that has been destroyed, and in that case
        // the source is loaded again.
        if (_pile == null)
        {
            _pile = Load("lj_LogPileSrc", "LJ_LogPile.glb");
            _pile.SetActive(false);
            // The source is kept inactive and across scene loads, so later calls copy it instead
            // of loading the file again.
            UnityEngine.Object.DontDestroyOnLoad(_pile);
        }
        var holder = UnityEngine.Object.Instantiate(_pile);
        holder.name = "lj_LogPile";
        holder.SetActive(true);
        holder.transform.position = at;
        holder.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        // The hit box is added to each copy after it is instantiated, so the cached source has
        // none. Here the box spans 0 to 0.52 in height.
        var hit = new GameObject("LJ_PileHit");
        hit.transform.SetParent(holder.transform, false);
        hit.transform.localPosition = new Vector3(0f, 0.26f, 0f);
        var box = hit.AddComponent<BoxCollider>();
        box.size = new Vector3(1.3f, 0.52f, 0.95f);
        return holder;
    }

    public static GameObject Stump(Vector3 at, float size)
    {
        if (_stump == null)
        {
            _stump = Load("lj_StumpSrc", "LJ_Stump.glb");
            _stump.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_stump);
        }
        var holder = UnityEngine.Object.Instantiate(_stump);
        holder.name = "lj_Stump";
        holder.SetActive(true);
        holder.transform.position = at + Vector3.down * 0.05f;
        // The yaw comes from the position, so the same spot always gets the same turn: at x 10, z
        // 20 it is (370 + 220) % 360 = 230 degrees.
        holder.transform.rotation = Quaternion.Euler(0, (at.x * 37f + at.z * 11f) % 360f, 0);
        // Scaling the holder also scales the child hit box, so its 0.62 footprint becomes 0.62
        // times size.
        holder.transform.localScale = Vector3.one * size;
        var hit = new GameObject("LJ_StumpHit");
        hit.transform.SetParent(holder.transform, false);
        hit.transform.localPosition = new Vector3(0f, 0.17f, 0f);
        var box = hit.AddComponent<BoxCollider>();
        box.size = new Vector3(0.62f, 0.34f, 0.62f);
        return holder;
    }

    // Tiny wood splinters that fly off the cut; they vanish after a few seconds.
    public static void Chips(Vector3 at, Vector3 away, int n)
    {
        // If anything throws, the catch ends the loop, and chips already spawned stay until their
        // timed destroy.
        try
        {
            // The chip material is made once and shared by every chip.
            if (_chip == null) _chip = Models.Mat("lj_chip", new Color(0.86f, 0.70f, 0.46f), 0f, 0.15f);
            for (var i = 0; i < n; i++)
            {
                var p = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // Layer 2 is Unity's built-in Ignore Raycast layer, so chips don't get in the way
                // of raycasts.
                p.name = "lj_Chip"; p.layer = 2;
                p.GetComponent<Renderer>().sharedMaterial = _chip;
                p.transform.position = at + UnityEngine.Random.insideUnitSphere * 0.05f;
                p.transform.localScale = new Vector3(UnityEngine.Random.Range(0.02f, 0.045f), UnityEngine.Random.Range(0.006f, 0.012f), UnityEngine.Random.Range(0.015f, 0.03f));
                p.transform.rotation = UnityEngine.Random.rotation;
                var rb = p.AddComponent<Rigidbody>();
                rb.mass = 0.01f;
                // Each chip flies along away at 1.2 to 2.8, plus 1 to 2.5 upward, plus up to 0.8
                // of random scatter.
                rb.velocity = away * UnityEngine.Random.Range(1.2f, 2.8f) + Vector3.up * UnityEngine.Random.Range(1f, 2.5f) + UnityEngine.Random.insideUnitSphere * 0.8f;
                rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 20f;
                // Each chip is destroyed after a random 2.5 to 4 seconds.
                UnityEngine.Object.Destroy(p, UnityEngine.Random.Range(2.5f, 4f));
            }
        }
        catch { }
    }
}

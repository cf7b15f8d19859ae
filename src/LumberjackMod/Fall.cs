using System.Collections.Generic;
using UnityEngine;

namespace LumberjackMod
{
    /// <summary>
    /// A tree that's been cut over tips away with a crack, hits the ground, and is logs by the time it's stopped.
    /// It's the game's own tree model where that can be had, otherwise a plain stand-in.
    /// </summary>
    internal static class Fall
    {
        sealed class Falling
        {
            public GameObject Root;
            public Transform Model;     // the part that's actually the tree, under the standing spot
            public Vector3 ModelAt;
            public float Under;         // how far to let it sink so its stump is the bit that stays in the ground
            public Vector3 Base, Axis, Away;
            public float Start, Height;
            public Forest.Cut Cut;
            public bool Landed, Piled;
        }

        static readonly List<Falling> All = new List<Falling>();

        // How long each part of it takes - the drop is the slowest bit to watch.
        const float DropTime = 2.6f;    // from standing to flat out; it starts slowly, then goes
        const float LieTime = 2.2f;     // and lies there a moment before it's turned to logs
        const float SinkTime = 2.0f;    // after which it shrinks back into the ground

        static Material[] _treeMats;
        static Mesh _treeMesh;

        public static void Begin(Forest.Cut c, Vector3 from)
        {
            if (c == null) return;
            Vector3 ground = new Vector3(c.X, c.Y, c.Z);
            Vector3 away = new Vector3(c.X - from.x, 0, c.Z - from.z);
            if (away.sqrMagnitude < 0.0001f) away = Vector3.forward;
            away.Normalize();

            var root = new GameObject("lj_Falling");
            root.transform.position = ground;
            float height = 9f * Mathf.Max(0.3f, c.S);
            // What has to sit on the ground: its origin plus the offset Forest.Look gives for it.
            Transform model = null;
            Vector3 modelAt = Vector3.zero;
            float under = 0f;
            try
            {
                var (mesh, mat, offset) = Forest.Look(c.Tex);
                if (mesh != null)
                {
                    var go = new GameObject("Tree");
                    go.transform.SetParent(root.transform, false);
                    go.transform.localPosition = offset * c.S;
                    go.transform.localScale = Vector3.one * c.S;
                    var mf = go.AddComponent<MeshFilter>();
                    mf.sharedMesh = mesh;
                    go.AddComponent<MeshRenderer>().sharedMaterials = MatsFor(mesh, mat);
                    height = Mathf.Max(2f, mesh.bounds.max.y * c.S);
                    model = go.transform;
                    modelAt = go.transform.localPosition;
                    // How far this mesh reaches below the ground point.
                    under = Mathf.Clamp(-(mesh.bounds.min.y + offset.y) * c.S, 0f, 6f);
                }
                else
                {
                    // No tree mesh to borrow the look from, so a plain one stands in.
                    Simple(root.transform, c.S);
                }
            }
            catch (System.Exception e)
            {
                if (!_told) { _told = true; S2_LJ.WoodKit.Kit.Log?.Warning("Lumberjack: drawing a plain tree for the fall (" + e.Message + ")."); }
                foreach (Transform leftover in root.transform) Object.Destroy(leftover.gameObject);
                Simple(root.transform, c.S);
            }

            All.Add(new Falling
            {
                Root = root, Model = model, ModelAt = modelAt, Under = under,
                Base = ground, Away = away, Axis = Vector3.Cross(Vector3.up, away),
                Start = Time.time, Height = height, Cut = c
            });

            LumberSound.Crack(ground + Vector3.up * 1.5f);
        }

        // The real tree's own material, so a falling tree is the thing you just cut rather than a brown stick. Built
        // once and kept: the same mesh is always the same look.
        static Material[] MatsFor(Mesh mesh, Material src)
        {
            if (_treeMats != null && _treeMesh == mesh) return _treeMats;

            int subs = Mathf.Max(1, mesh.subMeshCount);
            Texture tex = null;
            Color fallback = new Color(0.26f, 0.36f, 0.2f);
            string how = "none";

            if (src != null)
            {
                try
                {
                    // The base colour sits in whichever texture the shader calls base, main, albedo, diffuse or
                    // color; the first pass looks for those, the second takes any texture that isn't a mask or noise.
                    var names = src.GetTexturePropertyNames();
                    string pick = null;
                    for (int pass = 0; pass < 2 && tex == null; pass++)
                    {
                        for (int i = 0; i < names.Length && tex == null; i++)
                        {
                            string n = names[i] ?? "";
                            string low = n.ToLowerInvariant();
                            if (low.Contains("position") || low.Contains("rotation") || low.Contains("normal")
                                || low.Contains("data") || low.Contains("noise") || low.Contains("wind")) continue;
                            if (pass == 0 && !(low.Contains("base") || low.Contains("main") || low.Contains("albedo")
                                || low.Contains("diffuse") || low.Contains("color"))) continue;
                            var t = src.GetTexture(n);
                            if (t != null) { tex = t; pick = n; }
                        }
                    }

                    how = "shader " + src.shader?.name + ", texture " + (pick ?? "none");
                    if (src.HasProperty("_BaseColor")) fallback = src.GetColor("_BaseColor");
                    else if (src.HasProperty("_Color")) fallback = src.GetColor("_Color");
                }
                catch { }
            }

            var m = new Material(S2_LJ.WoodKit.Models.Lit()) { name = "lj_FallingTree" };
            if (tex != null)
            {
                m.mainTexture = tex;
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                // White, not the log grey: the texture is already the colour of the bark.
                m.color = Color.white;
                if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
            }
            else
            {
                m.color = fallback;
                if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", fallback);
            }
            // The pine's needle branches are mostly empty texture cut out with this mask; without it they're solid.
            if (m.HasProperty("_AlphaClip")) m.SetFloat("_AlphaClip", 1f);
            if (m.HasProperty("_Cutoff")) m.SetFloat("_Cutoff", 0.45f);
            m.EnableKeyword("_ALPHATEST_ON");
            // Both sides of the needle cards show.
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.05f);
            m.renderQueue = 2450;

            var list = new Material[subs];
            for (int i = 0; i < subs; i++) list[i] = m;
            _treeMats = list;
            _treeMesh = mesh;
            S2_LJ.WoodKit.Kit.Log?.Msg("Lumberjack: falling trees use the game's pine (" + subs + " part(s), " + how + ").");
            return list;
        }

        static bool _told;

        // Nothing good to borrow the material from - a brown cylinder of a trunk and a green crown of balls.
        static void Simple(Transform root, float s)
        {
            if (_bark == null) _bark = S2_LJ.WoodKit.Models.Mat("lj_fall_bark", new Color(0.28f, 0.18f, 0.1f), 0f, 0.05f);
            if (_needles == null) _needles = S2_LJ.WoodKit.Models.Mat("lj_fall_needles", new Color(0.13f, 0.24f, 0.12f), 0f, 0.05f);
            Part(root, PrimitiveType.Cylinder, new Vector3(0, 4.5f, 0) * s, new Vector3(0.45f, 4.5f, 0.45f) * s, _bark);
            for (int i = 0; i < 4; i++)
            {
                float y = 3.2f + i * 1.8f;
                float r = 2.6f - i * 0.55f;
                Part(root, PrimitiveType.Sphere, new Vector3(0, y, 0) * s, new Vector3(r * 2, 1.9f, r * 2) * s, _needles);
            }
        }

        static Material _bark, _needles;

        static void Part(Transform root, PrimitiveType type, Vector3 pos, Vector3 scale, Material m)
        {
            var go = GameObject.CreatePrimitive(type);
            Object.Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().sharedMaterial = m;
        }

        public static void Update()
        {
            float now = Time.time;
            for (int i = All.Count - 1; i >= 0; i--)
            {
                var f = All[i];
                if (f.Root == null) { All.RemoveAt(i); continue; }
                float age = now - f.Start;

                float angle;
                if (age < DropTime)
                {
                    // It starts slowly and goes faster as it comes down, the way a tree does.
                    float u = age / DropTime;
                    angle = 90f * Mathf.Pow(u, 2.4f);
                }
                else
                {
                    if (!f.Landed)
                    {
                        f.Landed = true;
                        LumberSound.Crash(f.Base + f.Away * f.Height * 0.55f + Vector3.up * 0.5f);
                        LumberModels.Chips(f.Base + Vector3.up * 0.4f, f.Away, 14);
                        Forest.MakeStump(f.Cut);
                    }
                    // Lying there, with a small settle once it hits.
                    float lie = age - DropTime;
                    angle = 90f - 4f * Mathf.Exp(-lie * 5f) * Mathf.Sin(lie * 18f);
                }
                f.Root.transform.rotation = Quaternion.AngleAxis(angle, f.Axis);
                // As it tips, the model is lifted by how far it reached below the ground, so the cut end stays
                // where the cut was.
                if (f.Model != null && f.Under > 0f)
                    f.Model.localPosition = f.ModelAt + Vector3.up * (f.Under * Mathf.Sin(Mathf.Clamp(angle, 0f, 90f) * Mathf.Deg2Rad));

                float down = DropTime + LieTime;       // when it's time for it to go back into the ground
                if (age > down && !f.Piled) { f.Piled = true; Logs.Pile(f.Base + f.Away * Mathf.Min(f.Height * 0.45f, 6f), f.Away, f.Height); }

                if (age > down)
                {
                    float u = Mathf.Clamp01((age - down) / SinkTime);
                    f.Root.transform.position = f.Base + Vector3.down * (u * 1.6f);
                    f.Root.transform.localScale = Vector3.one * (1f - 0.35f * u);
                }
                if (age > down + SinkTime)
                {
                    Object.Destroy(f.Root);
                    All.RemoveAt(i);
                }
            }
        }

        public static void Clear()
        {
            foreach (var f in All) if (f.Root != null) Object.Destroy(f.Root);
            All.Clear();
        }
    }
}

/*
 * Reads a .glb from the mod's embedded resources with SharpGLTF and rebuilds its default scene as
 * a GameObject tree under the given parent, one object per node, recursing through child nodes.
 * Each object keeps its node's local translation, rotation and scale. A node with a mesh gets the
 * vertex positions of all its primitives joined into one Unity mesh, and one material per
 * primitive, coloured from the glTF base colour.
 */
using System.Linq;
using SharpGLTF.Schema2;
using UnityEngine;

namespace S2_LJ.WoodKit;

// Builds GameObjects from a .glb embedded in the mod: one per node, with its mesh and base colour.
internal static class GltfLoader
{
    public static GameObject LoadEmbedded(string file, Transform parent)
    {
        // A resource that cannot be opened throws FileNotFoundException with the file name; the
        // stream is disposed once the method returns.
        using var s = Schedule2.Res.Open(file) ?? throw new System.IO.FileNotFoundException(file);
        var model = ModelRoot.ReadGLB(s);
        var root = new GameObject(file);
        root.transform.SetParent(parent, false);
        foreach (var n in model.DefaultScene.VisualChildren) Add(n, root.transform);
        return root;
    }

    private static void Add(Node n, Transform parent)
    {
        var go = new GameObject(n.Name ?? "Node");
        go.transform.SetParent(parent, false);
        var t = n.LocalTransform;
        go.transform.localPosition = new Vector3(t.Translation.X, t.Translation.Y, t.Translation.Z);
        go.transform.localRotation = new Quaternion(t.Rotation.X, t.Rotation.Y, t.Rotation.Z, t.Rotation.W);
        go.transform.localScale = new Vector3(t.Scale.X, t.Scale.Y, t.Scale.Z);
        if (n.Mesh != null)
        {
            var mesh = new UnityEngine.Mesh { name = n.Mesh.Name ?? go.name };
            var prim = n.Mesh.Primitives;
            mesh.vertices = prim.SelectMany(p => p.GetVertexAccessor("POSITION").AsVector3Array())
                .Select(v => new Vector3(v.X, v.Y, v.Z)).ToArray();
            mesh.subMeshCount = prim.Count;
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterials = prim.Select(p =>
            {
                // A primitive with no material or no BaseColor channel gets opaque white, (1, 1,
                // 1, 1).
                var c = p.Material?.FindChannel("BaseColor")?.Parameter ?? System.Numerics.Vector4.One;
                return Models.Mat(p.Material?.Name ?? "glb", new Color(c.X, c.Y, c.Z, c.W), 0f, 0.5f);
            }).ToArray();
        }
        foreach (var k in n.VisualChildren) Add(k, go.transform);
    }
}

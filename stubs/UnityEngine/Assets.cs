// Stand-in for UnityEngine's assets and their components: meshes, materials, shaders, textures
// (readable pixel arrays), sprites, renderers, audio clips (sample arrays) and audio sources
// (their play state; the clips they play are listed in AudioSource.Played).
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, RGBAFloat = 20 }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public int subMeshCount = 1;
        public Bounds bounds;

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) return;
            Vector3 lo = vertices[0], hi = vertices[0];
            foreach (Vector3 v in vertices)
            {
                lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
                hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
            }
            bounds = new Bounds { min = lo, max = hi };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Find here always returns a new shader with the asked name, even for a name no shader
        /// has, whereas Unity's Shader.Find returns null then.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Every material has the lit shader's properties.
    public sealed class Material : Object
    {
        private Dictionary<string, object> _props = new()
        {
            ["_BaseColor"] = Color.white, ["_BaseMap"] = null, ["_Cutoff"] = 0.5f, ["_Smoothness"] = 0.5f,
            ["_Metallic"] = 0f, ["_Cull"] = 2f, ["_AlphaClip"] = 0f,
        };
        public readonly HashSet<string> Keywords = new();
        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public Color color { get => GetColor("_BaseColor"); set => SetColor("_BaseColor", value); }
        public Texture mainTexture { get => GetTexture("_BaseMap"); set => SetTexture("_BaseMap", value); }
        public bool HasProperty(string n) => _props.ContainsKey(n);
        public Color GetColor(string n) => _props.TryGetValue(n, out var v) && v is Color c ? c : default;
        public void SetColor(string n, Color c) => _props[n] = c;
        public Texture GetTexture(string n) => _props.TryGetValue(n, out var v) ? v as Texture : null;
        public void SetTexture(string n, Texture t) => _props[n] = t;
        public void SetFloat(string n, float f) => _props[n] = f;
        public void EnableKeyword(string k) => Keywords.Add(k);
        public string[] GetTexturePropertyNames() => new[] { "_BaseMap" };
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] _px;
        public readonly TextureFormat format;
        public bool isReadable = true;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width; this.height = height; this.format = format;
            _px = new Color[width * height];
        }

        /// <summary>
        /// GetPixels ignores isReadable in this stub, so it still gives pixels after Apply(…,
        /// true), whereas Unity throws for a texture that is not readable.
        /// </summary>
        public Color[] GetPixels() => (Color[])_px.Clone();
        public void SetPixels(Color[] colors) => colors.CopyTo(_px, 0);
        /// <summary>
        /// Coordinates outside the texture throw an index error here or wrap into another row,
        /// whereas Unity clamps or repeats them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _px[y * width + x];
        public void SetPixel(int x, int y, Color c) => _px[y * width + x] = c;
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) => isReadable &= !makeNoLongerReadable;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// The rect and pivot are ignored here, whereas Unity builds the sprite from that part of
        /// the texture with that pivot.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => new Sprite { texture = t };
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class AudioClip : Object
    {
        private float[] _data;
        private int _frequency;
        public float length => _data.Length / (float)_frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _data = new float[lengthSamples * channels], _frequency = frequency };

        public bool SetData(Il2CppStructArray<float> data, int offset)
        {
            for (int i = 0; i < data.Length && offset + i < _data.Length; i++) _data[offset + i] = data[i];
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public static readonly List<string> Played = new();
        public float spatialBlend, minDistance = 1f, maxDistance = 500f, volume = 1f, pitch = 1f;
        public bool loop, isPlaying;
        public AudioClip clip;

        public void PlayOneShot(AudioClip c) => Played.Add(c.name);
        public void Play() { isPlaying = true; Played.Add(clip?.name); }
        public void Stop() => isPlaying = false;
    }
}

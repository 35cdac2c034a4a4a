// Stand-in for Unity's rendering side, which draws nothing here: materials, textures (real pixels), sprites, renderers, lights, cameras, text meshes, animators and particle systems as plain data holders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string property, Color value) { colors[property] = value; }
        public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : Color.white; }
        public void SetTexture(string property, Texture value) { textures[property] = value; }
        public Texture GetTexture(string property) { Texture t; return textures.TryGetValue(property, out t) ? t : null; }
        /// <summary>
        /// Does nothing in this stub; in Unity it turns off the named shader keyword on the
        /// material.
        /// </summary>
        public void DisableKeyword(string keyword) { }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Indexes the array directly, so an x past the row end reads the next row and coordinates
        /// outside the texture throw, while Unity clamps or repeats them by the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            }
            return block;
        }

        /// <summary>
        /// Empty here because nothing is drawn; in Unity it uploads the changed pixels to the GPU,
        /// while GetPixel reads the CPU copy in both.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored in this stub, whereas Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = { new Material() };
        [NonSerialized] bool instanced;
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        // Like Unity, reading material(s) gives this renderer its own copies the first time.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    sharedMaterials = Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m));
                }
                return sharedMaterials;
            }
            set { sharedMaterials = value; instanced = true; }
        }

        public Material material
        {
            get { Material[] all = materials; return all.Length > 0 ? all[0] : null; }
            set { sharedMaterials = new[] { value }; instanced = false; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public float range = 10;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.LiveComponents<Camera>())
                {
                    if (c.CompareTag("MainCamera") && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public int fontSize;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        public string state;
        public float normalizedTime;
        public bool playing;

        /// <summary>
        /// The layer argument is ignored here; Unity plays the state on that layer, or uses the
        /// first layer holding the state when it is -1.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            state = stateName;
            this.normalizedTime = normalizedTime;
            playing = true;
        }

        public void StopPlayback() { playing = false; }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        int maxParticlesValue = 1000;
        MinMaxCurve startLifetimeValue = 5f;
        MinMaxCurve rateOverTimeValue = 10f;
        MinMaxCurve rateOverDistanceValue = 0f;
        float shapeRadius = 1f;
        MinMaxGradient lifetimeColor = new MinMaxGradient(new Gradient());
        MinMaxCurve lifetimeSize = 1f;

        public bool isPlaying { get { return playing; } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        /// <summary>
        /// Empty here, as this stub holds no particles; in Unity it removes the live particles.
        /// </summary>
        public void Clear() { }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        // Modules are views that write through to their system, as in Unity.
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public int maxParticles { get { return ps.maxParticlesValue; } set { ps.maxParticlesValue = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetimeValue; } set { ps.startLifetimeValue = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get { return ps.rateOverTimeValue; } set { ps.rateOverTimeValue = value; } }
            public MinMaxCurve rateOverDistance { get { return ps.rateOverDistanceValue; } set { ps.rateOverDistanceValue = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get { return ps.shapeRadius; } set { ps.shapeRadius = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get { return ps.lifetimeColor; } set { ps.lifetimeColor = value; } }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve size { get { return ps.lifetimeSize; } set { ps.lifetimeSize = value; } }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constant;
            public float curveMultiplier;
            public MinMaxCurve(float constant) { this.constant = constant; curveMultiplier = 1f; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public Color color;
            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; color = Color.white; }
        }
    }
}

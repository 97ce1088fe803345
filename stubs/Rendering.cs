// Stand-in for Unity's rendering and animation types (Mesh, Material, Shader, Texture2D, Light,
// Animator, Camera) and the game's DebugDraw3D, not the engine: nothing is drawn, each keeps what
// it is given. Texture2D does hold decoded pixels: ImageConversion decodes PNGs with StbImageSharp.
using System.Collections.Generic;
using StbImageSharp;
using UnityEngine;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public void RecalculateTangents() { }
    }

    public class MeshFilter : Component
    {
        private Mesh instance;
        public Mesh mesh => instance ??= new Mesh();
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public Material material => sharedMaterial;
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public readonly Dictionary<string, Texture> textures = new();
        public Material(Shader shader) => this.shader = shader;
        public void SetTexture(string name, Texture texture) => textures[name] = texture;
    }

    public class Texture : Object { }

    public enum TextureFormat { ARGB32 = 5 }

    public class Texture2D : Texture
    {
        public static readonly Texture2D blackTexture = new(4, 4), grayTexture = new(4, 4);

        internal int width, height;
        // Rows from the top, four bytes a pixel, as decoded.
        internal byte[] pixels;

        public Texture2D(int width, int height) => (this.width, this.height, pixels) = (width, height, new byte[width * height * 4]);
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        // y counts from the bottom row, as in Unity; coordinates outside wrap around.
        public Color GetPixel(int x, int y)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            int i = ((height - 1 - y) * width + x) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        public void Apply() { }
    }

    public static class ImageConversion
    {
        // Takes the picture's own size, as Unity's LoadImage does.
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            (texture.width, texture.height, texture.pixels) = (image.Width, image.Height, image.Data);
            return true;
        }
    }

    public class Light : Behaviour
    {
        public float range = 10;
        public float intensity = 1;
    }

    public class AnimationEvent
    {
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public readonly List<AnimationEvent> events = new();
        public void AddEvent(AnimationEvent evt) => events.Add(evt);
    }

    public class RuntimeAnimatorController : Object
    {
        public List<AnimationClip> animationClips = new();
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController = new();
        public string playing;
        public void Play(string stateName, int layer, float normalizedTime) => playing = stateName;
    }

    public class Camera : Behaviour
    {
        public static Camera current;
        public static Camera main;
        public Ray ScreenPointToRay(Vector3 position) => new(transform.position, transform.forward);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
}

public static class DebugDraw3D
{
    // The cones drawn in the current frame: (start, end).
    public static readonly List<(Vector3 start, Vector3 end)> cones = new();

    public static void DrawCone(Vector3 start, Vector3 end, float width, Color color, float duration, string text) => cones.Add((start, end));
}

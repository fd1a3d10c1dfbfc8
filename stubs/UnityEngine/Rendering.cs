// Stand-in for Unity: renderer and audio members. Nothing is drawn and no sound device is used;
// these only hold the values that the game gives them.
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;

        public void RecalculateNormals() { }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new Shader, where Unity returns null for a name it can't find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color;

        public Material(Shader shader) { this.shader = shader; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
    }

    public class Camera : Behaviour { }

    public class AudioClip : Object
    {
        public float[] data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] samples, int offsetSamples)
        {
            System.Array.Copy(samples, 0, data, offsetSamples, samples.Length);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

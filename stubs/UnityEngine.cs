// Stand-in for the Unity engine, a host program that doesn't run here: only what the Steam channel
// calls, with the console as Unity's log and textures held in memory.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogError(object message) => System.Console.Error.WriteLine(message);
        public static void LogException(System.Exception exception) => System.Console.Error.WriteLine(exception);
    }

    public class Object
    {
        /// <summary>
        /// Unity's test: false for a missing object.
        /// </summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>
        /// Unity uploads the pixels to the GPU here; there is none to upload to.
        /// </summary>
        public void Apply()
        {
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }
}

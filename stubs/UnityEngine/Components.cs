// Stand-in for the Unity engine (UnityEngine): simple built-in components and assets (Texture, Texture2D,
// TextAsset, Camera, Collider, BoxCollider, Animation, ParticleSystem). Nothing is drawn. Not the real engine.

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    // Reads the size from a PNG or JPEG header; no pixels, no drawing.
    public class Texture2D : Texture
    {

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            int w;
            int h;
            if (data == null || !ReadSize(data, out w, out h)) return false;
            width = w;
            height = h;
            return true;
        }

        private static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = 0;
            h = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    // Start-of-frame markers hold the size.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        // Compression only matters on a GPU.
        public void Compress(bool highQuality)
        {
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text, string name)
        {
            this.text = text;
            this.name = name;
        }

        public string text { get; private set; }
    }

    // Nothing is rendered.
    public class Camera : Behaviour
    {
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    // A clip "plays" for the frame it started in.
    public class Animation : Behaviour
    {
        private int m_PlayFrame = -1;

        public bool isPlaying
        {
            get { return m_PlayFrame >= 0 && Time.frameCount <= m_PlayFrame; }
        }

        public void Play(string animation = null)
        {
            m_PlayFrame = Time.frameCount;
        }
    }

    // Nothing is drawn, so playing has no effect.
    public class ParticleSystem : Component
    {
        public void Play(bool withChildren = true)
        {
        }
    }
}

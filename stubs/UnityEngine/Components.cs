// Stand-in for the Unity engine, which cannot be had here: audio, camera, colliders, character controller, animator,
// particles and textures. No rendering, sound or physics: they keep their state only (CharacterController.Move moves).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        private bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get { return playing && enabled; } }

        public void Play()
        {
            playing = true;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        // The first live enabled camera tagged "MainCamera", else the first live enabled camera.
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (Object o in EngineLoop.FindLive(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (!c.enabled)
                    {
                        continue;
                    }
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                    if (any == null)
                    {
                        any = c;
                    }
                }
                return any;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(transform.position, transform.forward);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SphereCollider : Collider
    {
    }

    public enum CollisionFlags
    {
        None = 0
    }

    // No physics: Move moves the transform by the motion; nothing is ever hit.
    public class CharacterController : Collider
    {
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    // State only: parameters are kept and read back; nothing animates.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
    }

    // Nothing is emitted.
    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
        }

        // Reads the width from a PNG header. False when empty.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            }
            return true;
        }
    }
}

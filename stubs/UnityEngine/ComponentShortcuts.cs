// Stand-in for the Unity engine: the old shortcut properties of Component and GameObject
// (renderer, collider, rigidbody, ...), each the first component of that kind on the GameObject.
namespace UnityEngine
{
    public partial class Component
    {
        public Renderer renderer
        {
            get { return gameObject.renderer; }
        }

        public Collider collider
        {
            get { return gameObject.collider; }
        }

        public Rigidbody rigidbody
        {
            get { return gameObject.rigidbody; }
        }

        public Animation animation
        {
            get { return gameObject.animation; }
        }

        public ParticleSystem particleSystem
        {
            get { return gameObject.particleSystem; }
        }

        public Camera camera
        {
            get { return gameObject.camera; }
        }

        public AudioSource audio
        {
            get { return gameObject.audio; }
        }

        public Light light
        {
            get { return gameObject.light; }
        }
    }

    public sealed partial class GameObject
    {
        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public ParticleSystem particleSystem
        {
            get { return GetComponent<ParticleSystem>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public AudioSource audio
        {
            get { return GetComponent<AudioSource>(); }
        }

        public Light light
        {
            get { return GetComponent<Light>(); }
        }
    }
}

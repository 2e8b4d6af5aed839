// Stand-in for the Unity engine: Vector4.
namespace UnityEngine
{
    public struct Vector4
    {
        public float x, y, z, w;

        /// <summary>
        /// Internal in this stub, whereas Unity's Vector4 constructor is public.
        /// </summary>
        internal Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);

        public override string ToString() => string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
    }
}

// Stand-in for the Unity engine: RectTransform, a transform with a rectangle around its pivot.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal Vector2 pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 sizeDelta = new Vector2(100f, 100f);

        // The rectangle in local space, placed around the pivot (no anchoring to the parent is worked out here).
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}

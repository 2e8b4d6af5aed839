/*
 * Set when a map trigger has resumed a waiting scenario or tutorial step; the step that waits for
 * it clears it again.
 */
namespace Assets.Scripts.Global
{
    public static class IsTriggered
    {
        public static bool triggered;
    }
}

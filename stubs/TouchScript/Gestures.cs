// Stand-in for TouchScript (TouchScript.Gestures): tap, long press, pan and scale gestures.
using UnityEngine;

namespace TouchScript.Gestures
{
    public class TapGesture : Gesture
    {
        // The longest a tap may last (seconds) and the farthest its touch may move (cm).
        public float TimeLimit { get; set; } = float.PositiveInfinity;

        public float DistanceLimit { get; set; } = float.PositiveInfinity;

        // How many taps in a row make the gesture (2: double tap).
        public int NumberOfTapsRequired { get; set; } = 1;

        private int tapsDone;

        // Delivers a tap: a touch that lasted duration seconds and moved distance. A tap over the limits
        // starts the count again.
        public void Tap(float duration = 0f, float distance = 0f)
        {
            if (!TakesInput)
            {
                return;
            }
            if (duration > TimeLimit || distance > DistanceLimit)
            {
                tapsDone = 0;
                return;
            }
            tapsDone++;
            if (tapsDone < NumberOfTapsRequired)
            {
                return;
            }
            tapsDone = 0;
            SetState(GestureState.Recognized);
            SetState(GestureState.Possible);
        }
    }

    public class LongPressGesture : Gesture
    {
        // How long the touch must be held (seconds) and the farthest it may move (cm).
        public float TimeToPress { get; set; } = 1f;

        public float DistanceLimit { get; set; } = float.PositiveInfinity;

        // Delivers a press held for duration seconds that moved distance.
        public void Press(float duration, float distance = 0f)
        {
            if (!TakesInput || duration < TimeToPress || distance > DistanceLimit)
            {
                return;
            }
            SetState(GestureState.Recognized);
            SetState(GestureState.Possible);
        }
    }

    public class PanGesture : ContinuousGesture
    {
        // How far the pan moved in the world since its last change.
        public Vector3 WorldDeltaPosition { get; private set; }

        // Delivers a move of the pan by worldDelta.
        public void Pan(Vector3 worldDelta)
        {
            if (!TakesInput)
            {
                return;
            }
            WorldDeltaPosition = worldDelta;
            Change();
        }

        // Delivers the end of the pan (the touch lifted).
        public void EndPan()
        {
            End();
            WorldDeltaPosition = Vector3.zero;
        }
    }

    public class ScaleGesture : ContinuousGesture
    {
        // The scale factor of the last change (1: no change).
        public float LocalDeltaScale { get; private set; } = 1f;

        // Delivers a pinch that scaled by deltaScale.
        public void Scale(float deltaScale)
        {
            if (!TakesInput)
            {
                return;
            }
            LocalDeltaScale = deltaScale;
            Change();
        }

        // Delivers the end of the pinch; the last delta is still readable while Ended is raised.
        public void EndScale()
        {
            End();
            LocalDeltaScale = 1f;
        }
    }
}

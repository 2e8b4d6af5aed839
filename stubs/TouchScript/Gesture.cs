// Stand-in for TouchScript (TouchScript.Gestures): the gesture base and its state event. Input reaches a
// gesture through the deliver methods of each gesture (Tap, Press, Pan, Scale ...), which the player's
// input calls; an enabled gesture moves through its states and raises StateChanged at each change.
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class GestureStateChangeEventArgs : EventArgs
    {
        public Gesture.GestureState PreviousState { get; private set; }

        public Gesture.GestureState State { get; private set; }

        public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState)
        {
            State = state;
            PreviousState = previousState;
        }
    }

    public abstract class Gesture : MonoBehaviour
    {
        // Possible: waiting for input. A continuous gesture (pan, scale) goes Began, Changed ..., Ended;
        // a discrete one (tap, long press) goes straight to Recognized. Recognized is Ended.
        public enum GestureState
        {
            Possible,
            Began,
            Changed,
            Ended,
            Recognized = Ended
        }

        private GestureState state = GestureState.Possible;

        public GestureState State
        {
            get { return state; }
        }

        public event EventHandler<GestureStateChangeEventArgs> StateChanged;

        protected void SetState(GestureState value)
        {
            GestureState previous = state;
            state = value;
            EventHandler<GestureStateChangeEventArgs> handler = StateChanged;
            if (handler != null)
            {
                handler(this, new GestureStateChangeEventArgs(value, previous));
            }
        }

        // A gesture takes input only while it is enabled and its object is active.
        protected bool TakesInput
        {
            get { return isActiveAndEnabled; }
        }
    }

    // Begins, changes and ends a continuous gesture: Began on the first change, Changed on each.
    public abstract class ContinuousGesture : Gesture
    {
        protected void Change()
        {
            if (State == GestureState.Possible || State == GestureState.Ended)
            {
                SetState(GestureState.Began);
            }
            SetState(GestureState.Changed);
        }

        protected void End()
        {
            if (State == GestureState.Began || State == GestureState.Changed)
            {
                SetState(GestureState.Ended);
                SetState(GestureState.Possible);
            }
        }
    }
}

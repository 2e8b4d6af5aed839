// Stand-in for the Unity engine: coroutines and the things a coroutine can wait on
// (WaitForSeconds, WaitForEndOfFrame, a WWW, a nested IEnumerator, a Coroutine, an AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A running coroutine: a stack of enumerators (a nested IEnumerator runs on top of its caller).
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal int lastFrame;

        // what it waits on
        internal enum Wait { Frame, Seconds, EndOfFrame, Condition }
        internal Wait wait;
        internal float resumeAt;
        internal Func<bool> ready;

        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            get { return done ? 1f : 0f; }
        }
    }
}

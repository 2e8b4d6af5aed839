// Stand-in for Behavior Designer (BehaviorDesigner.Runtime): shared variables, the named values a tree
// and its tasks share, and the kinds of them the game names.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public abstract class SharedVariable
    {
        // The name under which the tree holds the variable; a task field whose variable has a name is
        // bound to the tree's variable of that name when the tree is enabled.
        public string Name { get; set; }

        public abstract object GetValue();

        public abstract void SetValue(object value);
    }

    [Serializable]
    public class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public override object GetValue()
        {
            return mValue;
        }

        public override void SetValue(object value)
        {
            mValue = (T)value;
        }

        public override string ToString()
        {
            return mValue == null ? "(null)" : mValue.ToString();
        }
    }

    [Serializable]
    public class SharedTransform : SharedVariable<Transform>
    {
    }

    [Serializable]
    public class SharedGameObject : SharedVariable<GameObject>
    {
    }

    [Serializable]
    public class SharedVector3 : SharedVariable<Vector3>
    {
    }

    [Serializable]
    public class SharedString : SharedVariable<string>
    {
    }

    [Serializable]
    public class SharedInt : SharedVariable<int>
    {
    }

    [Serializable]
    public class SharedTransformList : SharedVariable<List<Transform>>
    {
    }
}

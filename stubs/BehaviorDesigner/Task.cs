// Stand-in for Behavior Designer (BehaviorDesigner.Runtime.Tasks): the task base classes the game's tasks
// derive from (Task, Action, Conditional), the status a task returns and the category attribute.
using System;
using System.Collections;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    // Inactive (0) is the status of a tree that is not running; the game reads 0 as "no tree".
    public enum TaskStatus
    {
        Inactive = 0,
        Failure = 1,
        Success = 2,
        Running = 3
    }

    // One node of a behaviour tree. The tree calls OnAwake once when it is enabled, OnStart when the task
    // begins, OnUpdate each tick until it returns something other than Running, then OnEnd.
    public abstract class Task
    {
        // The tree that runs this task; set by the tree before OnAwake.
        public Behavior Owner { get; internal set; }

        public GameObject gameObject
        {
            get { return Owner != null ? Owner.gameObject : null; }
        }

        public Transform transform
        {
            get { return Owner != null ? Owner.transform : null; }
        }

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public virtual void OnEnd()
        {
        }

        public virtual void OnReset()
        {
        }

        // Coroutines of a task run on the tree's component.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Owner.StartCoroutine(routine);
        }

        public static T[] FindObjectsOfType<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<T>();
        }
    }

    // A task that acts on the game.
    public abstract class Action : Task
    {
    }

    // A task that tests a condition and answers Success or Failure.
    public abstract class Conditional : Task
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskCategoryAttribute : Attribute
    {
        public string Category { get; private set; }

        public TaskCategoryAttribute(string category)
        {
            Category = category;
        }
    }
}

// Stand-in for Behavior Designer (BehaviorDesigner.Runtime): the behaviour tree component. The tree runs
// its root task list as a sequence, one tick per frame (Update): each task runs until it returns something
// other than Running; a Failure ends the tree with Failure, the end of the list ends it with Success (a tree
// that restarts when complete begins again instead).
// The tree holds the shared variables its tasks read and write by name. A scene's component may be given a tree
// asset (its serialized externalBehavior), whose tree it takes when it awakes.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    // What a tree runs: its name, its root tasks in order and its shared variables.
    [Serializable]
    public class BehaviorSource
    {
        public string behaviorName = "Behavior";
        public List<Task> rootTasks = new List<Task>();
        public List<SharedVariable> variables = new List<SharedVariable>();
        // The tree starts again from its first task, at the next tick, once it has ended.
        public bool restartWhenComplete;

        public SharedVariable GetVariable(string name)
        {
            if (name == null)
            {
                return null;
            }
            foreach (SharedVariable v in variables)
            {
                if (v != null && v.Name == name)
                {
                    return v;
                }
            }
            return null;
        }

        // A variable already held under the name keeps its place (tasks bound to it see the new value)
        // when it can hold the new one; otherwise the new variable takes its place.
        public void SetVariable(string name, SharedVariable item)
        {
            if (item == null)
            {
                return;
            }
            SharedVariable existing = GetVariable(name);
            if (existing != null && existing.GetType().IsInstanceOfType(item))
            {
                existing.SetValue(item.GetValue());
                return;
            }
            item.Name = name;
            if (existing != null)
            {
                variables[variables.IndexOf(existing)] = item;
            }
            else
            {
                variables.Add(item);
            }
        }
    }

    public abstract class Behavior : MonoBehaviour
    {
        private BehaviorSource behaviorSource = new BehaviorSource();
        // The tree asset a scene's component is given (its serialized field); Awake takes its tree.
        [SerializeField]
        private ExternalBehavior externalBehavior;

        private List<Task> tasks;
        private int currentIndex;
        private bool currentStarted;
        private bool ticking;
        private bool paused;

        public TaskStatus ExecutionStatus { get; private set; }

        public string BehaviorName
        {
            get { return behaviorSource.behaviorName; }
            set { behaviorSource.behaviorName = value; }
        }

        // Setting an external tree makes this component run the external tree's tasks and variables.
        public ExternalBehavior ExternalBehavior
        {
            get { return externalBehavior; }
            set
            {
                externalBehavior = value;
                if (value != null)
                {
                    BehaviorSource external = value.GetBehaviorSource();
                    behaviorSource = new BehaviorSource();
                    behaviorSource.behaviorName = external.behaviorName;
                    behaviorSource.restartWhenComplete = external.restartWhenComplete;
                    behaviorSource.rootTasks = new List<Task>(external.rootTasks);
                    behaviorSource.variables = new List<SharedVariable>(external.variables);
                }
            }
        }

        // A component given a tree asset in its scene takes the asset's tree (a blank asset holds none).
        void Awake()
        {
            if (externalBehavior != null && externalBehavior.tasks != null)
            {
                ExternalBehavior = externalBehavior;
            }
        }

        public BehaviorSource GetBehaviorSource()
        {
            return behaviorSource;
        }

        public SharedVariable GetVariable(string name)
        {
            return behaviorSource.GetVariable(name);
        }

        public void SetVariable(string name, SharedVariable item)
        {
            behaviorSource.SetVariable(name, item);
        }

        // Starts the tree from its first task (or resumes it after a pause).
        public void EnableBehavior()
        {
            if (paused)
            {
                paused = false;
                ticking = true;
                return;
            }
            if (ticking)
            {
                return;
            }
            tasks = new List<Task>(behaviorSource.rootTasks);
            BindOwnComponents();
            foreach (Task task in tasks)
            {
                task.Owner = this;
                BindSharedVariables(task);
            }
            foreach (Task task in tasks)
            {
                task.OnAwake();
            }
            currentIndex = 0;
            currentStarted = false;
            ExecutionStatus = TaskStatus.Running;
            ticking = true;
        }

        // Stops the tree; with pause the tree keeps its place and status and EnableBehavior resumes it.
        public void DisableBehavior(bool pause = false)
        {
            if (!ticking && !paused)
            {
                return;
            }
            if (pause)
            {
                ticking = false;
                paused = true;
                return;
            }
            if (currentStarted)
            {
                currentStarted = false;
                tasks[currentIndex].OnEnd();
            }
            ticking = false;
            paused = false;
            ExecutionStatus = TaskStatus.Inactive;
        }

        void Update()
        {
            if (ticking)
            {
                Tick();
            }
        }

        private void Tick()
        {
            while (currentIndex < tasks.Count)
            {
                Task task = tasks[currentIndex];
                if (!currentStarted)
                {
                    currentStarted = true;
                    task.OnStart();
                }
                TaskStatus status = task.OnUpdate();
                if (status == TaskStatus.Running || !ticking)
                {
                    return;
                }
                currentStarted = false;
                task.OnEnd();
                if (status == TaskStatus.Failure)
                {
                    Finish(TaskStatus.Failure);
                    return;
                }
                currentIndex++;
            }
            Finish(TaskStatus.Success);
        }

        private void Finish(TaskStatus status)
        {
            if (behaviorSource.restartWhenComplete)
            {
                currentIndex = 0;
                return;
            }
            ticking = false;
            ExecutionStatus = status;
        }

        // A variable left without a value whose value is a component holds the tree's object's own component
        // (or its parent's), as a prefab's tree refers to its own object.
        private void BindOwnComponents()
        {
            foreach (SharedVariable v in behaviorSource.variables)
            {
                Type valueType = v.GetType();
                while (valueType != null && !(valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(SharedVariable<>)))
                {
                    valueType = valueType.BaseType;
                }
                valueType = valueType == null ? null : valueType.GetGenericArguments()[0];
                if (valueType != null && typeof(Component).IsAssignableFrom(valueType) && v.GetValue() == null)
                {
                    for (Transform t = transform; t != null && v.GetValue() == null; t = t.parent)
                    {
                        v.SetValue(t.GetComponent(valueType));
                    }
                }
            }
        }

        // A task's shared-variable field that names a variable of this tree is pointed at that variable,
        // so the task and the tree (and the other tasks) share one value.
        private void BindSharedVariables(Task task)
        {
            for (Type t = task.GetType(); t != null && t != typeof(Task); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    SharedVariable value = field.GetValue(task) as SharedVariable;
                    if (value == null || string.IsNullOrEmpty(value.Name))
                    {
                        continue;
                    }
                    SharedVariable shared = GetVariable(value.Name);
                    if (shared != null && field.FieldType.IsInstanceOfType(shared))
                    {
                        field.SetValue(task, shared);
                    }
                }
            }
        }
    }

    public class BehaviorTree : Behavior
    {
    }
}

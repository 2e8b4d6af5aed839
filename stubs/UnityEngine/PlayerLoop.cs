// Stand-in for the Unity engine's frame loop: the life cycle of MonoBehaviours (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, Destroy and scene loading.
// The player's stand-in drives it: PlayerLoop.Step(deltaTime) once per frame with the real elapsed time,
// PlayerLoop.SceneLoader to create a scene's objects (Application.LoadLevel calls it at the end of the frame),
// PlayerLoop.LoadScene(name) for the first scene, PlayerLoop.DeferAwake() while it builds objects and sets
// their fields; Resources.Root / Resources.Add / Resources.Provider for assets, Input.* setters for input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Component> deferred = new List<Component>();
        static int deferDepth;
        static float fixedAccumulator;
        static string pendingScene;
        static AsyncOperation pendingSceneOp;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float nextTime;
            public float repeat;
            public bool cancelled;
        }

        // ---- the player's hooks ----

        /// <summary>Creates the objects of the named scene; set by the player. Called inside DeferAwake.</summary>
        public static Action<string> SceneLoader;

        /// <summary>Scene names by build index: the index OnLevelWasLoaded(index) gets.</summary>
        public static string[] SceneNames = new string[0];

        /// <summary>Raised by Application.Quit.</summary>
        public static event Action QuitRequested;

        public static bool IsQuitRequested { get; private set; }

        /// <summary>Objects created inside the returned scope get Awake/OnEnable when the scope ends
        /// (as the engine wakes a scene's objects only after their fields are set).</summary>
        public static IDisposable DeferAwake()
        {
            deferDepth++;
            return new DeferScope();
        }

        sealed class DeferScope : IDisposable
        {
            bool disposed;

            public void Dispose()
            {
                if (disposed)
                    return;
                disposed = true;
                deferDepth--;
                if (deferDepth > 0)
                    return;
                while (deferred.Count > 0)
                {
                    Component[] batch = deferred.ToArray();
                    deferred.Clear();
                    foreach (Component c in batch)
                        Awaken(c);
                }
            }
        }

        /// <summary>Runs one frame: Time advances by deltaTime (scaled by Time.timeScale), then FixedUpdate,
        /// Start, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, Destroy and a pending scene load.</summary>
        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);

            RunStarts();
            fixedAccumulator += Time.deltaTime;
            int fixedSteps = 0;
            // At most eight FixedUpdate steps run per frame, and any time left over is dropped,
            // whereas Unity bounds catch-up by Time.maximumDeltaTime. With fixedDeltaTime 0.02 and
            // a 0.5 s frame, 25 steps are owed, but only 8 run and the accumulator is reset to
            // zero.
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && fixedSteps < 8)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                fixedSteps++;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                CallOnActive("FixedUpdate");
                Time.inFixedStep = false;
            }
            if (fixedSteps == 8)
                fixedAccumulator = 0f;

            CallOnActive("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            CallOnActive("LateUpdate");
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);

            RunDestroys();
            if (pendingScene != null)
                LoadPendingScene();
            Cleanup();
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationQuit to every behaviour.</summary>
        public static void SendApplicationQuit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (Object.Exists(mb))
                    MessageTable.Send(mb, "OnApplicationQuit", null, false);
            }
        }

        /// <summary>Every GameObject of the scene (roots and children).</summary>
        public static List<GameObject> SceneObjects()
        {
            return new List<GameObject>(sceneObjects);
        }

        // ---- scene membership and life cycle ----

        internal static void AddToScene(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                if (!g.inScene)
                {
                    g.inScene = true;
                    sceneObjects.Add(g);
                }
            }
            using (DeferAwake())
            {
                foreach (GameObject g in tree)
                {
                    if (!g.activeInHierarchy)
                        continue;
                    foreach (Component c in g.ComponentList.ToArray())
                        Awaken(c);
                }
            }
        }

        // The object and its children become an asset: out of the scene, without life-cycle calls.
        internal static void RemoveFromScene(GameObject go)
        {
            if (go.transform.parent != null && go.transform.parent.gameObject.inScene)
                go.transform.AttachTo(null);
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.ComponentList)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || !mb.awoken)
                        continue;
                    Disable(mb);
                    StopCoroutines(mb, x => true);
                    CancelInvokes(mb, null);
                    behaviours.Remove(mb);
                    mb.awoken = false;
                    mb.started = false;
                    mb.startPending = false;
                }
                g.inScene = false;
                sceneObjects.Remove(g);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
                CollectTree(t.GetChild(i).gameObject, into);
        }

        internal static void Awaken(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.awoken || mb.destroyed)
                return;
            if (deferDepth > 0)
            {
                deferred.Add(c);
                return;
            }
            GameObject go = mb.gameObject;
            if (go == null || !go.inScene || !go.activeInHierarchy)
                return;
            mb.awoken = true;
            behaviours.Add(mb);
            Call(mb, "Awake");
            if (Object.Exists(mb) && mb.enabledValue && go.activeInHierarchy)
                Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
                return;
            mb.onEnableCalled = true;
            if (!mb.started)
                mb.startPending = true;
            Call(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled)
                return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy)
                return;
            if (mb.enabledValue)
                Enable(mb);
            else
                Disable(mb);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            if (nowActive)
            {
                using (DeferAwake())
                {
                    foreach (GameObject g in tree)
                    {
                        if (!g.activeInHierarchy)
                            continue;
                        foreach (Component c in g.ComponentList.ToArray())
                        {
                            MonoBehaviour mb = c as MonoBehaviour;
                            if (mb == null || mb.destroyed)
                                continue;
                            if (!mb.awoken)
                                Awaken(mb);
                            else if (mb.enabledValue)
                                Enable(mb);
                        }
                    }
                }
            }
            else
            {
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.ComponentList.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb == null || mb.destroyed || !mb.awoken)
                            continue;
                        Disable(mb);
                        StopCoroutines(mb, x => true);
                    }
                }
            }
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            Transform p = go.transform.parent;
            if (p != null && p.gameObject.inScene && !go.inScene)
            {
                AddToScene(go);
                return;
            }
            if (p != null && !p.gameObject.inScene && go.inScene)
            {
                RemoveFromScene(go);
                return;
            }
            if (go.inScene && wasActive != go.activeInHierarchy)
                ActiveChanged(go, !wasActive);
        }

        static void Call(MonoBehaviour mb, string message)
        {
            MethodInfo m = MessageTable.FindNoArgs(mb.GetType(), message);
            if (m == null)
                return;
            object result;
            try
            {
                result = m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null && Object.Exists(mb))
                StartCoroutine(mb, routine, null);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.startPending || !Object.Exists(mb) || !mb.onEnableCalled)
                    continue;
                mb.startPending = false;
                mb.started = true;
                Call(mb, "Start");
            }
        }

        static void CallOnActive(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.onEnableCalled && !mb.destroyed)
                    Call(mb, message);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.root = routine;
            c.methodName = methodName;
            if (!Object.Exists(owner) || ReferenceEquals(owner.gameObject, null) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.finished = true;
                return c;
            }
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == owner && !c.finished && match(c))
                    c.finished = true;
            }
        }

        static void Advance(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            while (!c.finished)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.finished = true;
                    return;
                }
                if (c.finished)
                    return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                        c.finished = true;
                    continue;
                }
                object y = top.Current;
                c.ready = null;
                if (y == null)
                {
                    c.wait = Coroutine.Wait.Frame;
                    return;
                }
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null)
                {
                    c.wait = Coroutine.Wait.Seconds;
                    c.resumeAt = Time.time + seconds.seconds;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    c.wait = Coroutine.Wait.EndOfFrame;
                    return;
                }
                Coroutine other = y as Coroutine;
                if (other != null)
                {
                    if (other.finished)
                        continue;
                    c.wait = Coroutine.Wait.Condition;
                    c.ready = () => other.finished;
                    return;
                }
                WWW www = y as WWW;
                if (www != null)
                {
                    // resumed by the frame loop, never within the yield, however soon the reply came (as the engine)
                    c.wait = Coroutine.Wait.Condition;
                    c.ready = () => www.isDone;
                    return;
                }
                AsyncOperation op = y as AsyncOperation;
                if (op != null)
                {
                    if (op.isDone)
                        continue;
                    c.wait = Coroutine.Wait.Condition;
                    c.ready = () => op.isDone;
                    return;
                }
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = Coroutine.Wait.Frame;
                return;
            }
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished)
                    continue;
                if (!Object.Exists(c.owner))
                {
                    c.finished = true;
                    continue;
                }
                bool due;
                if (c.lastFrame == Time.frameCount && phase == Coroutine.Wait.Frame)
                    continue;
                switch (c.wait)
                {
                    case Coroutine.Wait.Frame:
                        due = phase == Coroutine.Wait.Frame;
                        break;
                    case Coroutine.Wait.Seconds:
                        due = phase == Coroutine.Wait.Frame && Time.time >= c.resumeAt;
                        break;
                    case Coroutine.Wait.Condition:
                        due = phase == Coroutine.Wait.Frame && c.ready();
                        break;
                    default:
                        due = c.wait == phase;
                        break;
                }
                if (due)
                    Advance(c);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, nextTime = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
            {
                if (e.owner == owner && (method == null || e.method == method))
                    e.cancelled = true;
            }
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled)
                    continue;
                if (!Object.Exists(e.owner))
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.time < e.nextTime)
                    continue;
                if (e.repeat > 0f)
                    e.nextTime += e.repeat;
                else if (e.repeat == 0f)
                    e.nextTime = Time.time;
                else
                    e.cancelled = true;
                if (!MessageTable.Send(e.owner, e.method, null, false))
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        // ---- Destroy ----

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            destroyQueue.Add(obj);
        }

        static void RunDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                    DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Exists(obj))
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                // Destroying a Transform here destroys its whole GameObject, whereas Unity refuses
                // to destroy a Transform component and logs an error telling you to destroy the
                // game object instead.
                if (c is Transform)
                {
                    DestroyGameObject(c.gameObject);
                    return;
                }
                EndBehaviour(c);
                c.destroyed = true;
                if (!ReferenceEquals(c.gameObject, null))
                    c.gameObject.ComponentList.Remove(c);
                return;
            }
            if (obj is ScriptableObject)
            {
                MessageTable.Send(obj, "OnDisable", null, false);
                MessageTable.Send(obj, "OnDestroy", null, false);
            }
            obj.destroyed = true;
        }

        static void EndBehaviour(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed)
                return;
            if (mb.awoken)
            {
                Disable(mb);
                Call(mb, "OnDestroy");
            }
            StopCoroutines(mb, x => true);
            CancelInvokes(mb, null);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed)
                return;
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.ComponentList.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.awoken)
                        Disable(mb);
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.ComponentList.ToArray())
                    EndBehaviour(c);
            }
            go.transform.AttachTo(null);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.ComponentList)
                    c.destroyed = true;
                g.destroyed = true;
                if (g.inScene)
                {
                    g.inScene = false;
                    sceneObjects.Remove(g);
                }
            }
        }

        static void Cleanup()
        {
            coroutines.RemoveAll(c => c.finished);
            invokes.RemoveAll(e => e.cancelled);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---- finding ----

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in sceneObjects)
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                    continue;
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                    continue;
                }
                foreach (Component c in go.ComponentList)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        Behaviour b = c as Behaviour;
                        if (!includeInactive && b != null && !b.enabledValue)
                            continue;
                        found.Add(c);
                    }
                }
            }
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (ScriptableObject so in ScriptableObject.live)
                {
                    if (type.IsInstanceOfType(so) && !so.destroyed)
                        found.Add(so);
                }
            }
            return found;
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            Type t;
            if (typeCache.TryGetValue(name, out t))
                return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name, false);
                if (t != null)
                    break;
            }
            typeCache[name] = t;
            return t;
        }

        // ---- scenes ----

        internal static string LoadedSceneName = "";
        internal static int LoadedSceneIndex;

        internal static AsyncOperation RequestSceneLoad(string name)
        {
            pendingScene = name;
            pendingSceneOp = new AsyncOperation();
            return pendingSceneOp;
        }

        internal static int SceneIndex(string name)
        {
            return Array.IndexOf(SceneNames, name);
        }

        /// <summary>Loads a scene at once (the player's first scene): destroys the objects not kept with
        /// DontDestroyOnLoad, then calls SceneLoader(name) and OnLevelWasLoaded.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = name;
            pendingSceneOp = new AsyncOperation();
            LoadPendingScene();
        }

        static void LoadPendingScene()
        {
            string name = pendingScene;
            AsyncOperation op = pendingSceneOp;
            pendingScene = null;
            pendingSceneOp = null;

            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (go.destroyed || go.transform.parent != null)
                    continue;
                if (!go.keepOnLoad)
                    DestroyNow(go);
            }
            LoadedSceneName = name;
            // A name missing from SceneNames gets index 0 here, because SceneIndex returns -1 and
            // Math.Max lifts it to 0. The load still goes ahead. Unity will not load a scene that
            // is not in the build settings.
            LoadedSceneIndex = Math.Max(0, SceneIndex(name));
            Time.timeSinceLevelLoadStart = Time.time;
            if (SceneLoader != null)
            {
                using (DeferAwake())
                {
                    try
                    {
                        SceneLoader(name);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            else
                Debug.LogWarning("No scene loader set: scene '" + name + "' is empty.");
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (Object.Exists(mb) && mb.isActiveAndEnabled)
                    MessageTable.Send(mb, "OnLevelWasLoaded", LoadedSceneIndex, true);
            }
            op.done = true;
        }

        internal static void Quit()
        {
            IsQuitRequested = true;
            SendApplicationQuit();
            if (QuitRequested != null)
                QuitRequested();
        }
    }
}

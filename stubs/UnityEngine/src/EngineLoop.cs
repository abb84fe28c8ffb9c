// Stand-in for the Unity engine, written from this tree's callers: the engine's own loop, which
// the start program (stubs/UnityPlayer) drives. This class is the stand-in's own; the engine has
// no such public class. It calls the scripts' messages the way the engine does: found by name,
// Awake when a component is added to an active object (deferred to the end of a scene load),
// OnEnable/OnDisable with activity, Start before the first Update, then FixedUpdate, Update,
// coroutines, LateUpdate and end-of-frame coroutines each frame, and Destroy at the end of the
// frame. An exception in a script is logged and the loop goes on, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the engine's frames: the start program loads the scene through it and then calls
    /// <see cref="RunFrame"/> until <see cref="QuitRequested"/>, then <see cref="Shutdown"/>.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();
        private static readonly object NextFrame = new object();
        private static int deferWake;

        /// <summary>Whether Application.Quit has been called.</summary>
        public static bool QuitRequested => Application.quitRequested;

        /// <summary>
        /// Loads the scene: runs the [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] methods, then
        /// <paramref name="buildScene"/>, whose objects' fields are all set before any of them gets
        /// Awake and OnEnable (as when the engine reads a scene), then the AfterSceneLoad methods.
        /// </summary>
        public static void LoadScene(Action buildScene)
        {
            Application.isPlaying = true;
            // Only the BeforeSceneLoad and AfterSceneLoad kinds of [RuntimeInitializeOnLoadMethod]
            // are run here; Unity also runs methods marked with its earlier kinds, such as
            // SubsystemRegistration and AfterAssembliesLoaded, which this stub never calls.
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            deferWake++;
            try
            {
                buildScene?.Invoke();
            }
            finally
            {
                deferWake--;
            }
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                if (gameObject.transform.parent == null) WakeObject(gameObject);
            }
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>Runs one frame; game time advances by one fixed step.</summary>
        public static void RunFrame()
        {
            // Game time here is simply the frame count times the fixed step, so with a step of
            // 0.02 the third frame reads 0.06. In Unity, by contrast, Time.time follows the real
            // clock scaled by timeScale.
            Time.frameCount++;
            Time.time = Time.frameCount * Time.Step;
            MonoBehaviour[] running = behaviours.ToArray();
            foreach (MonoBehaviour behaviour in running)
            {
                if (!behaviour.started && Runs(behaviour))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here. Unity runs it on its own fixed clock,
            // so it may run several times in one frame or not at all.
            Call(running, "FixedUpdate");
            UnityEngine.EventSystems.EventSystem.DeliverPending();
            Call(running, "Update");
            ResumeCoroutines(false);
            Call(running, "LateUpdate");
            UnityEngine.UI.LayoutGroup.LayOutAll();
            ResumeCoroutines(true);
            DestroyDue();
        }

        /// <summary>Ends the game: OnApplicationQuit on every script, then every object is destroyed.</summary>
        public static void Shutdown()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.isDestroyed) Call(behaviour, "OnApplicationQuit");
            }
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                if (!gameObject.isDestroyed && gameObject.transform.parent == null) DestroyNow(gameObject);
            }
            Application.isPlaying = false;
        }

        private static bool Runs(MonoBehaviour behaviour)
            => !behaviour.isDestroyed && behaviour.awoken && behaviour.isActiveAndEnabled;

        private static void Call(MonoBehaviour[] running, string message)
        {
            foreach (MonoBehaviour behaviour in running)
            {
                if (behaviour.started && Runs(behaviour)) Call(behaviour, message);
            }
        }

        /// <summary>Every live game object, in the order they were made; not to be changed while read.</summary>
        internal static IReadOnlyList<GameObject> AllGameObjects() => gameObjects;

        internal static void Register(GameObject gameObject) => gameObjects.Add(gameObject);

        /// <summary>Adds the components the type's [RequireComponent] names that the object lacks.</summary>
        internal static void AddRequired(GameObject gameObject, Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && gameObject.GetComponent(required) == null) gameObject.AddComponent(required);
                }
            }
        }

        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour behaviour) Enlist(behaviour);
            if (deferWake == 0 && component.gameObject.activeInHierarchy) Wake(component);
        }

        /// <summary>Adds the script to the frame's list, after every script of a lower or equal order.</summary>
        private static void Enlist(MonoBehaviour behaviour)
        {
            // Scripts with the same order run in the order they were added. Unity makes no such
            // promise for scripts that share an order.
            int order = ExecutionOrder(behaviour.GetType());
            int index = behaviours.Count;
            while (index > 0 && ExecutionOrder(behaviours[index - 1].GetType()) > order) index--;
            behaviours.Insert(index, behaviour);
        }

        private static int ExecutionOrder(Type type)
        {
            if (!executionOrders.TryGetValue(type, out int order))
            {
                var attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                order = attribute == null ? 0 : attribute.order;
                executionOrders[type] = order;
            }
            return order;
        }

        /// <summary>Holds back Awake while a copy is being put together.</summary>
        internal static void DeferWake(bool defer) => deferWake += defer ? 1 : -1;

        internal static bool WakeDeferred => deferWake > 0;

        private static void Wake(Component component)
        {
            if (!(component is Behaviour behaviour) || behaviour.isDestroyed) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                if (behaviour is MonoBehaviour script) Call(script, "Awake");
            }
            if (behaviour.enabled && !behaviour.live && !behaviour.isDestroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.live = true;
                if (behaviour is MonoBehaviour script) Call(script, "OnEnable");
            }
        }

        /// <summary>Wakes every component of the object and of its active children.</summary>
        internal static void WakeObject(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy) return;
            foreach (Component component in gameObject.components.ToArray()) Wake(component);
            foreach (Transform child in gameObject.transform.children.ToArray()) WakeObject(child.gameObject);
        }

        private static void Sleep(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is MonoBehaviour script)
                {
                    script.StopAllCoroutines();
                    if (script.live)
                    {
                        script.live = false;
                        Call(script, "OnDisable");
                    }
                }
                else if (component is Behaviour behaviour) behaviour.live = false;
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Sleep(child.gameObject);
            }
        }

        /// <summary>The object became active or inactive in the hierarchy.</summary>
        internal static void HierarchyActivityChanged(GameObject gameObject, bool active)
        {
            if (active)
            {
                if (deferWake == 0) WakeObject(gameObject);
            }
            else Sleep(gameObject);
        }

        /// <summary>A behaviour was turned on or off.</summary>
        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (behaviour.gameObject == null || !behaviour.gameObject.activeInHierarchy || deferWake > 0) return;
            if (behaviour.enabled) Wake(behaviour);
            else if (behaviour.live)
            {
                behaviour.live = false;
                if (behaviour is MonoBehaviour script) Call(script, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
            => pendingDestroy.Add(new KeyValuePair<Object, float>(target, Time.time + Math.Max(0f, delay)));

        private static void DestroyDue()
        {
            KeyValuePair<Object, float>[] due = pendingDestroy.Where(entry => entry.Value <= Time.time + Time.Step / 2f).ToArray();
            foreach (KeyValuePair<Object, float> entry in due)
            {
                pendingDestroy.Remove(entry);
                if (!entry.Key.isDestroyed) DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject gameObject:
                    if (gameObject.activeInHierarchy) Sleep(gameObject);
                    Bury(gameObject);
                    gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
                    gameObject.transform.parentTransform = null;
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform is not allowed; destroy the game object instead.");
                    break;
                case Component component:
                    if (component is MonoBehaviour script)
                    {
                        script.StopAllCoroutines();
                        if (script.live)
                        {
                            script.live = false;
                            Call(script, "OnDisable");
                        }
                        if (script.awoken) Call(script, "OnDestroy");
                        behaviours.Remove(script);
                    }
                    component.gameObject?.components.Remove(component);
                    component.isDestroyed = true;
                    break;
                default:
                    if (target is Texture2D texture) texture.Release();
                    target.isDestroyed = true;
                    break;
            }
        }

        /// <summary>OnDestroy for every woken script of the object and its children, then marks them destroyed.</summary>
        private static void Bury(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform.children.ToArray()) Bury(child.gameObject);
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is MonoBehaviour script)
                {
                    script.StopAllCoroutines();
                    if (script.awoken) Call(script, "OnDestroy");
                    behaviours.Remove(script);
                }
                component.isDestroyed = true;
            }
            gameObject.isDestroyed = true;
            gameObjects.Remove(gameObject);
        }

        /// <summary>Calls the script's message if its class (or a base) declares one.</summary>
        private static void Call(MonoBehaviour script, string message)
        {
            MethodInfo method = FindMessage(script.GetType(), message);
            if (method == null) return;
            try
            {
                object result = method.Invoke(script, null);
                // Any message that returns an IEnumerator starts a coroutine here, Awake and
                // Update included. In Unity, Awake and Update cannot be coroutines, while Start
                // can.
                if (result is IEnumerator routine && !script.isDestroyed) script.StartCoroutine(routine);
            }
            catch (TargetInvocationException thrown)
            {
                Debug.LogException(thrown.InnerException ?? thrown, script);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type at = type; at != null && at != typeof(MonoBehaviour) && found == null; at = at.BaseType)
                found = at.GetMethods(flags).FirstOrDefault(method => method.Name == message && method.GetParameters().Length == 0 && !method.IsGenericMethodDefinition);
            messages[(type, message)] = found;
            return found;
        }

        /// <summary>Runs a coroutine up to its next yield.</summary>
        internal static void Step(Coroutine coroutine)
        {
            while (!coroutine.finished)
            {
                IEnumerator top = coroutine.frames.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception thrown)
                {
                    Debug.LogException(thrown, coroutine.owner);
                    coroutine.Stop();
                    coroutine.owner.coroutines.Remove(coroutine);
                    return;
                }
                if (coroutine.finished) return;
                if (!moved)
                {
                    coroutine.frames.Pop();
                    if (coroutine.frames.Count > 0) continue;
                    coroutine.finished = true;
                    coroutine.owner.coroutines.Remove(coroutine);
                    return;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.frames.Push(nested);
                    continue;
                }
                coroutine.waitingOn = yielded ?? NextFrame;
                coroutine.yieldFrame = Time.frameCount;
                return;
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.coroutines.Count == 0) continue;
                foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                {
                    if (coroutine.finished || behaviour.isDestroyed) continue;
                    object waitingOn = coroutine.waitingOn;
                    bool ready;
                    if (endOfFrame) ready = waitingOn is WaitForEndOfFrame;
                    else if (waitingOn is WaitForEndOfFrame) ready = false;
                    else if (waitingOn is Coroutine inner) ready = inner.finished;
                    else ready = coroutine.yieldFrame < Time.frameCount;
                    if (ready) Step(coroutine);
                }
            }
        }

        private static void RunInitializers(RuntimeInitializeLoadType loadType)
        {
            foreach (Assembly assembly in GameAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException partial)
                {
                    types = partial.Types.Where(type => type != null).ToArray();
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(method, typeof(RuntimeInitializeOnLoadMethodAttribute));
                        if (attribute == null || attribute.loadType != loadType || method.GetParameters().Length != 0) continue;
                        try
                        {
                            method.Invoke(null, null);
                        }
                        catch (TargetInvocationException thrown)
                        {
                            Debug.LogException(thrown.InnerException ?? thrown);
                        }
                    }
                }
            }
        }

        /// <summary>The start program's assembly and every assembly it references, loaded.</summary>
        private static IEnumerable<Assembly> GameAssemblies()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>();
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            while (queue.Count > 0)
            {
                Assembly assembly = queue.Dequeue();
                if (!seen.Add(assembly.FullName)) continue;
                yield return assembly;
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    if (seen.Contains(reference.FullName) || reference.Name.StartsWith("System", StringComparison.Ordinal)
                        || reference.Name == "netstandard" || reference.Name.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
                    try
                    {
                        queue.Enqueue(Assembly.Load(reference));
                    }
                    catch (Exception)
                    {
                        // An assembly that cannot be loaded holds no methods to run.
                    }
                }
            }
        }
    }
}

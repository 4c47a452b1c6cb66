// Stand-in for the Unity engine's object model and player loop: Object, GameObject, Component,
// Transform, RectTransform, MonoBehaviour and coroutines. The engine can't be had here, so this is a
// plain replacement of the members that the project calls; PlayerLoop is the host's side of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Video;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Copies a GameObject with copies of its components under parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // This stub copies only GameObjects, so any other original throws
            // InvalidCastException, unlike Unity, which also clones a component with its object.
            // Components here are shallow MemberwiseClone copies sharing their reference fields,
            // and children are not copied, whereas Unity clones the whole hierarchy.
            GameObject source = (GameObject)(Object)original;
            GameObject copy = new GameObject();
            copy.SetActive(false);
            foreach (Component component in source.components)
                if (!(component is Transform))
                    copy.Add((Component)component.MemberwiseClone());
            copy.transform.position = source.transform.position;
            copy.transform.parent = parent;
            copy.SetActive(source.activeSelf);
            return (T)(Object)copy;
        }

        /// <summary>Runs OnDisable and OnDestroy of a GameObject's behaviours and takes it off its parent.</summary>
        public static void Destroy(Object obj)
        {
            // Destruction here is immediate and applies only to GameObjects: a component passed in
            // is ignored and children are left alone. Unity defers destruction to the end of the
            // frame, also destroys components, and destroys children along with their parent.
            GameObject target = obj as GameObject;
            if (target == null || target.destroyed)
                return;
            target.SetActive(false);
            target.destroyed = true;
            foreach (MonoBehaviour behaviour in target.Behaviours())
            {
                if (behaviour.awoken)
                    behaviour.Call("OnDestroy");
                PlayerLoop.behaviours.Remove(behaviour);
            }
            target.transform.parent = null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public GameObject()
        {
            Add(new Transform());
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Activating runs Awake (once) then OnEnable of each behaviour; deactivating runs OnDisable.</summary>
        public void SetActive(bool value)
        {
            // Only this object's own behaviours are enabled or disabled; unlike Unity, a parent's
            // activation has no effect on its children's behaviours.
            if (activeSelf == value || destroyed)
                return;
            activeSelf = value;
            foreach (MonoBehaviour behaviour in Behaviours())
                if (value)
                    behaviour.Enable();
                else
                    behaviour.Disable();
        }

        internal void Add(Component component)
        {
            component.gameObject = this;
            Transform replaced = component as Transform;
            if (replaced != null)
            {
                components.Remove(transform);
                transform = replaced;
            }
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                PlayerLoop.behaviours.Add(behaviour);
                if (activeSelf)
                    behaviour.Enable();
            }
        }

        internal List<MonoBehaviour> Behaviours()
        {
            return components.OfType<MonoBehaviour>().ToList();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 position;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>The local rectangle, relative to position.</summary>
        public Rect rect;

        /// <summary>Bottom-left, top-left, top-right, bottom-right, as Unity orders them.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // This stub ignores rotation and scale, unlike Unity's, which applies the full
            // transform.
            fourCornersArray[0] = new Vector3(position.x + rect.x, position.y + rect.y, position.z);
            fourCornersArray[1] = new Vector3(position.x + rect.x, position.y + rect.y + rect.height, position.z);
            fourCornersArray[2] = new Vector3(position.x + rect.x + rect.width, position.y + rect.y + rect.height, position.z);
            fourCornersArray[3] = new Vector3(position.x + rect.x + rect.width, position.y + rect.y, position.z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        /// <summary>Runs the routine to its first yield at once; the player loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            PlayerLoop.coroutines.Add(coroutine);
            PlayerLoop.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            PlayerLoop.coroutines.Remove(routine);
        }

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            Call("OnEnable");
        }

        internal void Disable()
        {
            Call("OnDisable");
            PlayerLoop.coroutines.RemoveAll(coroutine => coroutine.owner == this);
        }

        /// <summary>Calls one of the engine's magic methods, found by reflection, as Unity does.</summary>
        internal void Call(string method)
        {
            MethodInfo found = GetType().GetMethod(method,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                found?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        /// <summary>The frame of the last yield: a routine waiting on null resumes in a later frame.</summary>
        internal int frame;
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public class AsyncOperation
    {
        private volatile bool done;

        public bool isDone
        {
            get { return done; }
            internal set { done = value; }
        }
    }

    /// <summary>
    /// The host's side of the stand-in, called by the example and the tests: one RunFrame a frame.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool quitting;
        private static int frameCount;

        /// <summary>A new launch: no scene, time running, no button held, prefs read again from their file.</summary>
        public static void Reset()
        {
            behaviours.Clear();
            coroutines.Clear();
            VideoPlayer.players.Clear();
            quitting = false;
            Time.timeScale = 1f;
            Input.SetMouseButton(false);
            Input.EndFrame();
            PlayerPrefs.Reload();
        }

        /// <summary>Runs one frame of delta seconds; false once the application has quit.</summary>
        public static bool RunFrame(float delta)
        {
            frameCount++;
            Time.unscaledDeltaTime = delta;
            Time.deltaTime = delta * Time.timeScale;

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.gameObject.activeSelf)
                    continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }

            Resume(false);
            foreach (VideoPlayer player in VideoPlayer.players.ToArray())
                player.Advance();
            Resume(true);
            Input.EndFrame();

            if (quitting)
                foreach (MonoBehaviour behaviour in behaviours.ToArray())
                    Object.Destroy(behaviour.gameObject);
            return !quitting;
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                object wait = coroutine.routine.Current;
                // Only null, a finished AsyncOperation and WaitForEndOfFrame ever resume a routine
                // here. Unity also supports other yield instructions, such as WaitForSeconds, and
                // nested coroutines.
                bool ready = endOfFrame
                    ? wait is WaitForEndOfFrame
                    : coroutine.frame < frameCount && (wait == null || (wait as AsyncOperation)?.isDone == true);
                if (ready && coroutines.Contains(coroutine))
                    Step(coroutine);
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (more)
                coroutine.frame = frameCount;
            else
                coroutines.Remove(coroutine);
        }
    }
}

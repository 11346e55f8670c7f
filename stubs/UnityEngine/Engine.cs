// Tient lieu du moteur Unity : boucle de frames, cycle de vie des scripts, coroutines, scènes,
// et la part de l'hôte (clavier, clic, survol, écran texte).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal double resumeAt;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool finished;
        public bool isDone { get => finished; internal set => finished = value; }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> roots = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Coroutine> coroutines = new();
        private static readonly Dictionary<string, Action> scenes = new();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        private static readonly List<Action> posted = new();
        private static readonly HashSet<KeyCode> pressed = new();
        internal static readonly HashSet<KeyCode> keysDown = new();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static int hold;
        private static string pendingScene;
        internal static Thread mainThread;
        internal static double now;

        public static bool Quitting { get; internal set; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        internal static void LoadScene(string name) => pendingScene = name;

        public static GameObject Prefab(GameObject go)
        {
            roots.Remove(go);
            go.asset = true;
            return go;
        }

        public static void Post(Action action)
        {
            lock (posted)
                posted.Add(action);
        }

        public static void Press(KeyCode key)
        {
            lock (pressed)
                pressed.Add(key);
        }

        public static void Run(int framesPerSecond)
        {
            while (!Quitting)
            {
                var start = clock.Elapsed.TotalMilliseconds;
                Frame();
                var left = 1000.0 / framesPerSecond - (clock.Elapsed.TotalMilliseconds - start);
                if (left > 0)
                    Thread.Sleep((int)left);
            }
        }

        public static void Frame()
        {
            mainThread = Thread.CurrentThread;
            var t = clock.Elapsed.TotalSeconds;
            // deltaTime is the raw wall-clock gap between frames with no upper limit, while Unity
            // caps it at Time.maximumDeltaTime.
            Time.deltaTime = (float)(t - now);
            now = t;
            Action[] actions;
            lock (posted)
            {
                actions = posted.ToArray();
                posted.Clear();
            }
            foreach (var action in actions)
                Guard(action);
            lock (pressed)
            {
                keysDown.Clear();
                keysDown.UnionWith(pressed);
                pressed.Clear();
            }
            behaviours.RemoveAll(b => b.Dead);
            foreach (var mb in behaviours.ToArray())
                if (mb.live && !mb.started)
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine)
                        mb.StartCoroutine(routine);
                }
            foreach (var mb in behaviours.ToArray())
                if (mb.live && mb.started)
                    Call(mb, "Update");
            foreach (var c in coroutines.ToArray())
                Step(c);
            coroutines.RemoveAll(c => c.done);
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                foreach (var root in roots.ToArray())
                    if (!root.keep)
                        Destroy(root);
                hold++;
                scenes[name]();
                hold--;
                foreach (var root in roots.ToArray())
                    Sync(root);
            }
        }

        public static void Reset()
        {
            foreach (var root in roots.ToArray())
                Destroy(root);
            coroutines.Clear();
            posted.Clear();
            pendingScene = null;
            Quitting = false;
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: not null } ? e.InnerException : e);
            }
        }

        private static object Call(MonoBehaviour mb, string name)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = mb.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            object result = null;
            if (method != null)
                Guard(() => result = method.Invoke(mb, null));
            return result;
        }

        // Appelle Awake, OnEnable et OnDisable selon l'état actif des objets, comme Unity.
        internal static void Sync(GameObject go)
        {
            if (hold > 0)
                return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                // Awake waits here until the behaviour is enabled as well, whereas Unity calls
                // Awake as soon as the GameObject is active, even while the script itself is
                // disabled.
                var live = !mb.Dead && mb.enabled && go.activeInHierarchy;
                if (live && !mb.awoken)
                {
                    mb.awoken = true;
                    Call(mb, "Awake");
                }
                if (live == mb.live)
                    continue;
                mb.live = live;
                Call(mb, live ? "OnEnable" : "OnDisable");
            }
            foreach (var child in go.children.ToArray())
                Sync(child);
        }

        /// <summary>
        /// Destruction takes effect at once: OnDisable runs, the object is unlinked and it reads as
        /// null right away, whereas Unity delays actual destruction until after the current Update
        /// loop.
        /// </summary>
        internal static void Destroy(Object o)
        {
            if (!o)
                return;
            if (o is Component c)
            {
                c.destroyed = true;
                Sync(c.gameObject);
                c.gameObject.components.Remove(c);
                return;
            }
            var go = (GameObject)o;
            MarkDestroyed(go);
            Sync(go);
            if (go.up != null)
                go.up.children.Remove(go);
            roots.Remove(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            go.children.ForEach(MarkDestroyed);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            if (c.done || !c.owner || !c.owner.gameObject.activeInHierarchy)
            {
                c.done = true;
                return;
            }
            var ready = c.wait switch
            {
                WaitForSeconds => now >= c.resumeAt,
                WaitUntil w => w.predicate(),
                Coroutine other => other.done,
                AsyncOperation op => op.isDone,
                _ => true
            };
            if (ready)
                Advance(c);
        }

        private static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
                return;
            }
            c.wait = c.routine.Current;
            if (c.wait is WaitForSeconds w)
                c.resumeAt = now + w.seconds;
            if (c.wait is IEnumerator nested)
                c.wait = c.owner.StartCoroutine(nested);
        }

        // Copie un objet avec ses enfants et ses composants ; les références internes pointent vers les copies.
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            hold++;
            var copy = CopyTree(original, map);
            foreach (var (from, to) in map)
                if (from is Component)
                    CopyFields(from, to, map);
            copy.transform.SetParent(parent, false);
            hold--;
            Sync(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in original.children)
                CopyTree(child, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            var ownType = typeof(Engine).Assembly;
            for (var type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var stub = type.Assembly == ownType;
                    // For types outside this assembly only public fields are copied, so a private
                    // field marked SerializeField keeps its default on the copy, where Unity would
                    // copy it.
                    if (!stub && !field.IsPublic)
                        continue;
                    var value = field.GetValue(from);
                    switch (value)
                    {
                        case Object o:
                            value = map.GetValueOrDefault(o, o);
                            break;
                        case UnityEvent e:
                            value = e.Clone(map);
                            break;
                        case Array a when a.GetType().GetElementType()!.IsSubclassOf(typeof(Object)):
                            var array = (Array)a.Clone();
                            for (var i = 0; i < array.Length; i++)
                                if (array.GetValue(i) is Object item)
                                    array.SetValue(map.GetValueOrDefault(item, item), i);
                            value = array;
                            break;
                        case string or ValueType or null:
                            break;
                        // Other reference values, such as lists or plain serializable classes, are
                        // shared between original and copy, where Unity's serialization gives the
                        // copy its own deep copy; Object references inside such a list are not
                        // remapped either.
                        default:
                            if (stub)
                                continue;
                            break;
                    }
                    field.SetValue(to, value);
                }
        }

        // La part de l'hôte : l'écran texte, le clic et le survol.
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var mb in behaviours.ToArray())
            {
                mb.gui.Clear();
                if (!mb.live)
                    continue;
                GUILayout.owner = mb;
                Call(mb, "OnGUI");
            }
            GUILayout.owner = null;
            foreach (var root in roots.ToArray())
                Draw(root, 0, sb);
            return sb.ToString();
        }

        private static void Draw(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy)
                return;
            sb.Append(new string(' ', depth * 2)).Append($"[{go.id}] {go.name}");
            foreach (var c in go.components)
                sb.Append(c.Describe());
            sb.AppendLine();
            foreach (var child in go.children)
                Draw(child, depth + 1, sb);
        }

        private static IEnumerable<GameObject> Active(GameObject go) =>
            go.activeInHierarchy ? go.children.SelectMany(Active).Prepend(go) : Enumerable.Empty<GameObject>();

        public static GameObject Find(string numberOrName)
        {
            var all = roots.ToArray().SelectMany(Active).ToList();
            if (int.TryParse(numberOrName, out var id))
                return all.FirstOrDefault(go => go.id == id);
            var named = all.Where(go => go.name == numberOrName).ToList();
            return named.Count == 1 ? named[0] : null;
        }

        public static bool Click(GameObject go)
        {
            var button = go ? go.GetComponent<Button>() : null;
            if (!button || !button.enabled || !button.interactable || !go.activeInHierarchy)
                return false;
            Guard(button.onClick.Invoke);
            return true;
        }

        public static bool Hover(GameObject go, bool enter)
        {
            var handlers = go ? go.components.Where(c => enter ? c is IPointerEnterHandler : c is IPointerExitHandler).ToList() : new List<Component>();
            foreach (var handler in handlers)
                Guard(() =>
                {
                    if (enter)
                        ((IPointerEnterHandler)handler).OnPointerEnter(new PointerEventData());
                    else
                        ((IPointerExitHandler)handler).OnPointerExit(new PointerEventData());
                });
            return handlers.Count > 0;
        }
    }
}

// Stand-in for the Unity player's run-time: the one static world of objects, the lifecycle
// messages (Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable), coroutines,
// Invoke, end-of-frame Destroy, Instantiate's cloning and the frame loop on a simulated clock.
// Own code, written from what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<Object> to_destroy = new List<Object>();
        internal static int building;
        internal static int frame;
        internal static int fixed_step;

        internal sealed class PendingInvoke
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float at;
            internal PendingInvoke(MonoBehaviour owner, string method, float at) { this.owner = owner; this.method = method; this.at = at; }
        }

        internal static void Clear()
        {
            foreach (var go in objects.ToArray()) go.MarkDestroyed();
            foreach (var mb in behaviours) mb.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            to_destroy.Clear();
            building = 0;
            Object.next_id = 0;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            if (methods.TryGetValue((type, name), out m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsGenericMethod) { m = mi; break; }
                if (m != null) break;
            }
            methods[(type, name)] = m;
            return m;
        }

        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            var ps = m.GetParameters();
            try
            {
                var result = m.Invoke(mb, ps.Length == 0 ? null : new[] { arg });
                // Any message that returns an IEnumerator is started here as a coroutine while the
                // object is active in the hierarchy, so Awake, OnEnable and Update can be
                // coroutines in this stub, unlike Unity, which reports a script error for those
                // and runs only Start and a few event messages as coroutines.
                if (result is IEnumerator e && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        internal static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.gameObject.activeInHierarchy; }

        // ---- activation ----
        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (var c in root.transform.children.ToArray())
                foreach (var go in Tree(c.gameObject)) yield return go;
        }

        internal static void OnCreated(GameObject go)
        {
            if (building == 0 && go.activeInHierarchy) Activate(go);
        }

        internal static void OnAdded(Component c)
        {
            if (building == 0 && c is MonoBehaviour mb && Live(mb)) Wake(mb);
        }

        internal static void OnActiveChanged(GameObject go, bool now_active)
        {
            if (building > 0) return;
            if (now_active) Activate(go);
            else
                foreach (var g in Tree(go))
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb)
                        {
                            StopCoroutines(mb, x => true);
                            if (mb.on_enabled) { mb.on_enabled = false; Send(mb, "OnDisable"); }
                        }
        }

        internal static void Activate(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in Tree(root))
                foreach (var c in g.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            foreach (var mb in list)
                if (Live(mb)) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (Live(mb) && mb.enabled && !mb.on_enabled)
            {
                mb.on_enabled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void OnEnabledChanged(MonoBehaviour mb)
        {
            if (building > 0 || !Live(mb) || !mb.awoken) return;
            if (mb.enabled && !mb.on_enabled) { mb.on_enabled = true; Send(mb, "OnEnable"); }
            else if (!mb.enabled && mb.on_enabled) { mb.on_enabled = false; Send(mb, "OnDisable"); }
        }

        // ---- finding ----
        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- destroy ----
        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null)) return;
            if (!to_destroy.Contains(obj)) to_destroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) OnActiveChanged(go, false);
                foreach (var g in Tree(go))
                {
                    foreach (var c in g.components)
                    {
                        if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
                        c.destroyed = true;
                    }
                    g.MarkDestroyed();
                    objects.Remove(g);
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, x => true);
                    if (mb.on_enabled) Send(mb, "OnDisable");
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!Live(owner))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner && !co.done && match(co)) co.done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waiting = y;
                co.wait_frame = frame + 1;
                co.wait_fixed_step = fixed_step + 1;
                if (y is WaitForSeconds ws) co.wait_until = Time.time + ws.seconds;
                else if (y is WaitForSecondsRealtime wr) co.wait_until = Time.realtimeSinceStartup + wr.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool fixed_phase)
        {
            var w = co.waiting;
            if (w is WaitForFixedUpdate) return fixed_phase && fixed_step >= co.wait_fixed_step;
            if (fixed_phase || frame < co.wait_frame) return false;
            if (w is WaitForSeconds) return Time.time >= co.wait_until;
            if (w is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= co.wait_until;
            if (w is Coroutine other) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        static void RunCoroutines(bool fixed_phase)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && Ready(co, fixed_phase)) Step(co);
            coroutines.RemoveAll(c => c.done);
        }

        // ---- cloning ----
        internal static Object Clone(Object original, Transform parent, bool keep_world)
        {
            var src_go = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            building++;
            GameObject root;
            try
            {
                root = CloneTree(src_go, map);
                root.name = src_go.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, false);
                if (keep_world)
                {
                    root.transform.position = src_go.transform.position;
                    root.transform.rotation = src_go.transform.rotation;
                }
                foreach (var pair in map)
                    if (pair.Key is Component sc && !(sc is Transform)) Serializer.Copy(sc, (Component)pair.Value, map);
            }
            finally { building--; }
            if (root.activeInHierarchy) Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.layer = src.layer;
            go.tag = src.tag;
            if (src.transform is RectTransform) go.AddComponent<RectTransform>();
            var st = src.transform;
            Serializer.Copy(st, go.transform, map);
            map[src] = go;
            map[st] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
            }
            foreach (var child in st.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            if (!src.activeSelf) go.SetActive(false);
            return go;
        }

        // ---- the frame loop ----
        internal static void RunFrame(float dt)
        {
            frame++;
            Time.BeginFrame(dt);

            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && mb.enabled && !mb.started) { mb.started = true; Send(mb, "Start"); }

            while (Time.NextFixedStep())
            {
                fixed_step++;
                foreach (var mb in behaviours.ToArray())
                    if (Live(mb) && mb.enabled && mb.started) Send(mb, "FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                RunCoroutines(true);
            }
            Time.EndFixedSteps();

            foreach (var mb in behaviours.ToArray())
            {
                if (!Live(mb) || !mb.enabled) continue;
                if (!mb.started) { mb.started = true; Send(mb, "Start"); }
                Send(mb, "Update");
            }

            RunCoroutines(false);

            foreach (var inv in invokes.ToArray())
            {
                if (Time.time < inv.at) continue;
                invokes.Remove(inv);
                if (!inv.owner.destroyed) Send(inv.owner, inv.method);
            }

            SceneManager.Progress();
            Animator.AdvanceAll();

            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && mb.enabled && mb.started) Send(mb, "LateUpdate");

            foreach (var o in to_destroy.ToArray()) DestroyNow(o);
            to_destroy.Clear();
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void Broadcast(string message, object arg)
        {
            foreach (var mb in behaviours.ToArray())
                if (Live(mb)) Send(mb, message, arg);
        }
    }
}

// Stand-in for Unity's native engine loop (engine not available): object registry, lifecycle messages (OnGUI once a frame), delayed destroy, main-thread SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
        /// <summary>
        /// The callback runs at once on the calling thread; Unity's context does that only on the
        /// main thread, and from other threads it queues the callback and waits.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        internal void Pump()
        {
            int n; lock (queue) n = queue.Count;
            for (int i = 0; i < n; i++)
            {
                (SendOrPostCallback d, object s) item; lock (queue) item = queue.Dequeue();
                try { item.d(item.s); } catch (Exception e) { Debug.LogException(e); }
            }
        }
        internal void Clear() { lock (queue) queue.Clear(); }
    }

    static class Engine
    {
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnGUI, OnDestroy;
            public bool Ticks => Start != null || Update != null || FixedUpdate != null || LateUpdate != null || OnGUI != null;
        }
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();
        internal static readonly MainThreadContext Context = new MainThreadContext();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Component> ticking = new List<Component>();
        static readonly List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();
        internal static SceneData buildScene;
        internal static List<GameObject> buildList;
        internal static int assetDepth;

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != Context) SynchronizationContext.SetSynchronizationContext(Context);
        }

        internal static Messages For(Type t)
        {
            if (messages.TryGetValue(t, out var m)) return m;
            MethodInfo F(string n)
            {
                for (var x = t; x != null && x != typeof(Component) && x != typeof(Object); x = x.BaseType)
                {
                    var mi = x.GetMethod(n, All, null, Type.EmptyTypes, null);
                    if (mi != null) return mi;
                }
                return null;
            }
            m = new Messages
            {
                Awake = F("Awake"), OnEnable = F("OnEnable"), OnDisable = F("OnDisable"), Start = F("Start"),
                Update = F("Update"), FixedUpdate = F("FixedUpdate"), LateUpdate = F("LateUpdate"), OnGUI = F("OnGUI"), OnDestroy = F("OnDestroy")
            };
            return messages[t] = m;
        }

        static readonly Dictionary<MethodInfo, Func<Component, object>> callers = new Dictionary<MethodInfo, Func<Component, object>>();
        static Func<Component, object> Caller(MethodInfo mi)
        {
            if (callers.TryGetValue(mi, out var f)) return f;
            var p = System.Linq.Expressions.Expression.Parameter(typeof(Component));
            var call = System.Linq.Expressions.Expression.Call(System.Linq.Expressions.Expression.Convert(p, mi.DeclaringType), mi);
            System.Linq.Expressions.Expression body = mi.ReturnType == typeof(void)
                ? System.Linq.Expressions.Expression.Block(call, System.Linq.Expressions.Expression.Constant(null))
                : System.Linq.Expressions.Expression.Convert(call, typeof(object));
            return callers[mi] = System.Linq.Expressions.Expression.Lambda<Func<Component, object>>(body, p).Compile();
        }

        internal static void Send(Component c, MethodInfo mi)
        {
            if (mi == null) return;
            try
            {
                if (Caller(mi)(c) is System.Collections.IEnumerator e && c is MonoBehaviour mb && !mb.destroyed) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Debug.LogException(ex is TargetInvocationException t && t.InnerException != null ? t.InnerException : ex); }
        }

        /// <summary>
        /// When no parameterless method has the name, nothing is called and nothing is logged;
        /// Unity logs an error when Invoke names such a method.
        /// </summary>
        internal static void CallByName(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                foreach (var mi in t.GetMethods(All))
                {
                    if (mi.Name != name || mi.GetParameters().Length != 0) continue;
                    try { mi.Invoke(target, null); }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                    return;
                }
        }

        internal static void InitNew(GameObject g)
        {
            g.isAsset = assetDepth > 0;
            if (!g.isAsset) g.sceneData = buildScene ?? SceneManager.ActiveData;
            if (buildList != null && !g.isAsset) { g.constructing = true; buildList.Add(g); }
            objects.Add(g);
        }
        internal static void FinishConstruction(List<GameObject> made)
        {
            foreach (var g in made) g.constructing = false;
            var set = new HashSet<GameObject>(made);
            foreach (var g in made)
                if (!g.destroyed && (g.tr.parentT == null || !set.Contains(g.tr.parentT.go)) && g.activeInHierarchy) Activate(g);
        }
        internal static void Register(Component c)
        {
            components.Add(c);
            if (For(c.GetType()).Ticks) ticking.Add(c);
        }

        internal static void Awaken(Component c)
        {
            if (!c.awoken) { c.awoken = true; Send(c, For(c.GetType()).Awake); }
            if (c is Behaviour b && b.enabled && !c.destroyed && c.go.activeInHierarchy) CallEnable(b);
        }
        internal static void CallEnable(Behaviour b)
        {
            if (b.onEnableCalled) return;
            b.onEnableCalled = true;
            Send(b, For(b.GetType()).OnEnable);
        }
        internal static void CallDisable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, For(b.GetType()).OnDisable);
        }
        internal static void ActivityChanged(GameObject g, bool nowActive)
        {
            if (!g.Live) return;
            if (nowActive) Activate(g); else Deactivate(g);
        }
        static void Activate(GameObject g)
        {
            if (!g.Live || !g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray())
                if (!c.destroyed && g.activeInHierarchy) Awaken(c);
            foreach (var ch in g.tr.children.ToArray()) if (ch.go.activeSelf) Activate(ch.go);
        }
        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (c is Behaviour b) CallDisable(b);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
            foreach (var ch in g.tr.children.ToArray()) if (ch.go.activeSelf) Deactivate(ch.go);
        }

        static bool Runs(Component c) =>
            !c.destroyed && c.go.Live && c.awoken && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
        internal static void StartPass()
        {
            for (int round = 0; round < 10; round++)
            {
                bool any = false;
                foreach (var c in ticking.ToArray())
                    if (!c.started && Runs(c) && !Doomed(c)) { c.started = true; any = true; Send(c, For(c.GetType()).Start); }
                if (!any) break;
            }
        }
        internal static void Tick(Func<Messages, MethodInfo> pick)
        {
            foreach (var c in ticking.ToArray())
                if (c.started && Runs(c)) Send(c, pick(For(c.GetType())));
        }

        // Destroyed this frame (e.g. in its Awake): Unity does not start it.
        static bool Doomed(Component c) =>
            pendingDestroy.Any(p => p.due <= Time.timeD + 1e-6 && (ReferenceEquals(p.obj, c) || p.obj is GameObject g && c.go.tr.IsChildOf(g.tr)));
        internal static void QueueDestroy(Object o, float t)
        {
            pendingDestroy.Add((o, Time.timeD + Math.Max(0f, t)));
        }
        internal static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroy.Where(p => p.due <= Time.timeD + 1e-6).ToList();
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.due <= Time.timeD + 1e-6);
                foreach (var p in due) DestroyNow(p.obj);
            }
            if (!anyDestroyed) return;
            anyDestroyed = false;
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
            ticking.RemoveAll(c => c.destroyed);
        }
        static bool anyDestroyed;

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            anyDestroyed = true;
            if (o is GameObject g) DestroyGameObject(g);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is Behaviour b && c.go.Live) CallDisable(b);
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
                if (c.awoken && c.go.Live) Send(c, For(c.GetType()).OnDestroy);
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }
        static void DestroyGameObject(GameObject g)
        {
            if (g.destroyed) return;
            if (g.Live && g.activeInHierarchy) Deactivate(g);
            DestroyTree(g);
            var p = g.tr.parentT;
            if (p != null) p.children.Remove(g.tr);
        }
        static void DestroyTree(GameObject g)
        {
            bool live = g.Live;
            // As in Unity, the object's components are still there for each other's OnDestroy.
            foreach (var c in g.components.ToArray())
            {
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
                if (live && c.awoken) Send(c, For(c.GetType()).OnDestroy);
            }
            foreach (var c in g.components) c.destroyed = true;
            foreach (var ch in g.tr.children.ToArray()) DestroyTree(ch.go);
            g.destroyed = true;
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => g.Live).ToArray();
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return LiveObjects().Where(g => includeInactive || g.activeInHierarchy).ToArray();
            return components.Where(c => !c.destroyed && c.go.Live && type.IsInstanceOfType(c) && (includeInactive || c.go.activeInHierarchy)).ToArray();
        }

        internal static void ResetAll()
        {
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.tr.parentT == null) DestroyNow(g);
            foreach (var g in objects) g.destroyed = true;
            foreach (var c in components) c.destroyed = true;
            objects.Clear(); components.Clear(); ticking.Clear(); pendingDestroy.Clear();
            buildScene = null; buildList = null; assetDepth = 0;
            Context.Clear();
        }
    }
}

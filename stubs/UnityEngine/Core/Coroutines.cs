// Stand-in for Unity's coroutine scheduler, yield instructions and Invoke timers (engine not available).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double waitUntil;
        internal int waitFrame, fixedMark;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public float waitTime { get; set; }
        /// <summary>
        /// The deadline is fixed here when the object is built, and changing waitTime afterwards
        /// does not move it. Unity starts the realtime wait when keepWaiting is first checked and
        /// uses the waitTime set by then.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTimeD + time; }
        public override bool keepWaiting => Time.unscaledTimeD + 1e-6 < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    enum Phase { Fixed, Update, End }

    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        internal static int fixedSteps;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done && c.stack.Count > 0)
            {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                if (y is Coroutine co && co.done) continue;
                c.wait = y;
                c.waitFrame = Time.frameCount;
                c.fixedMark = fixedSteps;
                if (y is WaitForSeconds ws) c.waitUntil = Time.timeD + ws.seconds;
                return;
            }
            Finish(c);
            foreach (var w in running.ToArray())
                if (!w.done && w.wait == c) Advance(w);
        }
        static void Finish(Coroutine c) { c.done = true; c.stack.Clear(); }

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return phase == Phase.End;
                case WaitForFixedUpdate _: return phase == Phase.Fixed && fixedSteps > c.fixedMark;
                case WaitForSeconds _: return phase == Phase.Update && Time.frameCount > c.waitFrame && Time.timeD + 1e-6 >= c.waitUntil;
                case Coroutine co: return phase == Phase.Update && co.done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                case CustomYieldInstruction cy: return phase == Phase.Update && Time.frameCount > c.waitFrame && !cy.keepWaiting;
                default: return phase == Phase.Update && Time.frameCount > c.waitFrame;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (var c in running.ToArray())
                if (!c.done && Ready(c, phase)) Advance(c);
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c) { if (c != null && c.owner == owner) Finish(c); }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.Where(c => c.owner == owner && c.root == routine).ToArray()) Finish(c);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.Where(c => c.owner == owner).ToArray()) Finish(c);
        }
        internal static void Clear() { foreach (var c in running) Finish(c); running.Clear(); fixedSteps = 0; }
    }

    static class Invoker
    {
        sealed class Entry { public MonoBehaviour mb; public string name; public double due; public float rate; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string name, float time, float rate) =>
            entries.Add(new Entry { mb = mb, name = name, due = Time.timeD + time, rate = rate });
        internal static void Cancel(MonoBehaviour mb, string name) => entries.RemoveAll(e => e.mb == (object)mb && (name == null || e.name == name));
        internal static bool IsInvoking(MonoBehaviour mb, string name) => entries.Any(e => e.mb == (object)mb && (name == null || e.name == name));
        internal static void Run()
        {
            foreach (var e in entries.ToArray())
            {
                if (e.mb.destroyed) { entries.Remove(e); continue; }
                if (Time.timeD + 1e-6 < e.due || !entries.Contains(e)) continue;
                if (e.rate > 0f) e.due += e.rate; else entries.Remove(e);
                Engine.CallByName(e.mb, e.name);
            }
        }
        internal static void Clear() => entries.Clear();
    }
}

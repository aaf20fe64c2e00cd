// Stand-in for Unity's UnityEngine.Events (engine not available): UnityAction delegates and UnityEvents holding their runtime
// listeners (not copied by Instantiate) and their persistent ones, the calls an inspector wires (copied, their targets into the clone).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // The calls an inspector wires, kept by every UnityEvent.
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();
        protected void InvokePersistent()
        {
            foreach (PersistentCall call in persistentCalls) call.Invoke();
        }
        internal void AddPersistent(Delegate call, object[] arguments) =>
            persistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name, arguments = arguments });
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void RemoveListener(UnityAction call) => calls -= call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke()
        {
            InvokePersistent();
            calls?.Invoke();
        }
    }

    // A call on a method of the target, by name, with its fixed arguments.
    [Serializable]
    class PersistentCall
    {
        public Object target;
        public string methodName;
        public object[] arguments;

        public void Invoke()
        {
            if (target == null) return;
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { method.Invoke(target, arguments); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void RemoveListener(UnityAction<T0> call) => calls -= call;
        public void RemoveAllListeners() => calls = null;
        public void Invoke(T0 arg0)
        {
            InvokePersistent();
            calls?.Invoke(arg0);
        }
    }
}

// Stand-in for the editor's UnityEventTools: the host wires a button's persistent calls as the inspector does.
namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) => unityEvent.AddPersistent(call, null);

        public static void AddIntPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction<int> call, int argument) =>
            unityEvent.AddPersistent(call, new object[] { argument });

        public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call) => unityEvent.AddPersistent(call, null);

        public static void AddBoolPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction<bool> call, bool argument) =>
            unityEvent.AddPersistent(call, new object[] { argument });
    }
}

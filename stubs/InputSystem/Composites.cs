// Stand-in for the Input System's binding composites: the composite base class, its context (part values the host gives) and the layout attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public abstract class InputBindingComposite<TValue> where TValue : struct
    {
        public abstract TValue ReadValue(ref InputBindingCompositeContext context);
    }

    public struct InputBindingCompositeContext
    {
        /// <summary>
        /// Part values reach the context here only through AddPartValue; in the Input System the
        /// context reads them from the live state of the controls bound to each part.
        /// </summary>
        private Dictionary<int, List<object>> parts;

        // Host: a value of one control bound to the part.
        public void AddPartValue(int partNumber, object value)
        {
            parts ??= new Dictionary<int, List<object>>();
            if (!parts.TryGetValue(partNumber, out var list)) parts[partNumber] = list = new List<object>();
            list.Add(value);
        }

        public TValue ReadValue<TValue>(int partNumber) where TValue : struct, IComparable<TValue> =>
            ReadValue<TValue, Comparer<TValue>>(partNumber, Comparer<TValue>.Default);

        // The part's value is the greatest among its controls.
        public TValue ReadValue<TValue, TComparer>(int partNumber, TComparer comparer = default)
            where TValue : struct where TComparer : IComparer<TValue>
        {
            if (parts == null || !parts.TryGetValue(partNumber, out var list)) return default;
            TValue result = (TValue)list[0];
            foreach (TValue v in list)
                if (comparer.Compare(v, result) > 0) result = v;
            return result;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct Vector2MagnitudeComparer : IComparer<Vector2>
    {
        public int Compare(Vector2 x, Vector2 y) => x.sqrMagnitude.CompareTo(y.sqrMagnitude);
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InputControlAttribute : Attribute
    {
        /// <summary>
        /// Only layout is offered here; the Input System's attribute also carries name, usage,
        /// processors, display names and more.
        /// </summary>
        public string layout { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayStringFormatAttribute : Attribute
    {
        public DisplayStringFormatAttribute(string formatString) { this.formatString = formatString; }
        public string formatString { get; }
    }
}

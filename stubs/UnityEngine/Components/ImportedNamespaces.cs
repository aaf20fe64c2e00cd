// Stand-in for Unity namespaces the game only imports (engine not available): one plain type each so the using directives resolve.
namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        /// <summary>
        /// Discards oldName, which Unity keeps to read data saved under it.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.SubsystemsImplementation
{
    public abstract class SubsystemProvider { }
}

// Stand-in for Unity's Light (no rendering): keeps its intensity.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}

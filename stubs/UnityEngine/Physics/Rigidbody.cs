// Stand-in for Unity's Rigidbody and Collision (engine not available): keeps velocity and moves its transform by it
// each fixed step (a hook in EngineHost.FixedStepHooks, after the scripts' FixedUpdate) unless kinematic; forces (unit
// mass) change the velocity at the next step. No gravity or contacts: the host raises collision callbacks with a Collision.
namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        Vector3 force;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        static readonly System.Collections.Generic.List<Rigidbody> bodies = new System.Collections.Generic.List<Rigidbody>();
        static Rigidbody() { EngineHost.FixedStepHooks.Add(Simulate); }
        public Rigidbody() { bodies.Add(this); }

        public void AddForce(Vector3 f) { if (!isKinematic) force += f; }

        static void Simulate()
        {
            bodies.RemoveAll(rb => rb.destroyed);
            foreach (Rigidbody rb in bodies.ToArray()) if (rb.go.Live && rb.go.activeInHierarchy) rb.Step();
        }

        void Step()
        {
            if (isKinematic) { force = Vector3.zero; return; }
            float dt = Time.fixedDeltaTime;
            velocity += force * dt;
            force = Vector3.zero;
            transform.position += velocity * dt;
        }
    }

    public class Collision
    {
        public Collision(Collider collider) { this.collider = collider; }

        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }
}

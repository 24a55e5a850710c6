// Stand-in for Unity: Rigidbody and ForceMode; forces accumulate until Physics.Simulate integrates them.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, mass is fixed at 1 with no setter, and bodies move only when Physics.Simulate
    /// calls Integrate.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        private Vector3 acceleration, velocityChange;

        public float mass { get; } = 1f;
        [field: SerializeField] public bool useGravity { get; set; } = true;
        public Vector3 linearVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) acceleration += force / mass;
            else if (mode == ForceMode.Acceleration) acceleration += force;
            else if (mode == ForceMode.Impulse) velocityChange += force / mass;
            else velocityChange += force;
        }

        internal void Integrate(float dt)
        {
            linearVelocity += acceleration * dt + velocityChange + (useGravity ? Physics.gravity * dt : Vector3.zero);
            position += linearVelocity * dt;
            acceleration = velocityChange = Vector3.zero;
        }
    }
}

// Stand-in for UnityEngine.Rigidbody2D: keeps its velocity and moves its transform by it each physics step
// (in EngineLoop.Step, after the FixedUpdate messages); forces change the velocity; no gravity, collisions or rotation.
namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [System.Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public sealed class Rigidbody2D : Component
    {
        private Vector2 _velocity;

        public float mass = 1f;
        public float drag;
        public float angularVelocity;
        public RigidbodyType2D bodyType;
        public RigidbodyConstraints2D constraints;

        public Vector2 velocity
        {
            get { return bodyType == RigidbodyType2D.Static ? Vector2.zero : _velocity; }
            set { _velocity = value; }
        }

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position) { this.position = position; }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            float m = mass > 0f ? mass : 1f;
            velocity = _velocity + (mode == ForceMode2D.Impulse ? force / m : force * Time.deltaTime / m);
        }

        // Without torque the point of application does not matter.
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) { AddForce(force, mode); }

        // Putting a body to sleep clears its motion; a new velocity or force wakes it.
        public void Sleep() { _velocity = Vector2.zero; angularVelocity = 0f; }

        public void WakeUp() { }

        internal void Step(float dt)
        {
            if (bodyType == RigidbodyType2D.Static || dt <= 0f) return;
            if (bodyType == RigidbodyType2D.Dynamic && drag > 0f) _velocity *= 1f / (1f + dt * drag);
            Vector2 v = _velocity;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
            if (v.x != 0f || v.y != 0f) transform.position += new Vector3(v.x * dt, v.y * dt, 0f);
        }
    }
}

// Stand-in for UnityEngine.Rigidbody2D and joints: stores values, no dynamics (forces change velocity only; MovePosition moves).
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public sealed class Rigidbody2D : Component
    {
        private Vector2 m_Velocity;

        // As Unity, a destroyed body throws MissingReferenceException.
        public Vector2 velocity
        {
            get => Alive().m_Velocity;
            set => Alive().m_Velocity = value;
        }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        public bool isKinematic { get; set; }

        private Rigidbody2D Alive() => IsAlive(this)
            ? this
            : throw new MissingReferenceException("The object of type 'Rigidbody2D' has been destroyed but you are still trying to access it.");

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 position) => this.position = position;

        public void MoveRotation(float angle) => transform.rotation = Quaternion.Euler(0f, 0f, angle);

        // Velocity changes by the force over mass (times the fixed step for a continuous force); nothing integrates it.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic || mass <= 0f) return;
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }

        // Contacts of the solid colliders attached to this body.
        public int GetContacts(ContactPoint2D[] contacts)
            => Physics2D.FillContacts(GetComponentsInChildren<Collider2D>().Where(c => c.attachedRigidbody == this), this, contacts);
    }

    public class HingeJoint2D : Behaviour
    {
    }
}

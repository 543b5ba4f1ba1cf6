/*
 * Disables every assigned 2D hinge joint when Break is called, which removes the constraints they
 * applied.
 */
using UnityEngine;

namespace JalneNix.Objects
{
    public class BridgeBreaker : MonoBehaviour
    {
        [SerializeField] private HingeJoint2D[] joints;
        public void Break()
        {
            foreach (var joint in joints)
            {
                joint.enabled = false;
            }
        }
    }
}

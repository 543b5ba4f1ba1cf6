/*
 * Relays a laser request to the serialized LaserIrradiator: PointLaser calls TargetPlayer, and
 * Start and Update do nothing.
 */
using UnityEngine;
using JalneNix.Objects;

namespace JalneNix.Entities
{
    public class AmorphousBetaChildUnit : MonoBehaviour
    {
        [SerializeField] private LaserIrradiator _LaserIrradiator = default;

        private void Start()
        {
        }

        private void Update()
        {
        }

        public void PointLaser()
        {
            _LaserIrradiator.TargetPlayer();
        }
    }
}

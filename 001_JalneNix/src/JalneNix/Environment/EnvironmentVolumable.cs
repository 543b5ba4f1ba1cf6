/*
 * Base for anything an area fades with its 0 to 1 volume.
 */
using UnityEngine;

namespace JalneNix.Environment
{
    public class EnvironmentVolumable : MonoBehaviour
    {
        public virtual float Volume { get; set; }
    }
}

/*
 * Destroys its own GameObject after the Animator's current state on layer Layer has sat at or past
 * its end for more than Grace seconds.
 */
using UnityEngine;

namespace Seldemex.Utilities 
{
    public class AnimatorAutoDestroy : MonoBehaviour
    {
        [SerializeField] private Animator Target;

        [SerializeField] private int Layer;

        [SerializeField] private float Grace = 1f;

        private float animationStopTime = float.MaxValue;

        private void Start()
        {
            if (!Target)
            {
                Target = GetComponent<Animator>();
            }
        }

        private void Update()
        {
            if (!Target)
            {
                return;
            }
            
            if (Target.GetCurrentAnimatorStateInfo(Layer).normalizedTime >= 1f)
            {
                // animationStopTime holds the last frame the state was still playing. With Grace 1
                // and the last playing frame at 2.98 s, the object goes on the first frame after
                // 3.98 s.
                if (Time.time - animationStopTime > Grace)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                animationStopTime = Time.time;
            }
        }

    }
}

using UnityEngine;
using UnityEngine.Events;


namespace Seldemex.Utilities
{
    /**
     * AnimationClipにUnityEvent呼び出しを登録できないので、迂回する
     */
    public class AnimationEventHost : MonoBehaviour
    {
        [SerializeField] private UnityEvent Event;
        /// <summary>
        /// Animation events call methods by name; point one here to run the serialized Event.
        /// </summary>
        public void InvokeAnimationEventHost()
        {
            Event.Invoke();
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}

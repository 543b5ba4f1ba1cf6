using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace JalneNix.Environment
{
    [RequireComponent(typeof(PostProcessVolume))]
    public class PPSVolumeController : MonoBehaviour
    {
        [SerializeField] private PostProcessVolume PPVolume;
        
        /// <summary>
        /// Maps the area volume straight onto the post-process weight, so 0 gives no effect and 1
        /// applies it fully.
        /// </summary>
        public float Volume
        {
            get
            {
                return  PPVolume.weight;
            }
            set
            {
                PPVolume.weight = value;
            }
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

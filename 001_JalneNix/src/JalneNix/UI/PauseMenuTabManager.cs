using UnityEngine;

namespace JalneNix.UI
{
    public class PauseMenuTabManager : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
        
        }

        // Update is called once per frame
        void Update()
        {
        
        }

        /// <summary>
        /// Tab selection hook; the selected item is not used.
        /// </summary>
        public void OnSelectedItemChanged(UIOperation.DynamicMenuItemButton item)
        {
            
        }
    }
}

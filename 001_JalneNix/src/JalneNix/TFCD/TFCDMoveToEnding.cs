/*
 * Unloads the main system when one exists, then loads the scene named in the inspector, replacing
 * the current scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalneNix.TFCD
{
    public class TFCDMoveToEnding : MonoBehaviour
    {
        [SerializeField]
        string SceneNameToLoad = "TFCD_Ending";

        public void MoveToEnding()
        {
            if (MainSystem.Instance) { MainSystem.Instance.Unload(); }
            SceneManager.LoadScene(SceneNameToLoad);
        }
    }
}

/*
 * Interactable that moves the player to a named area and save point through MainSystem when acted
 * on.
 */
using System;
using Cysharp.Threading.Tasks;
using JalneNix.Operation;
using UnityEngine;

namespace JalneNix.Objects
{
    public class FieldWarp : MonoBehaviour, IActable
    {
        [SerializeField] private ActionInfo actionInfo;

        [SerializeField] string areaName;
        [SerializeField] string savePointName;
        
        public ActionInfo ActionInfo => actionInfo;

        public void Act()
        {
            // Started without being awaited, so Act returns before the warp completes.
            Warp().Forget();
        }

        private async UniTaskVoid Warp()
        {
            try
            {
                await MainSystem.Instance.MovePlayerToArea(areaName, savePointName);
            }
            catch (Exception e)
            {
                // Exceptions are logged here and then rethrown, which leaves them to UniTask's
                // handling of unobserved exceptions from UniTaskVoid.
                Debug.LogException(e);
                throw;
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

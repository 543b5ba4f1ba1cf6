/*
 * Adds run-once initialization to JalneNixObject: Initialize calls InternalInitialize only the
 * first time, and Start calls it when InitializeOnStart is set.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix
{
    public class JalneNixObjectInitializable : JalneNixObject, IInitializable
    {
        [SerializeField] bool InitializeOnStart = false;
        protected bool IsInitialized { get; set; } = false;
        /// <summary>
        /// Subclasses that override this must keep the IsInitialized check, or InternalInitialize
        /// may run twice.
        /// </summary>
        public virtual UniTask Initialize()
        {
            if (IsInitialized) return UniTask.CompletedTask;
            IsInitialized = true;
            InternalInitialize();
            return UniTask.CompletedTask;
        }

        protected virtual void InternalInitialize()
        {
        }

        protected virtual void Start()
        {
            if (InitializeOnStart)
            {
                Initialize().Forget();
            }
        }
    }
}

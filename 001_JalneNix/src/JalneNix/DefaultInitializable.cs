/*
 * Wraps a subclass's InternalInitialize so that Initialize runs it once and marks the object
 * initialized only after the awaited task completes.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using IInitializable = JalneNix.IInitializable;

namespace JalneNix
{
    /// <summary>
    /// <see cref="IInitializable"/> のデフォルト実装です。
    /// 派生クラスは <see cref="MonoBehaviour.Awake"/> の代わりに <see cref="InternalInitialize"/> でのみ初期化を行います。
    /// </summary>
    public abstract class DefaultInitializable : MonoBehaviour, IInitializable
    {
        protected bool isInitialized = false;
        protected abstract UniTask InternalInitialize();

        public async UniTask Initialize()
        {
            // If InternalInitialize throws, the flag stays false and a later call tries again.
            if (isInitialized) return;
            await InternalInitialize();
            isInitialized = true;
        }
    }
}

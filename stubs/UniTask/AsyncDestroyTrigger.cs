// Stand-in for Cysharp.Threading.Tasks.Triggers.AsyncDestroyTrigger: the component behind GetCancellationTokenOnDestroy.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Triggers
{
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private readonly CancellationTokenSource source = new CancellationTokenSource();

        public CancellationToken CancellationToken => source.Token;

        /// <summary>
        /// Never-activated objects never cancel here; UniTask polls them.
        /// </summary>
        private void OnDestroy()
        {
            source.Cancel();
        }
    }
}

// Stand-in for UniRx.Disposable and the AddTo extensions (disposal when a GameObject is destroyed).
using System;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    public static class Disposable
    {
        /// <summary>Runs the action on the first Dispose only.</summary>
        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            return AddTo(disposable, component == null ? null : component.gameObject);
        }

        /// <summary>Disposed when the GameObject is destroyed; at once if it already is.</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            ObservableDestroyTrigger.Of(gameObject).AddDisposableOnDestroy(disposable);
            return disposable;
        }
    }
}

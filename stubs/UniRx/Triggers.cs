// Stand-in for UniRx.Triggers: trigger components, added on demand, that turn Unity messages into streams.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>One value and completion when the GameObject is destroyed (at once if it already is).</summary>
        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject)
        {
            if (gameObject == null)
                return System.Reactive.Linq.Observable.Return(Unit.Default);
            return ObservableDestroyTrigger.Of(gameObject).OnDestroyAsObservable();
        }

        /// <summary>A value at each Update of the GameObject; completes when it is destroyed.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null)
                return System.Reactive.Linq.Observable.Empty<Unit>();
            return GetOrAdd<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
        }

        public static IObservable<BaseEventData> OnSelectAsObservable(this UIBehaviour component)
        {
            if (component == null)
                return System.Reactive.Linq.Observable.Empty<BaseEventData>();
            return GetOrAdd<ObservableSelectTrigger>(component.gameObject).OnSelectAsObservable();
        }

        public static IObservable<BaseEventData> OnDeselectAsObservable(this UIBehaviour component)
        {
            if (component == null)
                return System.Reactive.Linq.Observable.Empty<BaseEventData>();
            return GetOrAdd<ObservableDeselectTrigger>(component.gameObject).OnDeselectAsObservable();
        }

        internal static T GetOrAdd<T>(GameObject gameObject) where T : Component
        {
            T trigger = gameObject.GetComponent<T>();
            if (trigger == null)
                trigger = gameObject.AddComponent<T>();
            return trigger;
        }
    }

    public class ObservableDestroyTrigger : MonoBehaviour
    {
        private bool calledDestroy;
        private Subject<Unit> onDestroy;
        private List<IDisposable> disposablesOnDestroy;

        internal static ObservableDestroyTrigger Of(GameObject gameObject)
        {
            return ObservableTriggerExtensions.GetOrAdd<ObservableDestroyTrigger>(gameObject);
        }

        public IObservable<Unit> OnDestroyAsObservable()
        {
            if (calledDestroy)
                return System.Reactive.Linq.Observable.Return(Unit.Default);
            return onDestroy ??= new Subject<Unit>();
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (calledDestroy)
            {
                disposable.Dispose();
                return;
            }
            (disposablesOnDestroy ??= new List<IDisposable>()).Add(disposable);
        }

        /// <summary>
        /// Unity calls OnDestroy only on objects that were once active. UniRx's AddTo watches a
        /// still-inactive GameObject so its disposables are disposed anyway; this stub does not, so
        /// such disposables are never disposed.
        /// </summary>
        private void OnDestroy()
        {
            if (calledDestroy)
                return;
            calledDestroy = true;
            if (disposablesOnDestroy != null)
            {
                foreach (IDisposable disposable in disposablesOnDestroy)
                    disposable.Dispose();
            }
            onDestroy?.OnNext(Unit.Default);
            onDestroy?.OnCompleted();
        }
    }

    public class ObservableUpdateTrigger : MonoBehaviour
    {
        private Subject<Unit> update;

        public IObservable<Unit> UpdateAsObservable() => update ??= new Subject<Unit>();

        private void Update()
        {
            update?.OnNext(Unit.Default);
        }

        private void OnDestroy()
        {
            update?.OnCompleted();
        }
    }

    public class ObservableSelectTrigger : MonoBehaviour, ISelectHandler
    {
        private Subject<BaseEventData> onSelect;

        public IObservable<BaseEventData> OnSelectAsObservable() => onSelect ??= new Subject<BaseEventData>();

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            onSelect?.OnNext(eventData);
        }

        private void OnDestroy()
        {
            onSelect?.OnCompleted();
        }
    }

    public class ObservableDeselectTrigger : MonoBehaviour, IDeselectHandler
    {
        private Subject<BaseEventData> onDeselect;

        public IObservable<BaseEventData> OnDeselectAsObservable() => onDeselect ??= new Subject<BaseEventData>();

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            onDeselect?.OnNext(eventData);
        }

        private void OnDestroy()
        {
            onDeselect?.OnCompleted();
        }
    }
}

// Stand-in for UniRx's ReactiveProperty<T>, ReadOnlyReactiveProperty<T> and IReadOnlyReactiveProperty<T>.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    /// <summary>
    /// A subscriber gets the current value at once, then every change; setting an equal value
    /// notifies nobody.
    /// </summary>
    public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> changed = new System.Reactive.Subjects.Subject<T>();
        private T value;
        private bool hasValue;

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            hasValue = true;
        }

        /// <summary>Without a value (subscribers get nothing at once) until the source gives one.</summary>
        internal ReactiveProperty(IObservable<T> source)
        {
            Follow(source);
        }

        public T Value
        {
            get => value;
            set
            {
                if (hasValue && EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                this.value = value;
                hasValue = true;
                changed.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            IDisposable subscription = changed.Subscribe(observer);
            if (hasValue)
                observer.OnNext(value);
            return subscription;
        }

        /// <summary>Takes each value of the source; its error goes on to the subscribers.</summary>
        internal void Follow(IObservable<T> source)
        {
            System.ObservableExtensions.Subscribe(source, v => Value = v, changed.OnError);
        }
    }

    /// <summary>Starts at the initial value and follows the source.</summary>
    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        private readonly ReactiveProperty<T> inner;

        public ReadOnlyReactiveProperty(IObservable<T> source, T initialValue)
        {
            inner = new ReactiveProperty<T>(initialValue);
            inner.Follow(source);
        }

        public T Value => inner.Value;

        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }
}

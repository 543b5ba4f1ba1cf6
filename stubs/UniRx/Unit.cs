// Stand-in for UniRx.Unit: the value-less value of notification streams.
using System;

namespace UniRx
{
    [Serializable]
    public readonly struct Unit
    {
        public static Unit Default => default;
    }
}

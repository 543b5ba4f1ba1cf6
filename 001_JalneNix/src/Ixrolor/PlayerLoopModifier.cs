using System;
using UnityEngine.LowLevel;

namespace Ixrolor
{
    /// <summary>
    /// Edits a copy of the current player loop; Dispose applies the edits with SetPlayerLoop.
    /// Used in a using block: insert, then the block's end installs the result.
    /// </summary>
    public class PlayerLoopModifier : IDisposable
    {
        private PlayerLoopSystem loop = PlayerLoop.GetCurrentPlayerLoop();
        private bool disposed;

        /// <summary>
        /// Inserts system right after the subsystem of type TAnchor, at any depth. Throws when the
        /// loop has no such subsystem.
        /// </summary>
        public void InsertAfter<TAnchor>(PlayerLoopSystem system)
        {
            if (!InsertAfter(ref loop, typeof(TAnchor), system))
            {
                throw new InvalidOperationException($"The player loop has no {typeof(TAnchor).FullName}.");
            }
        }

        private static bool InsertAfter(ref PlayerLoopSystem parent, Type anchor, PlayerLoopSystem system)
        {
            var children = parent.subSystemList;
            if (children == null) return false;

            for (var i = 0; i < children.Length; i++)
            {
                if (children[i].type == anchor)
                {
                    var inserted = new PlayerLoopSystem[children.Length + 1];
                    Array.Copy(children, 0, inserted, 0, i + 1);
                    inserted[i + 1] = system;
                    Array.Copy(children, i + 1, inserted, i + 2, children.Length - i - 1);
                    parent.subSystemList = inserted;
                    return true;
                }

                if (InsertAfter(ref children[i], anchor, system)) return true;
            }

            return false;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            PlayerLoop.SetPlayerLoop(loop);
        }
    }
}

/*
 * Contract reporting an active flag alongside an enumerable of CircuitActivatable targets.
 */
using System.Collections.Generic;

namespace JalneNix.Circuit
{
    public interface ICircuitActivator
    {
        bool IsActive { get; }
        IEnumerable<CircuitActivatable> Targets { get; }
    }
}

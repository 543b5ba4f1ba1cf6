/*
 * Bundles a temporary-variable store and an event-variable store, both fixed at construction, so
 * callers pass them together as one IVariableStoreContainer.
 */
namespace Ixrolor
{
    public class VariableStoreContainer : IVariableStoreContainer
    {
        public VariableStoreContainer(IVariableStore temporaryVariables, IVariableStore eventVariables)
        {
            TemporaryVariables = temporaryVariables;
            EventVariables = eventVariables;
        }

        public IVariableStore TemporaryVariables { get; }
        public IVariableStore EventVariables { get; }
    }
}

/*
 * Contract exposing a readable and writable current GameContext.
 */
namespace JalneNix.MainSystems.Save
{
    public interface IGameContextHolder
    {
        GameContext CurrentContext { get; set; }
    }
}

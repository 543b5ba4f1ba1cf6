/*
 * Event command that posts a Wwise event on the resolved explicit target, or on the player's
 * GameObject when nothing resolves. It completes in the same call.
 */
using Ixrolor;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "Wwise Event")]
    public class WwiseEventCommand : EventCommand
    {
        [SerializeField]
        private AK.Wwise.Event ev;

        [SerializeField]
        private ExposedReference<GameObject> explicitTarget;
        
        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var target = explicitTarget.Resolve(context.ReferenceResolver);
            if(!target) target = context.Player.gameObject;

            // The command completes right after posting and does not wait for the sound to end.
            ev.Post(target);
            
            handle.Complete();
        }
    }
}

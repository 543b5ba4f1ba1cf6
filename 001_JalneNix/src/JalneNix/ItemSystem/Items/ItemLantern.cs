/*
 * Toggles a child object named by LightObjectName under the current player's default body.
 * GetCommands hides use and throw and offers a single custom command: "つかう" while the light is
 * missing or inactive, and "しまう" while it is active. OnCommand applies that command and returns
 * Unpause. No commands are offered, and Default is returned, when MainSystem.Instance is unset,
 * when the body is not a MonoBehaviour, or when the command name is unknown.
 */
using UnityEngine;
using MessagePack;

namespace JalneNix.ItemSystem.Items
{
    [MessagePackObject]
    public class ItemLantern : ItemEntried
    {
        private static readonly string LightObjectName = "ItemLanternLight";
        private PlayerSystem playerSystem;
        protected PlayerSystem PlayerSystem { get 
            {
                // The PlayerSystem is resolved on first use and cached in the field.
                if (playerSystem == null) playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                return playerSystem;
            } }
        public override ItemCommandList GetCommands()
        {
            if (MainSystem.Instance)
            {
                // The "as" cast gives null when the body is not a MonoBehaviour, which falls
                // through to the empty command list.
                var monoBehaviour = PlayerSystem.CurrentPlayerSubject.DefaultBody as MonoBehaviour;
                if (monoBehaviour)
                {
                    var result = monoBehaviour.transform.Find(LightObjectName);
                    // A missing child still offers "つかう", so the item can be selected, and
                    // OnCommand then logs the warning.
                    if (!result || !result.gameObject.activeSelf)
                    {
                        return new ItemCommandList(false, false, new ItemCommand[]
                        {
                            new ItemCommand("つかう", true)
                        });
                    }
                    else
                    {
                        return new ItemCommandList(false, false, new ItemCommand[]
                        {
                            new ItemCommand("しまう", true)
                        });
                    }
                }

            }
            return new ItemCommandList(false, false, new ItemCommand[]
            {
                
            });
        }

        public override CustomCommandAfterInvokeActionType OnCommand(string commandName)
        {
            if (MainSystem.Instance)
            {
                var monoBehaviour = PlayerSystem.CurrentPlayerSubject.DefaultBody as MonoBehaviour;
                if (monoBehaviour)
                {
                    var result = monoBehaviour.transform.Find(LightObjectName);
                    switch(commandName)
                    {
                        case "つかう":
                            if (result)
                            {
                                result.gameObject.SetActive(true);
                            }
                            else Debug.LogWarning($"ItemLanternはDefaultBodyのChildにGameObject \"{LightObjectName}\" が必要です。");
                            // The menu is unpaused even when the light child was not found.
                            return CustomCommandAfterInvokeActionType.Unpause;
                        case "しまう":
                            if (result)
                            {
                                result.gameObject.SetActive(false);
                            }
                            // Without a light child there is nothing to hide, but the menu still
                            // unpauses.
                            return CustomCommandAfterInvokeActionType.Unpause;
                    }
                }

            }
            return CustomCommandAfterInvokeActionType.Default;
        }

    }
}

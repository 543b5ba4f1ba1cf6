/*
 * Builds TextMeshPro rich text for an action's bindings: each binding, optionally filtered by a
 * control scheme group, becomes a sprite tag whose index is the position of the sprite named
 * layout-control in characters, or bracketed text when no such sprite exists, with single spaces
 * between entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.InputSystem;

namespace JalneNix
{
    public static class InputBindingSpriteUtility
    {
        /// <summary>
        /// TMPspriteを使用する文字列を生成します。
        /// </summary>
        /// <param name="action">バインドを取得する<see cref="InputAction"/>。</param>
        /// <param name="characters">スプライトのマッピングを定義するアセットが持つスプライトキャラクタ。 </param>
        /// <param name="scheme">コントロールスキーム。</param>
        /// <returns>スプライトを持つ文字列。</returns>
        public static string GetSpriteEmbeddedText(InputAction action, List<TMP_SpriteCharacter> characters, string scheme = "")
        {
            // A null or empty scheme gives no mask, so every binding is included.
            var mask = string.IsNullOrEmpty(scheme) ? null : (InputBinding?)InputBinding.MaskByGroup(scheme);
            var joinString = new StringBuilder();
            var noItems = true;
            for (var i = 0; i < action.bindings.Count; ++i)
            {
                var binding = action.bindings[i];
                if (mask != null && !mask.Value.Matches(binding))
                {
                    continue;
                }

                action.GetBindingDisplayString(
                    i,
                    out var deviceLayoutName,
                    out var controlPath);

                string layoutIcon;
                // Maps layout names to sprite prefixes; e.g. layout DualShock4GamepadHID with
                // control path buttonSouth looks up "DualShockGamepad-buttonSouth".
                switch (deviceLayoutName)
                {
                    case "Keyboard":
                        layoutIcon = "Keyboard";
                        break;
                    case "DualShock4GamepadHID":
                        layoutIcon = "DualShockGamepad";
                        break;
                    case "Gamepad":
                    case "XInputControllerWindows":
                        layoutIcon = "XInputController";
                        break;
                    default:
                        layoutIcon = deviceLayoutName;
                        break;
                }

                var spriteName = layoutIcon + "-" + controlPath;
                // The tag uses this list position, so characters must follow the sprite asset's
                // own order; FindIndex gives -1 when no name matches.
                var spriteIndex = characters.FindIndex(c => c.name == spriteName);

                // A space goes before every entry but the first, e.g. "<sprite=3>
                // [Mouse:leftButton]".
                if (!noItems)
                {
                    joinString.Append(" ");
                }

                noItems = false;

                if (spriteIndex >= 0)
                {
                    joinString.Append("<sprite=" + spriteIndex + ">");
                }
                else
                {
                    joinString.Append("[" + deviceLayoutName + ":" + controlPath + "]");
                }
            }

            // Empty when no binding passes the mask.
            return joinString.ToString();
        }
    }
}

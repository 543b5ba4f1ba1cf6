/*
 * Builds the HUD under the HUDManager's transform and returns the soul glyph manager and the
 * tutorial to the caller. The HUDManager's Panels are set to two nodes, and its hudComponents to a
 * single status sticker that joins the HP and SP stickers. The HP tip and soul glyph templates are
 * made under holder, outside the HUD tree. The tutorial gets the caller's InputReceiver.
 */
using JalneNix;
using JalneNix.Operation;
using JalneNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// The HUD's parts on the HUDManager: two panels it switches by name, the HP and SP
        /// stickers it hides while locked, the screw counter, the soul glyphs, the possessed body's
        /// info with its operation guide and the tutorial message.
        /// </summary>
        private static (UISoulGlyphsManager, UITutorial) BuildHud(HUDManager hud, Transform holder, InputReceiver input)
        {
            var ui = hud.transform;
            Add<UIHUDScrews>(Node("Screws", ui), "screwsText", Label("ScrewsText", ui));

            var tip = Ui("HpTip", holder);
            // One tip template fills all three template slots of the HP sticker, green when filled
            // and red when damaged.
            var tipTemplate = Add<UIStatusStickerHpTip>(tip.gameObject, "tipImage", Img("TipFill", tip), "line", Img("TipLine", tip),
                "filledColor", Color.green, "damagedColor", Color.red);
            var hp = Ui("HpSticker", ui);
            var sp = Node("SpSticker", ui);
            var spTips = Ui("SpTips", sp.transform);
            // Five SP tip images are made under SpTips, which is then the SP sticker's tipsRoot.
            for (int i = 0; i < 5; i++) Add<Image>(Ui("SpTip" + i, spTips).gameObject);
            Set(hud, "Panels", new[] { Node("PanelA", ui), Node("PanelB", ui) }, "hudComponents", new Object[]
            {
                Add<UIStatusSticker>(Node("StatusSticker", ui), "hudManager", hud,
                    "hpSticker", Add<UIStatusStickerHp>(hp.gameObject, "tipsRoot", Ui("HpTips", hp), "templateTipHeadBottom", tipTemplate,
                        "templateTipBottom", tipTemplate, "templateTipTop", tipTemplate),
                    "spSticker", Add<UIStatusStickerSp>(sp, "tipsRoot", spTips, "tipActiveColor", Color.cyan, "tipInactiveColor", Color.gray))
            });

            // The soul glyphs are built under their own Canvas inside the HUD.
            var canvas = Ui("HUDCanvas", ui);
            Add<Canvas>(canvas.gameObject);
            // The glyph template is stored hidden (transparent): a glyph shows when its SP is reached.
            var glyph = Ui("Glyph", holder).gameObject;
            var glyphImage = Add<Image>(glyph);
            glyphImage.color = Color.clear;
            // Only one glyph sprite is supplied, from NewSprite.
            var soul = Add<UISoulGlyphsManager>(Node("SoulGlyphs", canvas), "glyphsRoot", Ui("Glyphs", canvas), "glyphSprites", new[] { NewSprite() },
                "glyphTemplate", Add<UISoulGlyph>(glyph, "glyphImage", glyphImage, "glyphParticleSystem", Add<ParticleSystem>(glyph)));
            var info = Ui("InfoContainer", Node("PossessableInfo", ui).transform);
            // UIPossessableInfo goes on the PossessableInfo node, InfoContainer's parent, with the
            // container below it as its 'container'.
            Add<UIPossessableInfo>(info.parent.gameObject, "container", info, "displayNameText", Label("InfoName", info), "iconImage", Img("InfoIcon", info),
                "uiOperationGuide", Add<UIOperationGuide>(Node("OperationGuide", ui), "guideText", Add<TextMeshProUGUI>(Node("GuideText", ui))));
            // The tutorial's fade comes from the Fade helper on its own TutorialFade node.
            var tutorial = Add<UITutorial>(Node("Tutorial", ui), "fade", Fade(Node("TutorialFade", ui)),
                "messageText", Add<TextMeshProUGUI>(Node("TutorialText", ui)), "inputReceiver", input);
            return (soul, tutorial);
        }
    }
}

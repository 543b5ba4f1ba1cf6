/*
 * Shows SP with a fixed set of tip objects placed under tipsRoot. Start collects each child that
 * has a Graphic. UpdateUI activates as many tips as the maximum SP, up to the number that exist,
 * and colors the first SP of them as active.
 */
using System.Collections.Generic;
using JalneNix.MainSystems.Save;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIStatusStickerSp : MonoBehaviour
    {
        [SerializeField] private RectTransform tipsRoot;

        [SerializeField] private Color tipActiveColor;
        [SerializeField] private Color tipInactiveColor;

        private readonly List<GameObject> tips = new();
        private readonly List<Graphic> tipGraphics = new();

        private void Start()
        {
            // Only direct children are listed. Children without a Graphic are skipped in both
            // lists, so tips and tipGraphics stay the same length and share indices.
            foreach (RectTransform tr in tipsRoot)
            {
                var gr = tr.GetComponentInChildren<Graphic>();
                if (gr)
                {
                    tips.Add(tr.gameObject);
                    tipGraphics.Add(gr);
                }
            }
        }

        public void UpdateUI(PlayerInfo pi)
        {
            var sp = pi.PlayerSP;

            // The count is capped by the tips that exist: a maximum SP of 8 with 6 tips shows 6.
            var n = Mathf.Min(pi.PlayerMaxSP, tips.Count);
            for (var i = 0; i < n; i++)
            {
                tips[i].SetActive(true);
            }

            for (var i = n; i < tips.Count; i++)
            {
                tips[i].SetActive(false);
            }

            for (var i = 0; i < n; i++)
            {
                // For example, SP 2 with 5 tips shown colors tips 0 and 1 active and tips 2 to 4
                // inactive.
                tipGraphics[i].color = i < sp ? tipActiveColor : tipInactiveColor;
            }
        }
    }
}

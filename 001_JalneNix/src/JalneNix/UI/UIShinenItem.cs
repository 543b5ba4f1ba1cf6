/*
 * Fills one entry row with its date, title and location. The title and location are cloned
 * LocalizedStrings whose callbacks write the texts.
 */
using System;
using ORLL.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIShinenItem : MonoBehaviour
    {
        [SerializeField] private Text dateText;
        [SerializeField] private Text titleText;
        [SerializeField] private Text locationText;

        private LocalizedString prevTitle;
        private LocalizedString prevLocation;

        public void Build(ShinenInfo shinen)
        {
            prevTitle?.Dispose();
            prevLocation?.Dispose();

            {
                var d = shinen.date;
                // An invalid year, month or day makes the DateTime constructor throw; the text
                // uses the current culture's short date format.
                var dt = new DateTime(d.year, d.month, d.day);
                dateText.text = dt.ToShortDateString();
            }

            prevTitle?.Dispose();
            // The clones replace those from an earlier Build on the same row.
            prevTitle = shinen.title.Clone();
            prevTitle.Initialize(t =>
            {
                titleText.text = t;
            });

            prevLocation?.Dispose();
            prevLocation = shinen.location.Clone();
            prevLocation.Initialize(t =>
            {
                locationText.text = t;
            });
        }
    }
}

/*
 * Shows the count of the item named "Screw" as a six-digit number and refreshes it whenever the
 * item pouch changes. Setup runs at once if the main system is already Initialized, or otherwise
 * on its first Initialized status.
 */
using System.Linq;
using JalneNix.ItemSystem;
using UnityEngine;
using UniRx;

namespace JalneNix.UI
{
    public class UIHUDScrews : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Text screwsText;

        private void Start()
        {
            var ms = MainSystem.Instance;
            if (ms.Status.Value == MainSystemStatus.Initialized)
            {
                Setup();
            }
            else
            {
                ms.Status.First(s => s == MainSystemStatus.Initialized).Subscribe(_ => Setup());
            }
        }

        private void Setup()
        {
            UpdateScrewCount();
            SubsystemManager.GetSystem<ItemSystem.ItemSystem>().OnPouchUpdate.Subscribe(_ => UpdateScrewCount()).AddTo(this);
        }

        private void UpdateScrewCount()
        {
            var screw = SubsystemManager.GetSystem<ItemSystem.ItemSystem>().Items.FirstOrDefault(g => g.ItemTemplete.Name == "Screw");
            if (screw == null)
            {
                SetScrew(0);
            }
            else
            {
                SetScrew(screw.Count);
            }
        }

        private void SetScrew(int count)
        {
            // Zero-padded to at least six digits, e.g. 42 gives 000042; larger counts show all
            // their digits.
            screwsText.text = $"{count:000000}";
        }
    }
}

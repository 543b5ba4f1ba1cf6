/*
 * Marks a 2D trigger zone that shows a tutorial entry while the player is inside it. Entering the
 * zone, or being inside it when the component is enabled, calls SetEntry on the tutorial
 * subsystem. Leaving the zone or disabling the component calls UnsetEntry. The subsystem is
 * fetched in Start, or once subsystem initialization completes, and every handler returns early
 * until it is available.
 */
using JalneNix.Operation;
using ORLL.Unity;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class FieldTutorial : MonoBehaviour
    {
        [SerializeField]
        private LocalizedString LocalizedMessage;

        [SerializeField]
        private TutorialEntry entry;

        private UITutorial uiTutorial;

        /// <summary>
        /// Buffer for overlap results: OverlapCollider writes at most 10 colliders here, and any
        /// beyond that are not seen.
        /// </summary>
        private Collider2D[] tempColliders = new Collider2D[10];

        private ContactFilter2D filter;

        private void Awake()
        {
            filter = new ContactFilter2D()
            {
                layerMask = LayerMask.NameToLayer("Physical")
            };
        }

        private void Start()
        {
            if (SubsystemManager.IsInitialized)
            {
                uiTutorial = SubsystemManager.GetSystem<UITutorial>();
            }
            else
            {
                SubsystemManager.OnInitialized.First().Subscribe(_ =>
                {
                    uiTutorial = SubsystemManager.GetSystem<UITutorial>();
                });
            }

        }

        /// <summary>
        /// On first activation OnEnable runs before Start, so the subsystem may be fetched here
        /// instead. The overlap check covers a player who is already inside the zone when it is
        /// enabled.
        /// </summary>
        private void OnEnable()
        {
            if (!uiTutorial && SubsystemManager.IsInitialized)
            {
                uiTutorial = SubsystemManager.GetSystem<UITutorial>();
            }

            if (!uiTutorial) return;

            var c = Physics2D.OverlapCollider(GetComponent<Collider2D>(), filter, tempColliders);

            // Several player colliders call SetEntry more than once, which moves the same entry to
            // the end of the tutorial's list rather than adding a copy.
            for (var i = 0; i < c; i++)
            {
                if (tempColliders[i].gameObject.CompareTag("Player"))
                {
                    uiTutorial.SetEntry(entry);
                }
            }
        }

        private void OnDisable()
        {
            if (!uiTutorial) return;

            uiTutorial.UnsetEntry(entry);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!uiTutorial) return;

            // The tag is tested on the object holding the attached Rigidbody2D, not on the
            // collider's own object.
            if (collision.attachedRigidbody.gameObject.CompareTag("Player"))
            {
                uiTutorial.SetEntry(entry);
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!uiTutorial) return;

            if (collision.attachedRigidbody.gameObject.CompareTag("Player"))
            {
                uiTutorial.UnsetEntry(entry);
            }
        }
    }
}

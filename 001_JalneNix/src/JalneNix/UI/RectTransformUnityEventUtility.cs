/*
 * Exposes one-axis setters for a RectTransform's size, anchored position and scale. After each
 * change it marks the enclosing LayoutGroup for rebuild so the surrounding layout follows.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class RectTransformUnityEventUtility : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rectTransform;

        [SerializeField] private LayoutGroup updateTarget;

        void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset; it fills in
            // the RectTransform on the same object.
            rectTransform = GetComponent<RectTransform>();
        }

        void Start()
        {
            // Replaces any serialized value with the nearest LayoutGroup on this object or its
            // parents. When there is none, the setters only change the transform.
            updateTarget = GetComponentInParent<LayoutGroup>();
        }

        public void SetSizeDeltaX(float value)
        {
            var sizeDelta = rectTransform.sizeDelta;
            sizeDelta.x = value;
            rectTransform.sizeDelta = sizeDelta;

            UpdateLayoutGroup();
        }

        public void SetSizeDeltaY(float value)
        {
            var sizeDelta = rectTransform.sizeDelta;
            sizeDelta.y = value;
            rectTransform.sizeDelta = sizeDelta;

            UpdateLayoutGroup();
        }

        public void SetAnchoredPositionX(float value)
        {
            var anchoredPosition = rectTransform.anchoredPosition;
            anchoredPosition.x = value;
            rectTransform.anchoredPosition = anchoredPosition;

            UpdateLayoutGroup();
        }

        public void SetAnchoredPositionY(float value)
        {
            var anchoredPosition = rectTransform.anchoredPosition;
            anchoredPosition.y = value;
            rectTransform.anchoredPosition = anchoredPosition;

            UpdateLayoutGroup();
        }

        /// <summary>
        /// 親にLayoutGroupがあればそれを更新する
        /// </summary>
        private void UpdateLayoutGroup()
        {
            if (!updateTarget)
                return;

            SetDirty();
        }

        /// <summary>
        /// Mark the LayoutGroup as dirty.
        /// </summary>
        protected void SetDirty()
        {
            if (!updateTarget.IsActive())
                return;

            // While a layout rebuild is in progress, marking is deferred by one frame through
            // DelayedSetDirty. The request then lands after the current rebuild instead of during
            // it.
            if (!CanvasUpdateRegistry.IsRebuildingLayout())
                LayoutRebuilder.MarkLayoutForRebuild(updateTarget.transform as RectTransform);
            else
                StartCoroutine(DelayedSetDirty(updateTarget.transform as RectTransform));
        }

        IEnumerator DelayedSetDirty(RectTransform rectTransform)
        {
            yield return null;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }


        /// <summary>
        /// Scale changes act on this object's own transform rather than on the serialized
        /// rectTransform.
        /// </summary>
        public void ScaleX(float value)
        {
            var newScale = transform.localScale;
            newScale.x = value;
            transform.localScale = newScale;

            UpdateLayoutGroup();
        }

        public void ScaleY(float value)
        {
            var newScale = transform.localScale;
            newScale.y = value;
            transform.localScale = newScale;

            UpdateLayoutGroup();
        }
    }
}

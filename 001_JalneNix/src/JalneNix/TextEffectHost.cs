/*
 * Applies registered text effects to a UI Graphic's mesh. Start pairs each settings component with
 * its effect from the registry, keyed by the settings' runtime type. ModifyMesh then runs, in
 * array order, each effect whose bit is set in the current mask. Update marks the vertices dirty
 * every frame during play, so animated effects are rebuilt.
 */
using Seldemex.Utilities;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix
{
    public class TextEffectHost : BaseMeshEffect
    {
        [SerializeField] private Graphic targetGraphic = null;

        [SerializeField] private TextEffectSettings[] effects = null;

        private TextEffectSettings[] cachedEffects = null;
        private TextEffectBase[] cachedEffectors = null;

        private int maskValue = 0;

        protected override void Start()
        {
            base.Start();
            // A settings type with no registered effect makes the dictionary lookup throw here.
            cachedEffects = effects.ToArray();
            cachedEffectors = cachedEffects.Select(e => TextEffectMask.EffectDictionary[e.GetType()]).ToArray();

            if (!targetGraphic)
            {
                targetGraphic = GetComponent<Graphic>();
            }
        }

        protected virtual void Update()
        {
            if (targetGraphic && Application.isPlaying)
            {
                // Forces ModifyMesh to run again every frame, even when the text has not changed.
                targetGraphic.SetVerticesDirty();
            }
        }

        public void SetEffectMask(TextEffectMask mask)
        {
            maskValue = mask.Value;
        }

        /// <summary>
        /// Relies on Start having filled both caches. With mask 5 (bits 0 and 2), only effects with
        /// MaskOrder 0 or 2 run. The list is flattened to triangles, changed in place, written back
        /// and returned to the pool.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;

            var stream = ListPool<UIVertex>.Get();
            vh.GetUIVertexStream(stream);

            for (int i = 0; i < cachedEffects.Length; i++)
            {
                if ((maskValue & (1 << cachedEffectors[i].MaskOrder)) != 0)
                {
                    cachedEffectors[i].DoEffect(cachedEffects[i], stream);
                }
            }

            vh.Clear();
            vh.AddUIVertexTriangleStream(stream);

            ListPool<UIVertex>.Release(stream);
        }
    }
}

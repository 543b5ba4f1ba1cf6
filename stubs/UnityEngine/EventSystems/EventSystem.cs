// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection and the input module it runs each frame.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private BaseInputModule m_CurrentInputModule;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        /// <summary>
        /// The first enabled event system.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                // Objects destroyed without OnDisable (e.g. by an engine reset) are dropped here.
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public BaseInputModule currentInputModule => m_CurrentInputModule;

        public bool alreadySelecting => m_SelectionGuard;

        private BaseEventData baseEventDataCache => m_DummyData ??= new BaseEventData(this);

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
            Engine.PreUpdate += Tick;
        }

        protected override void OnDisable()
        {
            Engine.PreUpdate -= Tick;
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }

            systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        /// <summary>
        /// The old object gets OnDeselect, then the new one OnSelect. Selecting from inside those
        /// handlers is refused with an error, as is selecting the current object again (no events).
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                    return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>
        /// Runs on the engine's PreUpdate, before the scripts' Update, for the current event system
        /// only: picks the input module (the first on this object that wants to activate, else the
        /// current one, else the first supported) and lets it process input.
        /// </summary>
        private void Tick()
        {
            if (this == null)
            {
                Engine.PreUpdate -= Tick;
                return;
            }

            if (current != this)
                return;

            BaseInputModule chosen = null;
            var modules = GetComponents<BaseInputModule>();
            foreach (var module in modules)
            {
                if (module.IsActive() && module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    chosen = module;
                    break;
                }
            }

            if (chosen == null && m_CurrentInputModule != null && m_CurrentInputModule.IsActive())
                chosen = m_CurrentInputModule;

            if (chosen == null)
            {
                foreach (var module in modules)
                {
                    if (module.IsActive() && module.IsModuleSupported())
                    {
                        chosen = module;
                        break;
                    }
                }
            }

            if (chosen != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null)
                    m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = chosen;
                if (chosen != null)
                    chosen.ActivateModule();
            }

            if (m_CurrentInputModule != null)
                m_CurrentInputModule.Process();
        }
    }
}

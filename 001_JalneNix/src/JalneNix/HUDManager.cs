/*
 * Shows and hides HUD panels and components, and broadcasts the current game context. Panels are
 * switched all at once or by matching GameObject name. Setting CurrentContext stores the value and
 * pushes it to UpdateContext subscribers. HideHUDComponents is built in Start from the hide and
 * show routines, which call Hide or Show on each IHUDComponent listed in hudComponents. The class
 * registers itself with SubsystemManager; its init and dispose steps are empty.
 */
using System;
using System.Linq;
using Seldemex.Utilities;
using UniRx;
using UnityEngine;
using JalneNix.MainSystems;
using JalneNix.MainSystems.Save;
using JalneNix.UI;

namespace JalneNix
{
    public class HUDManager : MonoBehaviour, IGameContextHolder, ISubsystem
    {

        [SerializeField]
        private GameObject[] Panels;

        [SerializeField]
        private Shop shopPanel;

        [SerializeField]
        private UnityEngine.Object[] hudComponents;

        private GameContext _CurrentContext = null;

        private Subject<GameContext> _UpdateContext = new Subject<GameContext>();

        public LockerSubject HideHUDComponents { get; private set; }
        public Shop ShopPanel => shopPanel;
        public IObservable<GameContext> UpdateContext => _UpdateContext;
        public GameContext CurrentContext
        {
            get => _CurrentContext;
            set
            {
                _CurrentContext = value;
                // Every assignment notifies subscribers, including a repeated or null value.
                _UpdateContext.OnNext(value);
            }
        }

        public void ShowAll()
        {
            foreach (var p in Panels)
            {
                p.SetActive(true);
            }
        }

        public void HideAll()
        {
            foreach (var p in Panels)
            {
                p.SetActive(false);
            }
        }

        public void Show(string panelName)
        {
            // Acts on the first panel with that exact name; if no panel matches, nothing happens.
            Panels.FirstOrDefault(x => x.name == panelName)?.SetActive(true);
        }

        public void Hide(string panelName)
        {
            Panels.FirstOrDefault(x => x.name == panelName)?.SetActive(false);
        }

        void Start()
        {
            // Stays null until Start runs, so callers must not use it before then.
            HideHUDComponents = new LockerSubject(HideComponents, ShowComponents);
        }

        void ShowComponents()
        {
            // OfType skips null entries and objects that do not implement IHUDComponent.
            foreach (IHUDComponent component in hudComponents.OfType<IHUDComponent>())
            {
                component.Show();
            }
        }

        void HideComponents()
        {
            foreach (IHUDComponent component in hudComponents.OfType<IHUDComponent>())
            {
                component.Hide();
            }
        }

        void Update()
        {
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {

        }

        public void DisposeSystem()
        {

        }
    }
}

/*
 * Turns on the sibling circuit activator when the player's body enters this object's trigger
 * collider. In one-shot mode it fires once and can store that fact in the game context; Initialize
 * reads the fact back and can optionally re-activate on load. Trigger entries that arrive before
 * Initialize are ignored.
 */
using Cysharp.Threading.Tasks;
using LogicGraphs;
using JalneNix.Circuit;
using JalneNix.MainSystems.Save;
using UnityEngine;

namespace JalneNix.Objects
{
    [RequireComponent(typeof(CircuitDefaultActivator))]
    [RequireComponent(typeof(Collider2D))]
    public class FieldAutoActivator : MonoBehaviour, IInitializable
    {
        [SerializeField] private ObjectId _ObjectId; // 永続保存用ID
        [SerializeField] private bool SaveState; // 永続保存使いますか
        [SerializeField] private CircuitDefaultActivator _Activator; // 起動機構参照
        [SerializeField] private bool ActivateOnce; // この起動機構は一回しか発動しない
        [SerializeField] private bool ActivateOnLoadContext; // ロード直後に未発動のコンテキストに遭遇したら強制起動させる
        private bool IsAlreadyActivated; // 今回のゲームコンテキストでもういちど起動したか

        [SerializeField] private bool Continuous; // 連続起動
        private SaveSystem saveSystem;

        private PlayerSystem playerSystem;
        private bool IsInitialized;
        /// <summary>
        /// Save key for the one-shot flag, built from the object id.
        /// </summary>
        private string IsAlreadyActivatedKey => $"{(_ObjectId).ToString()}/IsAlreadyActivated";
        protected SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem == null)
                    saveSystem = SubsystemManager.GetSystem<SaveSystem>();

                return saveSystem;
            }
        }

        protected PlayerSystem PlayerSystem
        {
            get
            {
                if (playerSystem == null)
                    playerSystem = SubsystemManager.GetSystem<PlayerSystem>();

                return playerSystem;
            }
        }

        public UniTask Initialize()
        {
            if (IsInitialized)
                return UniTask.CompletedTask;
            
            IsInitialized = true;
            
            // The serialized reference is replaced with the component found on this object.
            _Activator = GetComponent<CircuitDefaultActivator>();

            // The saved flag is read whenever the key exists, even if SaveState is off on this
            // instance; when there is no MainSystem, nothing is loaded.
            if (MainSystem.Instance && SaveSystem.GameContext.HasKeyBool(IsAlreadyActivatedKey))
            {
                IsAlreadyActivated = SaveSystem.GameContext.GetBool(IsAlreadyActivatedKey, false);
                if (IsAlreadyActivated && ActivateOnLoadContext)
                {
                    _Activator.IsActive = true;
                }
            }

            return UniTask.CompletedTask;
        }

        // Start is called before the first frame update
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!IsInitialized)
            {
                return;
            }
            // Only the current player subject's default body counts; all other colliders are
            // ignored.
            if (MainSystem.Instance && collision.gameObject == (PlayerSystem.CurrentPlayerSubject.DefaultBody as MonoBehaviour).gameObject)
            {
                Trigger();
            }
        }

        private void Trigger()
        {
            if (ActivateOnce)
            {
                // IsAlreadyActivated stays in memory even when SaveState is off, so one-shot mode
                // still holds for this object's lifetime.
                if (IsAlreadyActivated)
                    return;
                _Activator.IsActive = true;
                IsAlreadyActivated = true;
                if (SaveState)
                    SaveSystem.GameContext.SetBool(IsAlreadyActivatedKey, IsAlreadyActivated);
            }
            else
            {
                // Unless Continuous is set, the state goes to false and then to true, so every
                // entry produces a change from inactive to active even if the activator was
                // already on.
                if (!Continuous)
                    _Activator.IsActive = false;

                Debug.Log($"Activator: Activate");
                _Activator.IsActive = true;
            }
            
        }
    }
}

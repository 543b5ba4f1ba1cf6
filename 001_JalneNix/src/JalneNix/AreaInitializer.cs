/*
 * Holds an area scene's save points, camera confiners, name, caption and environment, and runs
 * that area's startup and teardown. InitializeAsync registers the confiners with the CameraManager
 * under the scene name. It then runs every IInitializable component in Initializables, either one
 * after another or all at once, and logs how long that took. Initialize and InitializeInternal do
 * the same work in a coroutine and report progress through a Subject. Deinitialize removes the
 * confiners under the same scene name, so that name is the key shared by both calls. The
 * CameraManager is fetched from SubsystemManager on first use and cached.
 */
using Cysharp.Threading.Tasks;
using JalneNix.Environment;
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UniRx;

namespace JalneNix
{
    /// <summary>
    /// Area情報を管理し、SystemManagerを呼び出してステージの初期化処理をします。
    /// </summary>
    public class AreaInitializer : MonoBehaviour, ILoggerSubject
    {

        /// <summary>
        /// The scene name is part of the logger name, so two areas that are loaded at once log
        /// under different names.
        /// </summary>
        public string LoggerName => $"AreaInitializer ({gameObject.scene.name})";
        
        public System.Collections.Generic.IEnumerable<GameObject> SavePoints
        {
            get { return InternalSavePoints; }
        }

        /// <summary>
        /// Values serialized under the field name SavePoints still load into this field, which
        /// leaves that name free for the public property.
        /// </summary>
        [Header("セーブポイント")]
        [FormerlySerializedAs("SavePoints")]
        [SerializeField]
        private GameObject[] InternalSavePoints;

        /// <summary>
        /// InitializeAsync and InitializeInternal register these with the CameraManager under this
        /// scene's name, and DeinitializeInternal removes them again.
        /// </summary>
        [Header("凸型カメラ範囲")]
        [SerializeField]
        public Collider2D[] Confiners;

        [SerializeField]
        private string _AreaName;

        public string AreaName => _AreaName;

        [SerializeField]
        private string _AreaNameCaption;

        public string AreaNameCaption => _AreaNameCaption;

        [Header("メインシステムのprefab")]
        [SerializeField]
        private AssetReferenceGameObject MainSystemPrefab;

        [SerializeField]
        private Transform MainCamera;

        [SerializeField]
        private AreaEnvironment _Environment;

        public AreaEnvironment Environment
        {
            get { return _Environment; }
        }

        /// <summary>
        /// Only entries that implement IInitializable are run; other components in the array are
        /// passed over.
        /// </summary>
        [SerializeField]
        private Component[] Initializables;

        [Header("デバッグ用設定")]
        [SerializeField]
        private bool DEBUG_InitializationDummyWaiting;

        void Start()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// 安全に<see cref="SavePoints"/>からセーブポイントを取得します。
        /// </summary>
        /// <param name="id">取得するセーブポイントの名前</param>
        /// <param name="returnDefaultIfNoMatches">
        /// <paramref name="id"/>でマッチするセーブポイントが一つもない場合に
        /// 代わりに適当なセーブポイントを返す
        /// </param>
        /// <returns>見つかったセーブポイント</returns>
        public Transform GetSavePoint(string id, bool returnDefaultIfNoMatches = false)
        {
            // An empty or unassigned list gives null, even when returnDefaultIfNoMatches is true.
            if(InternalSavePoints == null || InternalSavePoints.Length == 0)
            {
                return null;
            }

            // Matching is by GameObject name and skips null entries; if names are duplicated, the
            // first match in array order wins.
            GameObject savePoint = InternalSavePoints.FirstOrDefault(x => x != null && x.name == id);
            if (!savePoint)
            {
                ODebug.LogWarning(this, $"<b>AreaInitializer</b>: No save point with name \"{id}\"");
                // The fallback is simply the first element of the array.
                return returnDefaultIfNoMatches ? InternalSavePoints[0].transform : null;
            }
            return savePoint.transform;
        }

        [Obsolete("Please use async initialization instead")]
        public IObservable<float> Initialize(bool slowInitialization = false)
        {
            // The coroutine pushes progress values between 0 and 1 into this subject and completes
            // it when all initializables have finished.
            var progress = new Subject<float>();
            StartCoroutine(InitializeInternal(progress, slowInitialization));
            return progress;
        }

        public async UniTask InitializeAsync(bool slowInitialization = false)
        {
            ODebug.Log(
                this, 
                "Start initialization (" + (slowInitialization ? "slow" : "fast") +") for " + gameObject.scene.name);
            
            // The confiners are registered before any initializable runs.
            CameraManager.AddConfiner(gameObject.scene.name, Confiners);

            var sw = new Stopwatch();
            sw.Start();

            if (Initializables != null)
            {
                // In slow mode each Initialize call starts only after the previous one has
                // finished.
                if (slowInitialization) // 順に初期化
                {
                    foreach (var c in Initializables)
                    {
                        // Unity's overloaded bool check also catches destroyed objects, which are
                        // not actually null, so the log uses ?. for the case where the entry
                        // really is null.
                        if (!c) // なんらかの理由で欠損してるので無視する
                        {
                            ODebug.LogWarning(
                                this, 
                                $"The initializable of type {c?.GetType().Name} is missing.");
                            continue;
                        }
                        if (c is IInitializable i)
                            await i.Initialize();
                    }
                }
                else // 非同期に初期化
                {
                    // The using declaration disposes the factory when the method returns.
                    using var multipleTaskFactory = new global::Skeu.Utilities.CompositeUniTaskFactory();
                    foreach (var c in Initializables)
                    {
                        if (!c) // -- ditto --
                        {
                            ODebug.LogWarning(
                                this, 
                                $"The initializable of type {c?.GetType().Name} is missing.");
                            continue;
                        }
                        if (c is IInitializable i)
                            multipleTaskFactory.Add(i.Initialize());
                    }
                    await multipleTaskFactory.WhenAll();
                }
            }

            // The second argument makes UniTask.Delay ignore the time scale, so the 3000 ms wait
            // still ends while timeScale is 0.
            if (DEBUG_InitializationDummyWaiting)
                await UniTask.Delay(3000, true);

            sw.Stop();
            ODebug.Log(this, 
                $"Initialization ({(slowInitialization ? "slow" : "fast")}) for {gameObject.scene.name} finished in <b>{sw.ElapsedMilliseconds}ms</b>");
        }
        
        [Obsolete()]
        private IEnumerator InitializeInternal(ISubject<float> progress, bool slowInitialization = false)
        {
            CameraManager.AddConfiner(gameObject.scene.name, Confiners);

            ODebug.Log(this, "Start initialization for \"" + gameObject.scene.name + "\". " + "Slow (async) initialization is " + slowInitialization);

            var sw = new Stopwatch();
            sw.Start();

            // This debug wait lasts 300 frames.
            if (DEBUG_InitializationDummyWaiting)
                for (var i = 0; i < 300; i++)
                    yield return null;

            if (Initializables != null)
            {
                // The counter is reset so that a second run starts its progress from zero.
                initializedObjects = 0;
                IObservable<Unit> mergedObserver = null;
                for (var i = 0; i < Initializables.Length; i++)
                {
                    var initializable = Initializables[i];
                    if (initializable is not IInitializable) continue;
                    // Each UniTask is turned into a coroutine and then into an observable that
                    // emits once when that initializable finishes.
                    var observer = Observable.FromCoroutine(() => (initializable as IInitializable).Initialize().ToCoroutine());
                    // The observables are chained with Merge, so one subscription sees every
                    // completion, and it completes only when all of them have.
                    if (mergedObserver == null) 
                        mergedObserver = observer;
                    else 
                        mergedObserver = Observable.Merge(mergedObserver, observer);

                }

                if (mergedObserver != null)
                    mergedObserver.Subscribe(_ =>
                    {
                        initializedObjects++;
                        // The denominator is the whole array, including entries that are not
                        // IInitializable; with 4 entries of which 2 run, progress goes 0.25, 0.5,
                        // and then the completion handler sends 1.
                        progress.OnNext((float)initializedObjects / Initializables.Length);
                    }, () => {
                        sw.Stop();
                        ODebug.Log(this, $"Initialization took {sw.ElapsedMilliseconds}ms");
                        progress.OnNext(1);
                        progress.OnCompleted();
                    });
                else
                {
                    sw.Stop();
                    ODebug.Log(this, $"Initialization took {sw.ElapsedMilliseconds}ms");
                    progress.OnNext(1);
                    progress.OnCompleted();
                }
            }
            else
            {
                sw.Stop();
                ODebug.Log(this, $"Initialization for \"{gameObject.scene.name}\" took {sw.ElapsedMilliseconds}ms");
                progress.OnNext(1);
                progress.OnCompleted();
            }
        }

        public IObservable<float> Deinitialize()
        {
            var progress = new Subject<float>();
            StartCoroutine(DeinitializeInternal(progress));
            return progress;
        }

        private IEnumerator DeinitializeInternal(ISubject<float> progress)
        {
            // This removes what InitializeAsync or InitializeInternal registered under the same
            // scene name.
            CameraManager.RemoveConfiner(gameObject.scene.name);

            // Waits one frame before reporting completion.
            yield return null;

            progress.OnNext(1);
            progress.OnCompleted();
        }

        /// <summary>
        /// Only the area whose scene is the active scene starts the main system; in any other scene
        /// the assigned MainCamera is passed to Destroy instead.
        /// </summary>
        IEnumerator SetupMainSystem()
        {
            // このエリアのシーンが開かれているか
            if (SceneManager.GetActiveScene() == gameObject.scene)
            {
                // ゲームがデバッグ起動されているか
                if (!MainSystem.Instance)
                {
                    // ゲームが起動されていない場合, 
                    // メインシステムを初期化し直し, ゲームを起動する

                    // デバッグ情報
                    ODebug.Log(this, "Debug Initialization! (at " + gameObject.scene.name + ")");
                    UnityEngine.Time.timeScale = 0;                                                 // ポーズ

                    // メインシステムの参照を作る
                    var op = Addressables.LoadAssetAsync<GameObject>(MainSystemPrefab);
                    // Yielding on the handle waits until the prefab has loaded, so op.Result is
                    // ready on the next line.
                    yield return op;
                    var mainSystemCopy = Instantiate(op.Result);

                    // メインシステムを起動
                    mainSystemCopy.GetComponent<MainSystem>().InitializeAtDebug(gameObject.scene.name).Forget();
                }
                else
                {
                    // A MainSystem that exists but still has status None has not started, so it is
                    // started here in debug mode; in any other status it is left alone.
                    if (MainSystem.Instance.Status.Value == MainSystemStatus.None)
                        MainSystem.Instance.InitializeAtDebug(gameObject.scene.name).Forget();
                }
            }
            else
            {
                if (MainCamera)
                {
                    Destroy(MainCamera);            // 消滅だけを行う
                }
            }
        }

        // -- Helpers -- //

        protected CameraManager CameraManager
        {
            get
            {
                // The lookup runs on first access only, and the result is reused afterwards.
                if (cameraManager == null)
                {
                    cameraManager = SubsystemManager.GetSystem<CameraManager>();
                }
                return cameraManager;
            }
        }
        private CameraManager cameraManager;

        /// <summary>
        /// Counts finished initializables for the progress ratio in InitializeInternal.
        /// </summary>
        private int initializedObjects;

        /// <summary>
        /// デバッグ用コードです。BTTボタンから呼び出されます。
        /// </summary>
        public void BackToTitle()
        {
            MainSystem.Instance.BackToTitle();
        }

        /// <summary>
        /// Returns false and changes nothing while the game is playing or when the new array
        /// matches the current one; it returns true only when the array was replaced.
        /// </summary>
        bool SetInitializables(Component[] initializables)
        {
            if (Application.isPlaying)
            {
                ODebug.LogError(this, "Setting Initializables to AreaInitializer is not allowed at runtime.");
                return false;
            }
            // SequenceEqual compares the two arrays element by element in order.
            if (Initializables.SequenceEqual(initializables)) return false;
            this.Initializables = initializables;
            return true;
        }
    }
}

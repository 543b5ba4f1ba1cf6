/*
 * Coordinates which Unity scenes, called areas, are loaded additively around a target area, using
 * the area graph in _AreaLayoutMain. LoadArea starts LoadAreaAsync, which waits for any background
 * preparation, rebuilds the Guaranteed and ToPrepare lists, loads missing guaranteed scenes,
 * unloads loaded ones in neither list, then runs each new scene's AreaInitializer. It reports 0 to
 * 1 progress through the returned observable. Separately, while isAreaPreparationActive is set,
 * Update prepares ToPrepare areas in the background one at a time, using Preparing as a one-slot
 * lock that LoadAreaAsync also waits on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace JalneNix.MainSystems
{
    [System.Obsolete("MainSystemのリファクタリングに伴い、AreaManagerの機能はAreaSystemに移されました。")]
    public class AreaManager : MonoBehaviour
    {
        public AreaLoadingModeType AreaLoadingMode
        {
            get { return _AreaLoadingMode; }
        }

        /// <summary>
        /// Read-only view of the areas counted as loaded; areas are added once their scenes are
        /// activated or prepared, and removed only after their scenes finish unloading.
        /// </summary>
        public IReadOnlyList<AreaLayoutNode> LoadedArea => _LoadedArea;

        private List<AreaLayoutNode> _LoadedArea = new List<AreaLayoutNode>();

        /// <summary>
        /// Areas that must be loaded before LoadAreaAsync finishes; replaced by
        /// UpdateAreaListToLoad on every LoadArea call.
        /// </summary>
        private List<AreaLayoutNode> Guaranteed = new List<AreaLayoutNode>();
        /// <summary>
        /// Areas loaded in the background by PrepareArea; also shields loaded areas from being
        /// unloaded.
        /// </summary>
        private List<AreaLayoutNode> ToPrepare = new List<AreaLayoutNode>();
        /// <summary>
        /// The area whose background preparation is running, or null; at most one runs at a time.
        /// </summary>
        public AreaLayoutNode Preparing { get; private set; } = null;

        private AreaLoadingModeType _AreaLoadingMode;
        public bool isAreaPreparationActive = false;

        [SerializeField]
        private AreaLayout _AreaLayoutMain = null;

        public enum AreaLoadingModeType
        {
            Fast,
            Safe
        }

        private void Update()
        {
            if (isAreaPreparationActive)
                PrepareArea();
        }

        /// <summary>
        /// Starts preparing the first ToPrepare area that is not yet loaded, but only when nothing
        /// is being prepared; otherwise the loop finds nothing to start and Update tries again next
        /// frame.
        /// </summary>
        private void PrepareArea()
        {
            foreach (AreaLayoutNode area in ToPrepare)
            {
                if (_LoadedArea.Contains(area))
                    continue;
                if (Preparing == null)
                {
                    Preparing = area;
                    StartCoroutine(PrepareEachArea(area));
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// Loads the scene with activation allowed, runs its initializer in slow mode without
        /// progress reporting, then marks it loaded and frees the Preparing slot.
        /// </summary>
        private IEnumerator PrepareEachArea(AreaLayoutNode area)
        {
            yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(area.AreaName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            yield return StartCoroutine(InitializeArea(area, null, 0f, 0, true));
            _LoadedArea.Add(area);
            Preparing = null;
        }

        #region Loading

        /// <summary>
        /// エリア読み込み．どのエリアが読み込まれるべきかが変わり，新たな読み込みが必要になるたびに呼び出す必要がある．
        /// </summary>
        public IObservable<float> LoadArea(string AreaName)
        {
            // The coroutine runs up to its first yield inside StartCoroutine, so progress values
            // may be pushed before this method returns.
            Subject<float> LoadingProgress = new Subject<float>();
            StartCoroutine(LoadAreaAsync(AreaName, LoadingProgress));
            return (LoadingProgress);
        }

        /// <summary>
        /// 読み込み負荷を軽減 -> 読み込み完了までの時間増大 -> プレイヤーが待機 -> 次のエリアに到達
        /// </summary>
        IEnumerator LoadAreaAsync(string AreaName, Subject<float> LoadingProgress)
        {
            Debug.Log("AreaManager: Start Automated Area Loading Process from " + AreaName);
            bool isFrameDelayNeeded = false;
            // UpdateAreaListToLoad replaces ToPrepare, so the running preparation must finish
            // first; the game sequence stays frozen under this key meanwhile.
            if (Preparing != null)
            {
                var time = SubsystemManager.GetSystem<TimeManager>();
                time.FreezeGameSequence("AreaManagerWaitingForCurrentPreparation");
                
                Debug.Log("AreaManager: 現在初期化中のシーンのロードを待っています……: " + Preparing.AreaName);
                while (Preparing != null)
                {
                    yield return null;
                }
                
                time.UnfreezeGameSequence("AreaManagerWaitingForCurrentPreparation");
            }
            
            UpdateAreaListToLoad(AreaName);

            List<AreaLayoutNode> AreaToLoad = new List<AreaLayoutNode>();
            List<AreaLayoutNode> AreaToUnLoad = new List<AreaLayoutNode>();

            foreach (AreaLayoutNode area in Guaranteed)
            {
                if (_LoadedArea.Contains(area))
                    continue;
                Debug.Log("AreaManager: 同期ロードが必要かつ未ロードのエリア: " + area.AreaName);
                AreaToLoad.Add(area);
            }

            if (AreaToLoad.Count > 0)
            {
                isFrameDelayNeeded = true;
                Debug.Log("AreaManager: FrameDelayed");
            }

            // An area is unloaded only if the new lists contain it nowhere, so areas still
            // guaranteed or queued for preparation stay loaded.
            foreach (AreaLayoutNode area in _LoadedArea)
            {
                if (Guaranteed.Contains(area))
                    continue;
                if (ToPrepare.Contains(area))
                    continue;
                Debug.Log("AreaManager: アンロードするエリア: " + area.AreaName);
                AreaToUnLoad.Add(area);
            }

            if ((AreaToLoad.Count > 0) || (AreaToUnLoad.Count > 0))
            {
                List<AsyncOperation> AOAreaToLoad = new List<AsyncOperation>();

                int i = 0;
                float singleSceneLoadProgress;
                // The load and unload phases share the first half of the progress range; with 2
                // scenes to load and 2 to unload each step is 0.5 / 4 = 0.125, so loading ends at
                // 0.25 and unloading at 0.5. isFrameDelayNeeded is true exactly when something is
                // to be loaded.
                if (isFrameDelayNeeded) singleSceneLoadProgress = 0.5f / (AreaToLoad.Count + AreaToUnLoad.Count);
                else singleSceneLoadProgress = 0.5f / AreaToLoad.Count;

                foreach (AreaLayoutNode area in AreaToLoad)
                {
                    Debug.Log("AreaManager: Load " + area.AreaName);
                    AsyncOperation load = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(area.AreaName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    // With activation held back, Unity stops a scene's progress at 0.9, which is
                    // why the loop below stops there. Each scene is loaded in turn, then all of
                    // them are activated together.
                    load.allowSceneActivation = false;
                    AOAreaToLoad.Add(load);
                    while (load.progress < 0.9f)
                    {
                        // Scales 0 to 0.9 onto this scene's share; for the second of two scenes
                        // (share 0.125), progress 0.45 gives 0.125 + 0.0625 = 0.1875.
                        float f = singleSceneLoadProgress * load.progress * (1f / 0.9f);
                        LoadingProgress.OnNext(singleSceneLoadProgress * i + f);
                        yield return null;
                    }
                    i++;
                }

                Debug.Log("AreaManager: 遷移開始");

                foreach (AsyncOperation o in AOAreaToLoad)
                {
                    o.allowSceneActivation = true;
                }
                // The new areas are recorded as loaded right after activation, before
                // initialization, and so before the unload phase iterates _LoadedArea.
                _LoadedArea.AddRange(AreaToLoad);

                i = 0;

                // When areas were loaded, unloads run in sequence, each awaited and reported.
                // Otherwise only unloads are pending, so they run in a separate coroutine that is
                // not awaited.
                if (isFrameDelayNeeded)
                {
                    foreach (AreaLayoutNode node in AreaToUnLoad)
                    {
                        Debug.Log("AreaManager: Unload " + node.AreaName);
                        yield return StartCoroutine(DeinitializeArea(node));
                        yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(node.AreaName);
                        _LoadedArea.Remove(node);
                        i++;
                        LoadingProgress.OnNext(singleSceneLoadProgress * (AreaToLoad.Count + i));
                        yield return null;
                    }
                }
                else StartCoroutine(UnloadArea(AreaToUnLoad));

                if (isFrameDelayNeeded) yield return null;

                // Initialization fills the second half; with 2 new areas each gets 0.25, so
                // progress reads 0.75 and then 1.0.
                float singleScenInitializationProgress = 0.5f / AreaToLoad.Count;
                i = 0;
                foreach (AreaLayoutNode node in AreaToLoad)
                {
                    yield return StartCoroutine(InitializeArea(node, LoadingProgress, singleScenInitializationProgress, i));
                    i++;
                    LoadingProgress.OnNext(0.5f + (singleScenInitializationProgress * i));
                }
            }

            LoadingProgress.OnCompleted();
        }

        IEnumerator UnloadArea(List<AreaLayoutNode> area)
        {
            foreach (AreaLayoutNode node in area)
            {
                Debug.Log("AreaManager: Unload " + node.AreaName);
                yield return StartCoroutine(DeinitializeArea(node));
                yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(node.AreaName);
                _LoadedArea.Remove(node);
                yield return null;
            }
        }

        /// <summary>
        /// Registers a scene that is already loaded under a name known to the layout, then
        /// initializes it. For an unknown name it logs a warning and throws NullReferenceException,
        /// unless ignoreUnregisteredArea is set.
        /// </summary>
        public IEnumerator AddLoadedArea(string AreaName, bool doInitialization, bool ignoreUnregisteredArea)
        {
            AreaLayoutNode n = _AreaLayoutMain.GetAreaLayoutNode(AreaName);

            if (n == null)
            {
                Debug.LogWarning("AreaManager: Attempt to add unregistered area: " + AreaName);
                if (!ignoreUnregisteredArea)
                    throw new System.NullReferenceException();
            }
            else
            {
                _LoadedArea.Add(n);
                yield return StartCoroutine(InitializeArea(n));
            }
        }

        /// <summary>
        /// Polls each frame until the scene reports loaded, then runs the AreaInitializer under the
        /// first root object named "AreaRoot". Initializer progress a is mapped to 0.5 + share *
        /// (areaIndex + a). For example, index 1, share 0.25 and a = 0.5 give 0.875.
        /// </summary>
        private IEnumerator InitializeArea(AreaLayoutNode node, Subject<float> LoadingProgress = null, float singleScenInitializationProgress = 0, int areaIndex = 0, bool slowInitialization = false)
        {
            IEnumerable<GameObject> roots;
            // The scene's roots may not be available right after loading, so this polls every
            // frame until the scene has finished loading.
            while (true)
            {
                var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(node.AreaName);
                if (scene.isLoaded)
                {
                    roots = scene.GetRootGameObjects()
                           .Where(x => x.name == "AreaRoot");
                    break;
                }
                
                yield return null;
            }
            
            // A scene with no "AreaRoot" root, or no AreaInitializer beneath it, finishes at once
            // without any initialization.
            if (roots.Count() > 0)
            {
                AreaInitializer initializer = roots.First().GetComponentInChildren<AreaInitializer>();
                if (initializer)
                {
                    IObservable<float> result = initializer.Initialize(slowInitialization);
                    if (LoadingProgress != null)
                        result.Subscribe((float a) => LoadingProgress.OnNext(0.5f + (singleScenInitializationProgress * (areaIndex + a))));

                    yield return result.ToYieldInstruction();
                }
            }
        }

        /// <summary>
        /// Mirrors InitializeArea's lookup, but without waiting, because it is only called on
        /// scenes that are still loaded.
        /// </summary>
        private IEnumerator DeinitializeArea(AreaLayoutNode node)
        {
            Debug.LogWarning("AreaManager: Deinitialize " + node.AreaName);
            IEnumerable<GameObject> roots = UnityEngine.SceneManagement.SceneManager.GetSceneByName(node.AreaName).GetRootGameObjects()
                   .Where(x => x.name == "AreaRoot");

            if (roots.Count() > 0)
            {
                AreaInitializer initializer = roots.First().GetComponentInChildren<AreaInitializer>();
                if (initializer)
                    yield return initializer.Deinitialize().ToYieldInstruction();
            }
        }

        /// <summary>
        /// 現在のエリア情報を更新
        /// </summary>
        void UpdateAreaListToLoad(string AreaName)
        {
            //初期化
            Guaranteed = new List<AreaLayoutNode>();
            ToPrepare = new List<AreaLayoutNode>();

            //間接同期エリアを格納するプレースホルダ
            List<AreaLayoutNode> ActuallyGuaranteed = new List<AreaLayoutNode>();

            //各エリア読み込み判定

            AreaLayoutNode ThisNode = _AreaLayoutMain.GetAreaLayoutNode(AreaName);
            // First level: the nodes the layout returns for the target area are always loaded
            // before the load finishes.
            Guaranteed.AddRange(_AreaLayoutMain.GetAllAreaDependingOn(ThisNode));

            // Safe mode appends to Guaranteed inside this loop, so it iterates a snapshot;
            // enumerating the live list while adding to it would throw.
            foreach (AreaLayoutNode guaranteed in Guaranteed.ToArray())
            {
                Debug.Log("AreaManager: ロードが保証されるべきエリア: " + guaranteed.AreaName);
                foreach (AreaLayoutNode indirectDependency in _AreaLayoutMain.GetAllAreaDependingOn(guaranteed).ToArray<AreaLayoutNode>())
                {
                    if (Guaranteed.Contains(indirectDependency))
                        continue;
                    if (indirectDependency == ThisNode)
                        continue;

                    // Second level: Fast queues these areas for background preparation, while Safe
                    // loads them up front. Example: target A gives [B] and B gives [A, C]. Fast
                    // yields Guaranteed [B, A] and ToPrepare [C]. Safe yields Guaranteed [B, C,
                    // A], and C's own nodes go to ToPrepare.
                    switch (AreaLoadingMode)
                    {

                        case AreaLoadingModeType.Fast:
                            {
                                Debug.Log("非同期ロードを行う間接エリア: " + indirectDependency.AreaName);
                                ToPrepare.Add(indirectDependency);
                                break;
                            }
                        case AreaLoadingModeType.Safe:
                            {
                                Debug.Log("同期ロードを行う間接エリア: " + indirectDependency.AreaName);
                                Guaranteed.Add(indirectDependency);
                                ActuallyGuaranteed.Add(indirectDependency);
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }

            // In Safe mode, a third level, reached from the areas promoted above, is queued for
            // background preparation.
            if (AreaLoadingMode == AreaLoadingModeType.Safe)
            {
                foreach (AreaLayoutNode actuallyGuaranteed in ActuallyGuaranteed)
                {
                    foreach (AreaLayoutNode indirectDependency in _AreaLayoutMain.GetAllAreaDependingOn(actuallyGuaranteed).ToArray<AreaLayoutNode>())
                    {
                        if (Guaranteed.Contains(indirectDependency))
                            continue;
                        if (indirectDependency == ThisNode)
                            continue;

                        Debug.Log("非同期ロードを行う間接間接エリア: " + indirectDependency.AreaName);
                        ToPrepare.Add(indirectDependency);
                    }
                }
            }

            // The target itself is added last, so it is skipped by the dependency checks above yet
            // still counts as guaranteed.
            Guaranteed.Add(_AreaLayoutMain.GetAreaLayoutNode(AreaName));
        }

        #endregion

        /// <summary>
        /// Looks up a save point by id through the area's AreaInitializer; returns null when the
        /// scene has no "AreaRoot" root or no initializer.
        /// </summary>
        public Transform GetSavePosition(string area, string id)
        {
            var roots = UnityEngine.SceneManagement.SceneManager.GetSceneByName(area).GetRootGameObjects()
                .Where(x => x.name == "AreaRoot");
            if (roots != null && roots.Count() > 0)
            {
                AreaInitializer initializer = roots.First().GetComponentInChildren<AreaInitializer>();
                if (initializer)
                    return initializer.GetSavePoint(id);
            }

            return null;

        }
    }
}

/*
 * Runs the title screen. On Start it shows the version, builds one menu item per existing save
 * slot plus a new-game item, and plays an intro that ends by entering the initial menu. Submitting
 * any slot item reserves that slot (null for the new-game item). It then stops the music, fades,
 * and loads the SaveUnitLoading scene. isOperationLocked lets only the first submit proceed.
 */
using Cysharp.Threading.Tasks;
using JalneNix.DiscordIntegration;
using JalneNix.Settings;
using JalneNix.Wwise;
using Skeu;
using System;
using System.Linq;
using System.Threading;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UITitle : MonoBehaviour
    {
        [SerializeField]
        [Multiline]
        private string versionFormat = "JalneNix version: {0}\n{1}";
        [SerializeField]
        private Text versionText = null;

        [SerializeField]
        [Multiline(5)]
        private string saveUnitPreviewFormat = "{0}\n\n{1}\n\n{2}";

        [SerializeField]
        [Multiline(5)]
        private string saveUnitPreviewEmptyFormat = "{0}";

        [SerializeField]
        private Text previewSaveUnitText = null;

        [SerializeField]
        private UIFade fade = null;

        [SerializeField]
        private UITextShuffle actionDescription = null;

        [SerializeField]
        private UIFade titleLogoCover = null;

        [SerializeField]
        private UIEmissiveDissolveExposition logo = null;

        [SerializeField]
        private SkeuMenuGroup initialMenu = null;

        [SerializeField]
        [Multiline(5)]
        private string saveUnitLabelFormat = "{0} {1}\n{2}\n{3}";

        [SerializeField]
        private GameObject saveSlotItemTemplate;

        [SerializeField]
        private SkeuMenuItem newGameSaveSlotItem;

        [SerializeField]
        private RectTransform saveSlotItemRoot;

        [SerializeField]
        private WwiseBGMSource bgmSource;

        [SerializeField]
        private AK.Wwise.Event evStartGame;

        private CancellationTokenSource CancelPreviewSaveUnit { get; set; }

        private bool isOperationLocked = false;

        private void Start()
        {
            // The second placeholder of versionFormat is filled with an empty string.
            versionText.text = string.Format(versionFormat, Application.version, "");

            BuildSaveSlotUI();
            IntroAnimation().Forget();

            // Sets the title-screen activity, passing a Japanese text and an English text.
            DiscordIntegration.DiscordIntegration.SetActivity("タイトル画面", "Title screen");
        }

        private void BuildSaveSlotUI()
        {
            // The slot list is refreshed from the file system first, so GetExistingSlots reflects
            // the current files.
            SaveUnitIO.UpdateSaveSlotsFromFileSystem();
            newGameSaveSlotItem.OnSubmitObservable.Subscribe(_ => StartGame(null)).AddTo(this);

            var slots = SaveUnitIO.GetExistingSlots();
            // Newest save first: slots are sorted by SavedTimeUtc in descending order.
            foreach (var slot in slots.OrderByDescending(s => s.Header.SavedTimeUtc))
            {
                // Any exception inside is caught, so a failure on one slot abandons that slot and
                // the loop continues with the next.
                try
                {
                    var captSlot = slot;
                    // Only auto-save slots get the bracketed label, which fills {0} of
                    // saveUnitLabelFormat. Local time, chapter text and place id fill {1} to {3}.
                    // For example, a manual slot at chapter 3 gives " <time>\nChapter 3\n<place>".
                    var autoSlotMessage = slot.SlotType == SaveSlotType.Auto ? "[オートセーブ]" : "";
                    var datetime = slot.Header.SavedTimeUtc.ToLocalTime().ToString();
                    var chapter = $"Chapter {slot.Header.MainScenarioState.Chapter}";
                    var placeName = slot.Header.PlaceId;
                    var item = Instantiate(saveSlotItemTemplate, saveSlotItemRoot);
                    item.GetComponent<SkeuMenuItem>().OnSubmitObservable.Subscribe(_ => StartGame(captSlot)).AddTo(this);
                    item.GetComponentInChildren<Text>().text = string.Format(saveUnitLabelFormat, autoSlotMessage, datetime, chapter, placeName);
                }
                catch
                {
                }
            }
        }

        private void StartGame(SaveSlot slot)
        {
            // The lock is not released in this class; the scene is replaced once InternalStart
            // finishes.
            if (isOperationLocked) return;
            isOperationLocked = true;

            // The slot is reserved before the scene switch; null stands for the new-game item.
            SaveUnitLoading.ReserveSaveSlotToLoad(slot);

            InternalStart().Forget();

        }

        public void JumpToTwitter()
        {
            Application.OpenURL("https://twitter.com/game_author");
        }

        private async UniTaskVoid InternalStart()
        {
            // The music stops and the start sound is posted before the fade, and the scene loads
            // only after FadeIn completes.
            bgmSource.Stop();
            evStartGame.Post(gameObject);

            await fade.FadeIn(0.57f, UpdateMode.Scaled);

            SceneManager.LoadScene("SaveUnitLoading");
        }

        public void DeleteSelectedSaveUnit()
        {
        }

        public void UpdateActionDescription(string text)
        {
            actionDescription.SetText(text).Forget();
        }

        public void Quit()
        {
            Application.Quit();
        }

        private async UniTaskVoid IntroAnimation()
        {
            // Both fades start at 1, the value that FadeOut later moves away from.
            fade.SetFadeImmediately(1);
            titleLogoCover.SetFadeImmediately(1);

            var startTime = Time.time;
            // For the first half second of scaled time, the logo cutout is held at 0 every frame.
            while (Time.time - startTime < 0.5f)
            {
                logo.cutout = 0;
                await UniTask.Yield();
            }

            await fade.FadeOut(2, UpdateMode.Scaled);

            bgmSource.Play();

            // The cutout rises by 0.5 per second of scaled time, so it goes from 0 to 1 in about
            // two seconds; at 60 frames per second each step adds about 0.0083. The loop breaks
            // before assigning a value of 1 or more, so 1 is set after it.
            var logoCutout = 0f;
            while (true)
            {
                logoCutout += 0.5f * Time.deltaTime;
                if (logoCutout >= 1) break;
                logo.cutout = logoCutout;
                await UniTask.Yield();
            }
            logo.cutout = 1;

            await UniTask.Delay(TimeSpan.FromSeconds(1));
            await titleLogoCover.FadeOut(2, UpdateMode.Scaled);

            // The menu is entered only after the whole intro, so no menu input is taken while it
            // plays.
            initialMenu.EnterMenuGroup();
        }
    }
}

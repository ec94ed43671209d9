using Cysharp.Threading.Tasks;
using Falcon.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    /// <summary>
    /// The in-flight pause menu: Resume, Photo mode, Settings and End or Abort Sortie. It stays
    /// hidden until ShowPauseMenu opens it and closes again on the player's choice.
    /// </summary>
    public class PauseMenu : MonoBehaviour
    {
        /// <summary>
        /// The player's choice.
        /// </summary>
        public enum Result
        {
            Resume,
            PhotoMode,
            FinishMission
        }

        [SerializeField] private GameObject panel;
        [SerializeField] private Button resumeButton;
        [SerializeField] private Button photoModeButton;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button finishMissionButton;
        [SerializeField] private TextMeshProUGUI finishMissionText;
        [SerializeField] private TextMeshProUGUI titleText;
        [Tooltip("Settings menu opened by the Settings button; the button is hidden without it.")]
        public SettingsMenu SettingsMenuPrefab;

        public bool IsOpen => panel.activeSelf;

        private Result? choice;

        private void Awake()
        {
            resumeButton.onClick.AddListener(() => choice = Result.Resume);
            photoModeButton.onClick.AddListener(() => choice = Result.PhotoMode);
            finishMissionButton.onClick.AddListener(() => choice = Result.FinishMission);
            settingsButton.onClick.AddListener(() => OpenSettings().Forget());
            panel.SetActive(false);
        }

        /// <summary>
        /// Shows the menu with the finish button labelled as given and waits for a choice. The
        /// settings menu opens over it and returns to it.
        /// </summary>
        public async UniTask<Result> ShowPauseMenu(string finishMissionButtonText, bool isMissionInProgress)
        {
            choice = null;
            finishMissionText.text = finishMissionButtonText;
            titleText.text = isMissionInProgress ? "PAUSED" : "PAUSED - MISSION OVER";
            settingsButton.gameObject.SetActive(SettingsMenuPrefab != null);
            panel.SetActive(true);

            await UniTask.WaitUntil(() => choice.HasValue, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            panel.SetActive(false);
            return choice.Value;
        }

        private async UniTaskVoid OpenSettings()
        {
            panel.SetActive(false);
            SettingsMenu menu = Instantiate(SettingsMenuPrefab, transform);
            await menu.RunSettingsMenu();
            panel.SetActive(true);
        }

        /// <summary>
        /// Builds a pause menu under the parent (a canvas) with the buttons "Resume", "PhotoMode",
        /// "Settings" and "FinishMission".
        /// </summary>
        public static PauseMenu Build(Transform parent)
        {
            GameObject root = PrefabTools.Panel("PauseMenu", parent);
            root.SetActive(false);
            Transform panel = PrefabTools.Panel("Panel", root.transform).transform;
            PauseMenu menu = root.AddComponent<PauseMenu>();
            PrefabTools.SetField(menu, nameof(panel), panel.gameObject);
            PrefabTools.SetField(menu, nameof(titleText), PrefabTools.Label("Title", panel, "PAUSED"));
            PrefabTools.SetField(menu, nameof(resumeButton), PrefabTools.Button("Resume", panel, "Resume"));
            PrefabTools.SetField(menu, nameof(photoModeButton), PrefabTools.Button("PhotoMode", panel, "Photo mode"));
            PrefabTools.SetField(menu, nameof(settingsButton), PrefabTools.Button("Settings", panel, "Settings"));
            Button finish = PrefabTools.Button("FinishMission", panel, "End Sortie");
            PrefabTools.SetField(menu, nameof(finishMissionButton), finish);
            PrefabTools.SetField(menu, nameof(finishMissionText), finish.GetComponentInChildren<TextMeshProUGUI>(true));
            root.SetActive(true);
            return menu;
        }
    }
}

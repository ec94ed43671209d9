using System.Collections;
using Falcon.Game2;
using UnityEngine;

namespace Falcon.UI
{
    /// <summary>
    /// Opens the start-up dialogs when they are due: the new-version dialog, then the
    /// head-tracking first-run dialog. The version is stored once the new-version dialog closes.
    /// </summary>
    public class StartupDialogManager : MonoBehaviour
    {
        public static StartupDialogManager Instance { get; private set; }

        public DialogNewVersion NewVersionDialog;
        public DialogHeadTrackingFirstTime HeadTrackingDialog;

        /// <summary>
        /// True while a start-up dialog is open.
        /// </summary>
        public bool IsRunning { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        private void Start()
        {
            StartCoroutine(RunStartupDialogs());
        }

        private IEnumerator RunStartupDialogs()
        {
            IsRunning = true;
            if (NewVersionDialog != null)
            {
                NewVersionDialog.OpenIfNecessary(false);
                yield return new WaitWhile(() => NewVersionDialog.IsOpen);
                if (GameSettings.OneTime.Version != Application.version)
                {
                    GameSettings.OneTime.Version = Application.version;
                    GameSettings.SaveOneTimeSettings();
                }
            }

            if (HeadTrackingDialog != null)
            {
                HeadTrackingDialog.OpenIfNecessary(false);
                yield return new WaitWhile(() => HeadTrackingDialog.IsOpen);
            }

            IsRunning = false;
        }

        /// <summary>
        /// Builds the manager and both dialogs under the parent (a canvas), the dialogs hidden:
        /// "DialogNewVersion" with the buttons "ViewChangelog" and "Continue" and its
        /// "ChangelogViewer" (button "Close"), and "DialogHeadTracking" with "Yes" and "No".
        /// </summary>
        public static StartupDialogManager Build(Transform parent)
        {
            GameObject root = PrefabTools.Panel("StartupDialogs", parent);
            root.SetActive(false);
            StartupDialogManager manager = root.AddComponent<StartupDialogManager>();

            GameObject viewerObject = PrefabTools.Panel("ChangelogViewer", root.transform);
            viewerObject.SetActive(false);
            ChangelogViewer viewer = viewerObject.AddComponent<ChangelogViewer>();
            viewer.Text = PrefabTools.Label("Changelog", viewerObject.transform, "");
            viewer.CloseButton = PrefabTools.Button("Close", viewerObject.transform, "Close");

            GameObject newVersion = PrefabTools.Panel("DialogNewVersion", root.transform);
            newVersion.SetActive(false);
            manager.NewVersionDialog = newVersion.AddComponent<DialogNewVersion>();
            PrefabTools.SetField(manager.NewVersionDialog, "ChangelogViewer", viewerObject);
            PrefabTools.SetField(manager.NewVersionDialog, "Canvas", newVersion.AddComponent<Canvas>());
            PrefabTools.SetField(manager.NewVersionDialog, "Title", PrefabTools.Label("Title", newVersion.transform, ""));
            PrefabTools.SetField(manager.NewVersionDialog, "ViewChangeLogButton", PrefabTools.Button("ViewChangelog", newVersion.transform, "View changelog"));
            PrefabTools.SetField(manager.NewVersionDialog, "ContinueButton", PrefabTools.Button("Continue", newVersion.transform, "Continue"));

            GameObject headTracking = PrefabTools.Panel("DialogHeadTracking", root.transform);
            headTracking.SetActive(false);
            manager.HeadTrackingDialog = headTracking.AddComponent<DialogHeadTrackingFirstTime>();
            PrefabTools.Label("Question", headTracking.transform, "Do you use head tracking?");
            PrefabTools.SetField(manager.HeadTrackingDialog, "YesButton", PrefabTools.Button("Yes", headTracking.transform, "Yes"));
            PrefabTools.SetField(manager.HeadTrackingDialog, "NoButton", PrefabTools.Button("No", headTracking.transform, "No"));

            root.SetActive(true);
            return manager;
        }

        /// <summary>
        /// The first-time control setup: asks whether head tracking is used and waits for the
        /// answer, which the dialog saves in the system settings.
        /// </summary>
        public IEnumerator RunFirstTimeControlSetup()
        {
            if (HeadTrackingDialog == null)
                yield break;
            HeadTrackingDialog.OpenIfNecessary(true);
            yield return new WaitWhile(() => HeadTrackingDialog.IsOpen);
        }
    }
}

/*
 * Hosts the settings screen, showing one page prefab at a time under pageRoot and saving all
 * settings when it closes. Awake fills the page-to-prefab and page-to-button maps and wires the
 * tab, close and defaults buttons, so these maps exist before any SwitchPage call. RunSettingsMenu
 * opens the start page, then polls each Update until the close button sets isCloseRequested, saves
 * through GameSettings and destroys the menu. The defaults button forwards to whichever
 * ISettingsPage is currently shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Falcon.Game2;

namespace Falcon.UI
{
    public class SettingsMenu : MonoBehaviour
    {
        [Header("Page prefabs")]
        [SerializeField] RectTransform systemPrefab;
        [SerializeField] RectTransform gameplayPrefab;
        [SerializeField] RectTransform cameraPrefab;
        [SerializeField] RectTransform audioPrefab;
        [SerializeField] RectTransform controlsPrefab;

        [Header("Tab buttons")]
        [SerializeField] Button systemButton;
        [SerializeField] Button gameplayButton;
        [SerializeField] Button cameraButton;
        [SerializeField] Button audioButton;
        [SerializeField] Button controlsButton;
        [SerializeField] Button bindingsButton;

        [Header("Unviersal Buttons")]
        [SerializeField] Button closeButton;
        [SerializeField] Button defaultsButton;

        [Space]
        [SerializeField] RectTransform pageRoot;

        [Header("On Start")]
        [SerializeField] SettingsPage activePageOnStart;

        /// <summary>
        /// SwitchPage indexes pagePrefabs directly, so a page not listed in Awake would throw
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<SettingsPage, RectTransform> pagePrefabs;
        Dictionary<SettingsPage, Button> modeToButton;
        RectTransform activePageObject;
        ISettingsPage activePage;

        /// <summary>
        /// Set only by the close button and read by the wait in RunSettingsMenu.
        /// </summary>
        bool isCloseRequested;

        public enum SettingsPage
        {
            System, Gameplay, Audio, Controls, Camera
        }

        void Awake()
        {
            pagePrefabs = new Dictionary<SettingsPage, RectTransform>()
            {
                { SettingsPage.System, systemPrefab },
                { SettingsPage.Gameplay, gameplayPrefab },
                { SettingsPage.Audio, audioPrefab },
                { SettingsPage.Controls, controlsPrefab },
                { SettingsPage.Camera, cameraPrefab },
            };

            modeToButton = new Dictionary<SettingsPage, Button>()
            {
                { SettingsPage.System, systemButton },
                { SettingsPage.Gameplay, gameplayButton },
                { SettingsPage.Audio, audioButton },
                { SettingsPage.Controls, controlsButton },
                { SettingsPage.Camera, cameraButton },
            };

            systemButton.onClick.AddListener(() => SwitchPage(SettingsPage.System));
            gameplayButton.onClick.AddListener(() => SwitchPage(SettingsPage.Gameplay));
            audioButton.onClick.AddListener(() => SwitchPage(SettingsPage.Audio));
            controlsButton.onClick.AddListener(() => SwitchPage(SettingsPage.Controls));
            cameraButton.onClick.AddListener(() => SwitchPage(SettingsPage.Camera));

            closeButton.onClick.AddListener(() => isCloseRequested = true);
            defaultsButton.onClick.AddListener(() => LoadDefaultsOnSelectedPage());
        }

        public async UniTask RunSettingsMenu()
        {
            SwitchPage(activePageOnStart);

            // wait till close is requested
            await UniTask.WaitUntil(() => isCloseRequested, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            // Reached only after close was requested; if the menu is destroyed first, the destroy
            // token cancels the wait, which throws, so nothing is saved.
            GameSettings.SaveAllSettings();
            Destroy(gameObject);
        }

        public void SwitchPage(SettingsPage page)
        {
            if (activePageObject != null)
            {
                // Destroy takes effect at the end of the frame, so the old and new page coexist
                // under pageRoot for the rest of this frame.
                Destroy(activePageObject.gameObject);
            }
            
            foreach (KeyValuePair<SettingsPage, Button> pair in modeToButton) 
            {
                // The shown page's tab is made non-interactable so it can't be reselected, and
                // every other tab is re-enabled.
                pair.Value.interactable = pair.Key != page;
            }
            
            activePageObject = Instantiate(pagePrefabs[page], pageRoot);
            // activePage is null if the prefab root has no ISettingsPage component.
            activePage = activePageObject.GetComponent<ISettingsPage>();
        }

        public void LoadDefaultsOnSelectedPage()
        {
            // Relies on SwitchPage having set activePage, which first happens when RunSettingsMenu
            // opens the start page.
            activePage.ResetToDefaults();
        }

        #region Button callbacks

        /// <summary>
        /// Parameterless wrappers around SwitchPage, usable as persistent button events set up in
        /// the Inspector.
        /// </summary>
        public void SwitchToSystemPage()
        {
            SwitchPage(SettingsPage.System);
        }

        public void SwichToGameplayPage()
        {
            SwitchPage(SettingsPage.Gameplay);
        }

        public void SwitchToCameraPage()
        {
            SwitchPage(SettingsPage.Camera);
        }

        public void SwitchToAudioPage()
        {
            SwitchPage(SettingsPage.Audio);
        }

        public void SwitchToControlsPage()
        {
            SwitchPage(SettingsPage.Controls);
        }

        #endregion
    }
}

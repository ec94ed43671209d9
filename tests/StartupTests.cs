/*
 * Covers the start of the game: building the essentials and loading the data and the map, the
 * one-time dialogs on a first start, and the screen parts for version, frame rate, pause and
 * saving. Texts are read through Shown and commands are sent through Run, both imported statically
 * from the settings tests. Each test that touches settings resets them before and after. Each test
 * restores time scale, files and built objects in its finally block.
 */
using System.IO;
using Falcon;
using Falcon.Constants;
using Falcon.Game2;
using Falcon.Startup;
using Falcon.UI;
using UnityEngine;
using Xunit;
using static Tests.SettingsTests;

namespace Tests
{
    public class StartupTests
    {
        /// <summary>
        /// Root paths of the built dialogs and screen parts as the screen command prints them.
        /// </summary>
        const string Dialogs = "StartupTestUI/StartupDialogs/", Parts = "ScreenPartsTestUI/ScreenParts/";

        [Fact]
        public void TheStartLoadsTheDataAndBuildsTheGameOnTheMap()
        {
            Essentials e = SceneBuilder.BuildEssentials();
            // The asserts require that one frame after building, the flight game singleton is the
            // built one and the map, factions, aircraft, vehicles and stores are loaded.
            PlayerLoopHost.RunFrames(1);
            Assert.Same(e.FlightGame, FlightGame.Instance);
            Assert.Equal("ActionIsland", e.GameLogic.LoadedMap.MapName);
            Assert.NotEmpty(e.GameLogic.LoadedMap.Airfields);
            Assert.True(Falcon.Factions.FactionLoader.HasFaction("USA"));
            Assert.NotNull(Falcon.UniversalAircraft.UniAircraftLoader.GetAircraftData("AV8B"));
            Assert.True(Falcon.Vehicles.VehicleLoader.Vehicles.ContainsKey("M60A1"));
            Assert.Contains("AIM-9M", Falcon.Stores.StoresLoader.Stores.Keys);
            Assert.Matches("camera: Cameras/", Shown());
        }

        [Fact]
        public void NewVersionDialogStoresTheVersionThenHeadTrackingAnswerIsSaved()
        {
            ResetSettings();
            string changelog = Directories.ChangelogFilePath;
            // A changelog is written only when none exists, and only that one is deleted
            // afterwards, so an existing file is left untouched.
            bool ownChangelog = !File.Exists(changelog);
            if (ownChangelog)
                File.WriteAllText(changelog, "v9.9 test changes");
            Canvas canvas = SceneBuilder.BuildCanvas("StartupTestUI");
            StartupDialogManager dialogs = StartupDialogManager.Build(canvas.transform);
            try
            {
                PlayerLoopHost.RunFrames(2);
                // With settings reset the stored version differs from the running one, so the new
                // version dialog must be open after two frames.
                Assert.Contains(Dialogs + "DialogNewVersion/Title: NEW VERSION", Shown());

                // The changelog hides the dialog; closing the changelog closes the dialog too.
                Run("click " + Dialogs + "DialogNewVersion/ViewChangelog");
                string shown = Shown();
                // Only the changelog's first line is expected on the viewer's printed line.
                Assert.Contains(Dialogs + "ChangelogViewer/Changelog: " + File.ReadAllText(changelog).Split('\n')[0], shown);
                Assert.DoesNotContain(Dialogs + "DialogNewVersion/Title", shown);
                // The extra frame command lets the close finish before the stored version is
                // checked in memory and in the one-time settings file.
                Run("click " + Dialogs + "ChangelogViewer/Close", "frames 1");
                Assert.False(dialogs.NewVersionDialog.IsOpen);
                Assert.Equal(Application.version, GameSettings.OneTime.Version);
                Assert.Contains(Application.version, File.ReadAllText(Directories.SettingsOneTimeFilePath));

                // The head tracking dialog is expected open once the new version dialog has
                // closed.
                Assert.True(dialogs.HeadTrackingDialog.IsOpen);
                Run("click " + Dialogs + "DialogHeadTracking/Yes");
                Assert.False(dialogs.HeadTrackingDialog.IsOpen);
                // Reloading from disk shows the Yes answer was saved, not only held in memory.
                GameSettings.LoadAllSettings();
                Assert.True(GameSettings.System.UseHeadTracking);
                Assert.False(GameSettings.OneTime.showHeadTrackingSetup);

                // Due only while the stored version differs from the running one.
                dialogs.NewVersionDialog.OpenIfNecessary(false);
                Assert.False(dialogs.NewVersionDialog.IsOpen);
            }
            finally
            {
                Object.DestroyImmediate(canvas.gameObject);
                if (ownChangelog)
                    File.Delete(changelog);
                ResetSettings();
            }
        }

        [Fact]
        public void ScreenPartsShowVersionFramerateAndPauseAndSavingWhileSaving()
        {
            float timeScale = Time.timeScale;
            Canvas canvas = SceneBuilder.BuildCanvas("ScreenPartsTestUI");
            SceneBuilder.BuildScreenParts(canvas.transform);
            try
            {
                // Seventy frames run more than a second, so the frame rate text is expected to
                // read 60 or 61.
                PlayerLoopHost.RunFrames(70);
                string shown = Shown();
                Assert.Contains(Parts + "Version: Early Access " + Application.version, shown);
                Assert.Matches(Parts + @"FPS: 6[01]\b", shown);
                Assert.DoesNotContain(Parts + "Paused", shown);

                GamePause.PauseGame();
                Run("frames 1");
                Assert.Contains(Parts + "Paused: PAUSED", Shown());
                GamePause.ResumeGame();

                // Saving the one-time settings is the trigger for the saving indicator, which must
                // be gone 1.1 seconds later.
                GameSettings.SaveOneTimeSettings();
                Run("frames 1");
                shown = Shown();
                Assert.Contains(Parts + "SavingIndicator/SaveIcon/Text: Saving...", shown);
                Assert.DoesNotContain(Parts + "Paused", shown);
                Run("seconds 1.1");
                Assert.DoesNotContain(Parts + "SavingIndicator", Shown());
            }
            finally
            {
                // Resuming again covers an assert failing while the game is paused.
                GamePause.ResumeGame();
                Time.timeScale = timeScale;
                Object.DestroyImmediate(canvas.gameObject);
                ResetSettings();
            }
        }
    }
}

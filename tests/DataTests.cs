/*
 * Loads factions and settings from their data files through the static loaders and checks the
 * parsed values, including the fall back to defaults when the settings file is not valid JSON. The
 * settings test writes the gameplay file itself, then deletes it and reloads in finally, so later
 * tests see default settings.
 */
using System.IO;
using System.Linq;
using Falcon.Constants;
using Falcon.Factions;
using Falcon.Game2;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        [Fact]
        public void FactionsLoadFromTheirFiles()
        {
            FactionLoader.LoadFactions();

            Assert.Equal(Coalition.Blue, FactionLoader.GetCoalitionByName("USA"));
            Assert.Equal("4A90FF", FactionLoader.GetFactionColorString("USA"));
            // Assert.Single also requires the data to hold exactly one faction of the red
            // coalition.
            JFaction red = Assert.Single(FactionLoader.FactionsByName.Values, f => f.Coalition == Coalition.Red);
            Assert.True(FactionLoader.HasFaction(red.Name));
            Formation armour = FactionLoader.GetFactionByName("USA").GetFormationByName("ARM");
            Assert.Equal("M60A1", armour.Groups.First().Unit);
            Assert.NotEmpty(red.Formations);
        }

        [Fact]
        public void SettingsLoadFromTheirFilesAndAnUnreadableFileGivesDefaults()
        {
            // The folder is made sure of first, since File.WriteAllText throws when the directory
            // does not exist.
            Directories.VerifyDirectory(Directories.SettingsPath);
            string path = Directories.SettingsGameplayFilePath;
            try
            {
                File.WriteAllText(path, "{ \"HudScale\": 1.5 }");
                GameSettings.LoadAllSettings();
                Assert.Equal(1.5f, GameSettings.Gameplay.HudScale);

                File.WriteAllText(path, "{ not json");
                GameSettings.LoadAllSettings();
                // The default is read from a fresh GameplaySettings, so the check holds whatever
                // that default is.
                Assert.Equal(new GameplaySettings().HudScale, GameSettings.Gameplay.HudScale);
            }
            finally
            {
                // Deleting the file and reloading leaves the static settings at their defaults for
                // later tests.
                File.Delete(path);
                GameSettings.LoadAllSettings();
            }
        }
    }
}

/*
 * Runs a full profile life cycle against the files in the profiles directory: a duplicate name is
 * refused, the selected profile's flight time survives two save and reload rounds, and deleting
 * then saving removes the file so the profile can no longer be selected.
 */
using System.IO;
using Falcon.Constants;
using Falcon.Game2;
using Xunit;

namespace Tests
{
    public class PlayerProfileTests
    {
        [Fact]
        public void ProfilesAreCreatedSavedLoadedAndDeleted()
        {
            Assert.True(PlayerProfileLoader.CreateNewProfile("Ace"));
            // Creating an existing name returns false instead of replacing the profile.
            Assert.False(PlayerProfileLoader.CreateNewProfile("Ace"));
            Assert.True(PlayerProfileLoader.SelectPlayerProfile("Ace"));
            PlayerProfileLoader.Selected.FlightTimeSeconds = 42;
            PlayerProfileLoader.SaveAllProfiles();
            Assert.True(File.Exists(Path.Combine(Directories.ProfilesPath, "Ace.prf")));

            PlayerProfileLoader.LoadAllProfiles();
            Assert.Equal(42, PlayerProfileLoader.Profiles["Ace"].FlightTimeSeconds);
            // The selected profile stays the one that is saved after a reload.
            PlayerProfileLoader.Selected.FlightTimeSeconds += 8;
            PlayerProfileLoader.SaveAllProfiles();
            PlayerProfileLoader.LoadAllProfiles();
            Assert.Equal(50, PlayerProfileLoader.Profiles["Ace"].FlightTimeSeconds);

            PlayerProfileLoader.DeletePlayerProfile("Ace");
            PlayerProfileLoader.SaveAllProfiles();
            // The file check follows SaveAllProfiles, since the deletion is asserted only after
            // that save.
            Assert.False(File.Exists(Path.Combine(Directories.ProfilesPath, "Ace.prf")));
            PlayerProfileLoader.LoadAllProfiles();
            Assert.False(PlayerProfileLoader.SelectPlayerProfile("Ace"));
        }
    }
}

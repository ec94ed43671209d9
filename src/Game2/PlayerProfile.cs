/*
 * Keeps player profiles in a static dictionary keyed by name and persists each one as a JSON
 * ".prf" file under Directories.ProfilesPath. Creating and deleting change only memory: a deleted
 * profile's name is recorded, and its file is removed on the next SaveAllProfiles. LoadAllProfiles
 * rebuilds the dictionary from disk and skips names still pending deletion. Selected starts as,
 * and falls back to, a fresh "DefaultPlayer" that is not in the dictionary.
 */
using System.Collections.Generic;
using Falcon.Constants;
using Newtonsoft.Json;
using UnityEngine;
using System.IO;
using System.Linq;

namespace Falcon.Game2
{
    public class PlayerProfile
    {
        public int FlightTimeSeconds;
        public string Name = "Player";
        public string LastSelectedAircraft = "AV8B";

        public KillLog KillLog = new KillLog();

        public PlayerProfile(string name)
        {
            Name = name;
        }
    }

    public static class PlayerProfileLoader
    {
        private const string ProfileExtension = ".prf";

        /// <summary>
        /// Keyed by profile name with the default ordinal, case-sensitive string comparison, so
        /// names differing only in case are separate profiles.
        /// </summary>
        public static Dictionary<string, PlayerProfile> Profiles { get; private set; } = new();
        public static PlayerProfile Selected { get; private set; } = new("DefaultPlayer");

        private static List<string> deletedProfilesSinceLastSave = new List<string>();

        public static bool IsNewProfileAllowed(string profileName)
        {
            return !Profiles.ContainsKey(profileName);
        }

        public static bool CreateNewProfile(string profileName)
        {
            if (!IsNewProfileAllowed(profileName))
            {
                Debug.LogError($"Could not create new profile with name {profileName}. Profile already exists.");
                return false;
            }

            // The file written on save is named from the profile's Name, which matches this key
            // when profiles are created here.
            Profiles.Add(profileName, new PlayerProfile(profileName));
            return true;
        }

        public static void DeletePlayerProfile(string profileName)
        {
            if (Profiles.ContainsKey(profileName))
            {
                // Deleting the selected profile falls back to the default one.
                if (Selected == Profiles[profileName])
                {
                    // The fallback is a new object outside Profiles, so it is never saved.
                    Selected = new("DefaultPlayer");
                }

                Profiles.Remove(profileName);
                // The file stays on disk until SaveAllProfiles, and LoadAllProfiles skips it
                // meanwhile.
                deletedProfilesSinceLastSave.Add(profileName);
            }
        }

        public static bool SelectPlayerProfile(string profileName)
        {
            if (!Profiles.ContainsKey(profileName))
            {
                return false;
            }

            Selected = Profiles[profileName];
            return true;
        }

        public static void SaveAllProfiles()
        {
            Directories.VerifyDirectory(Directories.ProfilesPath);

            // Pending deletions are removed first; the surviving profiles are then written below,
            // overwriting their existing files.
            foreach (string filePath in Directory.GetFiles(Directories.ProfilesPath))
            {
                if (!File.Exists(filePath) || Path.GetExtension(filePath) != ProfileExtension)
                {
                    continue;
                }


                string profileName = Path.GetFileNameWithoutExtension(filePath);
                if (deletedProfilesSinceLastSave.Contains(profileName))
                {
                    File.Delete(filePath);
                }
            }

            deletedProfilesSinceLastSave.Clear();

            foreach (var profile in Profiles)
            {
                // Each profile is fully rewritten as JSON on every save, whether or not it
                // changed.
                string json = JsonConvert.SerializeObject(profile.Value);
                File.WriteAllText(Path.Combine(Directories.ProfilesPath, $"{profile.Value.Name}{ProfileExtension}"),
                    json);
            }
        }

        public static void LoadAllProfiles()
        {
            // Unsaved changes are discarded, but pending deletions are kept: a deleted profile's
            // file is not read back. A selected profile is selected again from its reloaded copy.
            bool isSelectedListed = Profiles.ContainsValue(Selected);
            // Determined by reference before clearing, because the old objects are replaced by
            // newly deserialized ones.
            Profiles.Clear();
            Directories.VerifyDirectory(Directories.ProfilesPath);

            foreach (string filePath in Directory.GetFiles(Directories.ProfilesPath))
            {
                if (!File.Exists(filePath) || Path.GetExtension(filePath) != ProfileExtension ||
                    deletedProfilesSinceLastSave.Contains(Path.GetFileNameWithoutExtension(filePath)))
                {
                    continue;
                }

                PlayerProfile profile =
                    JsonConvert.DeserializeObject<PlayerProfile>(File.ReadAllText(filePath));
                // Keyed by the Name stored in the JSON, not the file name; two files holding the
                // same Name make Dictionary.Add throw.
                Profiles.Add(profile.Name, profile);
            }

            if (isSelectedListed)
            {
                // Example: if the selected profile "A" was never saved, no file provides it,
                // SelectPlayerProfile returns false, and Selected stays the old unlisted object.
                SelectPlayerProfile(Selected.Name);
            }
        }
    }
}

/*
 * Gathers the file-system locations the game reads and writes. Per-user settings and profiles live
 * under Application.persistentDataPath, shipped data files under Application.streamingAssetsPath,
 * and screenshots and the changelog beside the current working directory. The static readonly
 * paths are built once, in declaration order, when the type is first touched, so each combined
 * path has to be declared after the fields it joins. VerifyDirectory lets a caller make sure a
 * folder exists before writing into it.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using UnityEngine;

namespace Falcon.Constants
{
    public readonly struct Directories
    {
        /// <summary>
        /// These two are expression-bodied, so each read rebuilds them from the process's current
        /// working directory, unlike the fields below, which are fixed when the type initializes.
        /// </summary>
        public static string Screenshots => Path.Combine(Path.GetFullPath(@"./"), "Screenshots");
        public static string ChangelogFilePath => Path.Combine(Path.GetFullPath(@"./"), "changelog.txt");

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, so a nested path is
        /// made in one call; an existing folder is left as it is.
        /// </summary>
        public static void VerifyDirectory(string path)
        {
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }
        }

        public static readonly string ProfilesPath = Path.Combine(Application.persistentDataPath, "Profiles");

        public static readonly string SettingsPath = Path.Combine(Application.persistentDataPath, "Settings");
        public static readonly string SettingsAudioFileName = "Audio.cfg";
        public static readonly string SettingsGameplayFileName = "Gameplay.cfg";
        public static readonly string SettingsCameraFileName = "Camera.cfg";
        public static readonly string SettingsSystemFileName = "System.cfg";
        public static readonly string SettingsControlsFileName = "Controls.cfg";
        public static readonly string SettingsOneTimeFileName = "OneTime.cfg";

        /// <summary>
        /// Each of these joins SettingsPath with a file name declared above; declared before those
        /// fields, they would hand Path.Combine a null and it would throw.
        /// </summary>
        public static readonly string SettingsAudioFilePath = Path.Combine(SettingsPath, SettingsAudioFileName);
        public static readonly string SettingsGameplayFilePath = Path.Combine(SettingsPath, SettingsGameplayFileName);
        public static readonly string SettingsCameraFilePath = Path.Combine(SettingsPath, SettingsCameraFileName);
        public static readonly string SettingsSystemFilePath = Path.Combine(SettingsPath, SettingsSystemFileName);
        public static readonly string SettingsControlsFilePath = Path.Combine(SettingsPath, SettingsControlsFileName);
        public static readonly string SettingsOneTimeFilePath = Path.Combine(SettingsPath, SettingsOneTimeFileName);

        public static readonly string DataPath = Path.Combine(Application.streamingAssetsPath, "Data");
        public static readonly string MapListPath = Path.Combine(DataPath, "MapList.json");
        public static readonly string BulletConstantsPath = Path.Combine(DataPath, "BulletConstants.json");
        /// <summary>
        /// Database is a folder under DataPath, while DatabaseFile is the Database.csv file beside
        /// it.
        /// </summary>
        public static readonly string Database = Path.Combine(DataPath, "Database");
        public static readonly string DatabaseFile = Path.Combine(DataPath, @"Database.csv");
        public static readonly string StoresPath = Path.Combine(DataPath, "Stores");
        public static readonly string AircraftPath = Path.Combine(DataPath, "Aircraft");
        public static readonly string Aircraft2Path = Path.Combine(DataPath, "Aircraft2");
        public static readonly string EnginesPath = Path.Combine(DataPath, "Engines");
        public static readonly string PilotsPath = Path.Combine(DataPath, "Pilots");
        public static readonly string VehiclesPath = Path.Combine(DataPath, "Vehicles");
        public static readonly string WeaponsPath = Path.Combine(DataPath, "Weapons");
        /// <summary>
        /// Built from WeaponsPath, so guns and bullets sit one level deeper than the other data
        /// folders.
        /// </summary>
        public static readonly string GunsPath = Path.Combine(WeaponsPath, "Guns");
        public static readonly string BulletsPath = Path.Combine(WeaponsPath, "Bullets");
        public static readonly string LoadoutsPath = Path.Combine(DataPath, "Loadouts");

        public static readonly string FactionsPath = Path.Combine(DataPath, "Factions");
        public static readonly string CampaignsPath = Path.Combine(DataPath, "Campaigns");
        public static readonly string ArenaMissionsPath = Path.Combine(DataPath, "Arenas");
        public static readonly string FormationsPath = Path.Combine(DataPath, "Formations");
    }
}

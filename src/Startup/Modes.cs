using Cysharp.Threading.Tasks;
using Falcon.Game2;
using Falcon.Game2.Arena2;
using Falcon.Game2.InstantAction;
using Falcon.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Falcon.Startup
{
    /// <summary>
    /// A mode's parameters as read from its JSON file: the player's profile, spawn and the mode's options.
    /// </summary>
    public class MissionFile<T> where T : class
    {
        public string Profile;
        public PlayerSpawnParams Player = new PlayerSpawnParams();
        public T Options;
    }

    /// <summary>
    /// Runs the modes of the command line on the built essentials.
    /// </summary>
    public static class Modes
    {
        public static readonly string[] Names = { "freeflight", "dogfight", "strike", "arena", "settings", "testbed" };

        /// <summary>
        /// Starts the mode (errors are logged) and prints its results when it completes.
        /// </summary>
        public static void Start(Essentials e, string mode, string json)
        {
            RunAndPrint(e, mode, json).Forget();
        }

        private static async UniTask RunAndPrint(Essentials e, string mode, string json)
        {
            object results = await Run(e, mode, json);
            if (results != null)
            {
                Print(mode + " results", results);
                // The sortie is over: back to the free camera, where the start waits.
                e.Cameras.SwitchToFreeCamera(new Rewired.InputActionEventData());
                RichPresence.SetGameState(GameState.MainMenu);
            }
        }

        /// <summary>
        /// Runs the named mode with the parameters of the JSON text (null for the defaults) and
        /// returns its results (none for settings and testbed). The test bed is set up at once,
        /// the others from the first frame on, once every object has started.
        /// </summary>
        public static async UniTask<object> Run(Essentials e, string mode, string json)
        {
            FlightGame game = e.FlightGame;
            if (mode == "testbed")
            {
                SceneBuilder.BuildTestbed(e);
                return null;
            }

            if (System.Array.IndexOf(Names, mode) < 0)
            {
                Debug.LogError($"Unknown mode \"{mode}\". Modes: {string.Join(", ", Names)}");
                return null;
            }

            await UniTask.Yield();
            if (mode == "settings")
            {
                SettingsMenu menu = Object.Instantiate(e.SettingsMenuPrefab, e.Canvas.transform);
                await menu.RunSettingsMenu();
                Debug.Log("Settings menu closed.");
                return null;
            }

            // The file is read before the loading screen opens, so that a malformed one leaves no screen behind.
            MapData map = SingletonMonobehaviour<GameLogic>.Instance.LoadedMap.Data;
            switch (mode)
            {
                case "freeflight":
                {
                    var file = Read<FreeFlightOptions>(json);
                    if (file.Options.Airfield.Length == 0)
                        file.Options.Airfield = FindTarget(map, map.BlueFaction, true).Airfield;
                    return Record(file, await game.RunFreeFlight(file.Player, file.Options, await OpenLoadingScreen(e)));
                }
                case "dogfight":
                {
                    var file = Read<DogfightOptions>(json);
                    file.Player.StartLocation = StartLocation.Air;
                    return Record(file, await game.RunDogfight(file.Player, file.Options, await OpenLoadingScreen(e)));
                }
                case "strike":
                {
                    var file = Read<StrikeOptions>(json);
                    file.Player.StartLocation = StartLocation.Air;
                    if (file.Options.Target.Name.Length == 0)
                        file.Options.Target.Name = FindTarget(map, file.Options.RedFaction, false).Name;
                    return Record(file, await game.RunStrike(file.Player, file.Options, await OpenLoadingScreen(e)));
                }
                default:
                {
                    var file = Read<ArenaData>(json);
                    ArenaData data = file.Options ?? ArenaData.Load(map.MapName);
                    await (await OpenLoadingScreen(e)).Close(true);
                    if (data == null)
                    {
                        Debug.LogError("No arena for the map " + map.MapName);
                        return null;
                    }

                    ArenaGame arena = e.GameLogic.ArenaGame;
                    System.Action<FlightResults> print = flight =>
                    {
                        Print("sortie results", flight);
                        Record(file, flight);
                    };
                    arena.OnSortieEnded += print;
                    arena.StartArena(data);
                    ArenaFlightResults results = await arena.RunArena(game, file.Player);
                    arena.OnSortieEnded -= print;
                    return results;
                }
            }
        }

        private static async UniTask<LoadingScreen> OpenLoadingScreen(Essentials e)
        {
            LoadingScreen loading = e.LoadingScreen != null ? e.LoadingScreen : SceneBuilder.BuildLoadingScreen(e.Canvas.transform);
            loading.gameObject.SetActive(true);
            await loading.Open("INIT");
            return loading;
        }

        private static InstantActionResults Record<T>(MissionFile<T> file, InstantActionResults results) where T : class
        {
            Record(file, results.Flight);
            return results;
        }

        /// <summary>
        /// Adds the sortie to the profile that the file names: its time, the aircraft flown and the
        /// player's kills; then saves the profiles. Without a name nothing is saved.
        /// </summary>
        private static void Record<T>(MissionFile<T> file, FlightResults flight) where T : class
        {
            if (string.IsNullOrEmpty(file.Profile))
                return;

            PlayerProfile profile = PlayerProfileLoader.Selected;
            profile.FlightTimeSeconds += Mathf.RoundToInt(flight.SecondsElapsed);
            profile.LastSelectedAircraft = file.Player.PlayerAircraftName;
            foreach (FlightResults.DestroyedTarget target in flight.DestroyedTargets)
            {
                if (target.Owner == FlightResults.KillLogOwner.Player)
                    profile.KillLog.AddKill(target.Type);
            }

            PlayerProfileLoader.SaveAllProfiles();
        }

        /// <summary>
        /// The first target of the faction on the map, one with an airfield if asked.
        /// </summary>
        private static MapTargetData FindTarget(MapData map, string faction, bool withAirfield)
        {
            MapTargetData found = map.StrategicTargets.Find(x => x.Faction == faction && (x.Airfield.Length > 0) == withAirfield);
            return found ?? map.StrategicTargets.Find(x => x.Faction == faction) ?? new MapTargetData();
        }

        /// <summary>
        /// Reads {"Profile": name, "Player": PlayerSpawnParams, "Options": T}; missing parts keep their defaults.
        /// ArenaData options stay null when absent (the map's arena is used). The named profile is
        /// selected, created first when not yet known; without a name the default one stays.
        /// </summary>
        public static MissionFile<T> Read<T>(string json) where T : class, new()
        {
            var file = string.IsNullOrWhiteSpace(json) ? new MissionFile<T>() : JsonConvert.DeserializeObject<MissionFile<T>>(json, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            if (file.Player == null)
                file.Player = new PlayerSpawnParams();
            if (file.Options == null && typeof(T) != typeof(ArenaData))
                file.Options = new T();
            if (!string.IsNullOrEmpty(file.Profile) && !PlayerProfileLoader.SelectPlayerProfile(file.Profile))
            {
                PlayerProfileLoader.CreateNewProfile(file.Profile);
                PlayerProfileLoader.SelectPlayerProfile(file.Profile);
            }
            return file;
        }

        /// <summary>
        /// Prints the title and the results as indented JSON.
        /// </summary>
        public static void Print(string title, object results)
        {
            PlayerLoopHost.Out.WriteLine($"=== {title} ===");
            PlayerLoopHost.Out.WriteLine(JsonConvert.SerializeObject(results, Formatting.Indented, new StringEnumConverter()));
        }
    }
}

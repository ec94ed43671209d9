using Falcon.Audio;
using Falcon.Effects;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Cameras;
using Falcon.Game2.UI;
using Falcon.Stores;
using Falcon.UI;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Falcon.Weapons;
using Falcon.World;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Falcon.Startup
{
    /// <summary>
    /// The objects the start built that the modes and tests reach.
    /// </summary>
    public class Essentials
    {
        public FlightGame FlightGame;
        public FalconCameraController Cameras;
        public GameScreenHUD Hud;
        public GameLogic GameLogic;
        public Bullet2Manager Bullets;
        public FloatingOrigin FloatingOrigin;
        public Canvas Canvas;
        public LoadingScreen LoadingScreen;
        public SettingsMenu SettingsMenuPrefab;
        public StartupDialogManager Dialogs;
    }

    /// <summary>
    /// Builds in code the objects the game's scenes held, each with only the components and
    /// references the code uses. BuildEssentials builds them all once per process.
    /// </summary>
    public static class SceneBuilder
    {
        public const string DefaultMap = "ActionIsland";

        /// <summary>
        /// What BuildEssentials built, or null before.
        /// </summary>
        public static Essentials Current { get; private set; }

        private static bool isDataLoaded;

        /// <summary>
        /// Loads the data, builds the world with the named map, the camera rig, HUD, menus,
        /// dialogs, screen parts, services and FlightGame. A second call returns the first build
        /// while its FlightGame lives.
        /// </summary>
        public static Essentials BuildEssentials(string mapName = DefaultMap)
        {
            if (Current != null && Current.FlightGame != null)
            {
                return Current;
            }

            LoadData();
            var e = new Essentials();
            e.FloatingOrigin = new GameObject("FloatingOrigin").AddComponent<FloatingOrigin>();
            new GameObject("Environment").AddComponent<Environment>();
            EffectPrefabs.BuildClouds();
            e.Bullets = BuildBulletManager();
            e.GameLogic = GameLogic.Build();
            e.GameLogic.LoadMap(MapLoader.Maps.ContainsKey(mapName) ? mapName : FirstMap());

            e.Canvas = BuildCanvas("UI");
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            e.Cameras = BuildCameraRig(e.Canvas.transform);
            e.Hud = BuildHud(e.Cameras);
            e.SettingsMenuPrefab = SettingsBuilder.BuildSettingsMenuPrefab();
            PauseMenu pause = PauseMenu.Build(e.Canvas.transform);
            pause.SettingsMenuPrefab = e.SettingsMenuPrefab;
            RearmRefuelDialog rearm = RearmRefuelDialog.Build(e.Canvas.transform);
            e.LoadingScreen = BuildLoadingScreen(e.Canvas.transform);
            e.Dialogs = StartupDialogManager.Build(e.Canvas.transform);
            BuildScreenParts(e.Canvas.transform);
            BuildServices();

            var gameObject = new GameObject("FlightGame");
            e.FlightGame = gameObject.AddComponent<FlightGame>();
            e.FlightGame.PauseMenu = pause;
            e.FlightGame.RearmRefuel = rearm;
            e.FlightGame.Cameras = e.Cameras;
            e.FlightGame.FloatingOrigin = e.FloatingOrigin;
            e.FlightGame.DefaultCockpitAudio = ScriptableObject.CreateInstance<CockpitSwitchAudio>();
            RichPresence.SetGameState(GameState.MainMenu);
            Current = e;
            return e;
        }

        /// <summary>
        /// Loads settings, player profiles, factions, aircraft, vehicles, stores, guns, bullets and maps, and
        /// registers the prefabs and the material library the code loads from Resources. Once.
        /// </summary>
        public static void LoadData()
        {
            if (isDataLoaded)
            {
                return;
            }

            isDataLoaded = true;
            GameSettings.LoadAllSettings();
            PlayerProfileLoader.LoadAllProfiles();
            FactionLoader.LoadFactionsSafe();
            UniAircraftLoader.LoadAllAircraftSafe();
            VehicleLoader.LoadAllVehiclesSafe();
            StoresLoader.LoadAllStoresSafe();
            LoadoutLoader.LoadAllLoadoutsSafe();
            GunLoader.LoadAllGunsSafe();
            BulletLoader.LoadAllBulletsSafe();
            MapLoader.LoadMapsSafe();
            Resources.Register("GameMaterials", MaterialLibrary.CreateDefault());
            EffectPrefabs.RegisterPrefabs();
            AircraftPrefabs.RegisterPrefabs();
            VehiclePrefabs.RegisterPrefabs();
        }

        private static string FirstMap()
        {
            foreach (string name in MapLoader.Maps.Keys)
                return name;
            return DefaultMap;
        }

        /// <summary>
        /// A flat ground collider on the Terrain layer with a ground material, for scenes without
        /// a map (a loaded map brings its own).
        /// </summary>
        public static BoxCollider BuildGround(float size = 200000f)
        {
            var ground = new GameObject("Ground", typeof(BoxCollider));
            ground.layer = Constants.LayerIDs.Terrain.ID;
            ground.transform.position = new Vector3(0f, -50f, 0f);
            BoxCollider box = ground.GetComponent<BoxCollider>();
            box.size = new Vector3(size, 100f, size);
            box.sharedMaterial = new PhysicMaterial("Ground");
            return box;
        }

        /// <summary>
        /// The bullet pools with the bullet constants loaded and the pools built.
        /// </summary>
        public static Bullet2Manager BuildBulletManager()
        {
            var root = new GameObject("Bullet2Manager");
            root.SetActive(false);
            Bullet2Manager manager = root.AddComponent<Bullet2Manager>();
            PrefabTools.SetField(manager, "Prefab", Bullet2.BuildPrefab());
            root.SetActive(true);
            manager.LoadBulletConstants();
            manager.InitializeBullets();
            return manager;
        }

        /// <summary>
        /// A screen-space canvas root scaled by PixelCanvasScaling.
        /// </summary>
        public static Canvas BuildCanvas(string name)
        {
            GameObject root = PrefabTools.Panel(name, null);
            root.SetActive(false);
            Canvas canvas = root.AddComponent<Canvas>();
            PrefabTools.SetField(root.AddComponent<PixelCanvasScaling>(), "scaler", root.AddComponent<CanvasScaler>());
            root.SetActive(true);
            return canvas;
        }

        /// <summary>
        /// The camera rig: the controller with its cockpit, chase, weapon, flyby and free cameras
        /// (each a rig with a "Camera" child that shakes and listens), cockpit audio filtering,
        /// G effects, photo mode, the event log canvas with the message feeds and the camera texts
        /// under the canvas.
        /// </summary>
        public static FalconCameraController BuildCameraRig(Transform canvas)
        {
            var root = new GameObject("Cameras");
            root.SetActive(false);
            FalconCameraController rig = root.AddComponent<FalconCameraController>();
            PrefabTools.SetField(rig, "CockpitAudio", root.AddComponent<CockpitAudioFiltering>());

            FalconCockpitCamera cockpit = CameraRig<FalconCockpitCamera>("Cockpit", root.transform);
            PrefabTools.SetField(rig, "Cockpit", cockpit);
            Camera hud = Child("HUDCamera", cockpit.Camera.transform).AddComponent<Camera>();
            hud.depth = 1f;
            Camera instruments = Child("GameInstrumentCamera", cockpit.Camera.transform).AddComponent<Camera>();
            instruments.depth = 2f;
            FalconChaseCam chase = CameraRig<FalconChaseCam>("Chase", root.transform);
            // The chase rig turns about its target; its camera sits behind and above it.
            chase.Camera.transform.localPosition = new Vector3(0f, 3f, -18f);
            PrefabTools.SetField(rig, "Chase", chase);
            PrefabTools.SetField(rig, "Weapon", CameraRig<FalconWeaponCamera>("Weapon", root.transform));
            FalconFlybyCamera flyby = CameraRig<FalconFlybyCamera>("Flyby", root.transform);
            flyby.Shake = flyby.Camera.GetComponent<CameraShake>();
            PrefabTools.SetField(rig, "Flyby", flyby);
            PrefabTools.SetField(rig, "FreeCam", CameraRig<FalconFreeCamera>("FreeCam", root.transform));

            GEffectVisual gEffect = root.AddComponent<GEffectVisual>();
            Volume volume = root.AddComponent<Volume>();
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.sharedProfile.Add<Vignette>(true);
            volume.sharedProfile.Add<ColorAdjustments>(true);
            PrefabTools.SetField(gEffect, "BlackoutVolume", volume);
            gEffect.blackoutIDName = "Blackout";

            PrefabTools.SetField(rig, "PhotoModeUI", BuildPhotoModeUI(canvas));
            GameObject eventLog = PrefabTools.Panel("EventLog", canvas);
            PrefabTools.SetField(rig, "EventLog", eventLog.AddComponent<Canvas>());
            BuildMessageFeed("FlightMessages", eventLog.transform, FlightMessageType.Flight);
            BuildMessageFeed("MissionMessages", eventLog.transform, FlightMessageType.Mission);

            Transform texts = PrefabTools.Panel("CameraInfo", canvas).transform;
            foreach (string text in new[] { "CameraText", "StatsHeadingText", "StatsAirspeedText", "StatsGText", "StatsAltitudeText" })
                PrefabTools.SetField(rig, text, PrefabTools.Label(text.Replace("Text", ""), texts, ""));
            root.SetActive(true);
            return rig;
        }

        /// <summary>
        /// A camera rig object (inactive until the controller picks it) with a "Camera" child
        /// tagged MainCamera that carries the camera, its shake and its FMOD listener (the active
        /// camera's listener is FalconStudioListenerPro.Instance).
        /// </summary>
        private static T CameraRig<T>(string name, Transform parent) where T : MonoBehaviour
        {
            GameObject rigObject = Child(name, parent);
            rigObject.SetActive(false);
            T component = rigObject.AddComponent<T>();
            GameObject cameraObject = Child("Camera", rigObject.transform);
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<CameraShake>();
            PrefabTools.SetField(component, "Camera", cameraObject.AddComponent<Camera>());
            PrefabTools.SetField(component, "Listener", cameraObject.AddComponent<FalconStudioListenerPro>());
            return component;
        }

        private static GameObject Child(string name, Transform parent)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }

        private static PhotoModeUI BuildPhotoModeUI(Transform canvas)
        {
            GameObject root = PrefabTools.Panel("PhotoMode", canvas);
            root.SetActive(false);
            PhotoModeUI photo = root.AddComponent<PhotoModeUI>();
            GameObject ui = PrefabTools.Panel("PhotoModeUI", root.transform);
            PrefabTools.SetField(photo, "UI", ui);
            GameObject guides = PrefabTools.Panel("Guides", ui.transform);
            PrefabTools.Label("Text", guides.transform, "thirds guides");
            PrefabTools.SetField(photo, "fullGuides", guides);
            PrefabTools.SetField(photo, "fixedGuides", new GameObject[0]);
            foreach (string box in new[] { "R320", "R640", "R1024" })
            {
                GameObject frame = PrefabTools.Panel(box, root.transform);
                PrefabTools.Label("Text", frame.transform, box.Substring(1) + " box");
                frame.SetActive(false);
                PrefabTools.SetField(photo, box, frame);
            }
            PrefabTools.SetField(photo, "shutter", PrefabTools.Panel("Shutter", root.transform).AddComponent<Image>());
            PrefabTools.SetField(photo, "statsText", UText("Stats", ui.transform, ""));
            // The photo-mode buttons: guides, UI, resolution boxes and the shutter.
            Transform buttons = PrefabTools.Panel("Buttons", root.transform).transform;
            PrefabTools.Button("ToggleGuides", buttons, "Guides", photo.ToggleGuides);
            PrefabTools.Button("ToggleUI", buttons, "UI", photo.ToggleUIVisibilty);
            foreach (PhotoModeUI.TinyRes res in System.Enum.GetValues(typeof(PhotoModeUI.TinyRes)))
                PrefabTools.Button(res.ToString(), buttons, res.ToString(), () => photo.ShowFixedBox(res));
            PrefabTools.Button("TakePhoto", buttons, "Photo", photo.CloseShutter);
            return photo;
        }

        /// <summary>
        /// A message feed of one type; each message is a clone of its text prefab.
        /// </summary>
        public static FlightMessages2 BuildMessageFeed(string name, Transform parent, FlightMessageType type)
        {
            GameObject root = PrefabTools.Panel(name, parent);
            root.SetActive(false);
            FlightMessages2 feed = root.AddComponent<FlightMessages2>();
            feed.Type = type;
            GameObject message = PrefabTools.Panel("Message", null);
            PrefabTools.SetField(feed, "flightMessagePrefab", message.AddComponent<TextMeshProUGUI>());
            PrefabTools.Register("UI/" + name + "Message", message);
            root.SetActive(true);
            return feed;
        }

        /// <summary>
        /// The game HUD: a canvas of the cockpit's HUD camera (so shown in the cockpit view) with
        /// the radar and RWR scopes and their texts under GameHud.
        /// </summary>
        public static GameScreenHUD BuildHud(FalconCameraController rig)
        {
            Transform cockpitCamera = rig.GetComponentInChildren<FalconCockpitCamera>(true).Camera.transform;
            Camera hudCamera = cockpitCamera.Find("HUDCamera").GetComponent<Camera>();
            GameObject root = PrefabTools.Panel("HUD", hudCamera.transform);
            root.SetActive(false);
            Canvas canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = hudCamera;
            GameScreenHUD hud = root.AddComponent<GameScreenHUD>();
            hud.HUDCamera = hudCamera;
            hud.GameInstrumentCamera = cockpitCamera.Find("GameInstrumentCamera").GetComponent<Camera>();
            hud.GameHudRoot = PrefabTools.Panel("GameHud", root.transform);
            Transform hudRoot = hud.GameHudRoot.transform;
            PrefabTools.SetField(hud, "CenterView", PrefabTools.Panel("CenterView", hudRoot).transform);
            Transform rwr = PrefabTools.Panel("RWR", hudRoot).transform;
            PrefabTools.SetField(hud, "RWRRoot", rwr);
            PrefabTools.SetField(hud, "RWRShapes", PrefabTools.Panel("Shapes", rwr).transform);
            PrefabTools.SetField(hud, "RWRRangeText", PrefabTools.Label("Range", rwr, ""));
            PrefabTools.SetField(hud, "ChaffFlareText", PrefabTools.Label("ChaffFlare", rwr, ""));
            Transform radar = PrefabTools.Panel("Radar", hudRoot).transform;
            PrefabTools.SetField(hud, "RadarRoot", radar);
            PrefabTools.SetField(hud, "RadarShapes", PrefabTools.Panel("Shapes", radar).transform);
            PrefabTools.SetField(hud, "ModeText", PrefabTools.Label("Mode", radar, ""));
            PrefabTools.SetField(hud, "RangeText", PrefabTools.Label("Range", radar, ""));
            PrefabTools.SetField(hud, "TargetText", PrefabTools.Label("Target", radar, ""));
            root.SetActive(true);
            return hud;
        }

        /// <summary>
        /// The loading screen, inactive until a mode opens it; its open and close animations
        /// last a quarter second each.
        /// </summary>
        public static LoadingScreen BuildLoadingScreen(Transform canvas)
        {
            GameObject root = PrefabTools.Panel("LoadingScreen", canvas);
            root.SetActive(false);
            LoadingScreen loading = root.AddComponent<LoadingScreen>();
            Animation animation = root.AddComponent<Animation>();
            animation.playAutomatically = false;
            foreach (string clip in new[] { "LoadingOpen", "LoadingClose" })
                animation.AddClip(new AnimationClip { name = clip, length = 0.25f }, clip);
            PrefabTools.SetField(loading, "Animation", animation);
            PrefabTools.SetField(loading, "ProgressLabel", PrefabTools.Label("Label", root.transform, "LOADING"));
            PrefabTools.SetField(loading, "ProgressSubLabel", PrefabTools.Label("SubLabel", root.transform, ""));
            PrefabTools.SetField(loading, "ProgressText", PrefabTools.Label("Progress", root.transform, ""));
            PrefabTools.SetField(loading, "ProgressBar", PrefabTools.Panel("Bar", root.transform).transform);
            return loading;
        }

        /// <summary>
        /// The small screen parts: version, FPS counter, pause corner, Steam status, saving
        /// indicator, cursor, aspect ratio and the frame-rate lock.
        /// </summary>
        public static void BuildScreenParts(Transform canvas)
        {
            GameObject root = PrefabTools.Panel("ScreenParts", canvas);
            root.SetActive(false);
            root.AddComponent<LockFramerate>();
            PrefabTools.SetField(root.AddComponent<DynamicAspectRatio>(), "ratioFitter", root.AddComponent<AspectRatioFitter>());

            Text version = UText("Version", root.transform, "");
            version.gameObject.AddComponent<VersionNumberDisplay>().versionText = version;
            PrefabTools.SetField(version.gameObject.AddComponent<MicroTextScaling>(), "textUnity", version);
            Text fps = UText("FPS", root.transform, "");
            PrefabTools.SetField(fps.gameObject.AddComponent<FPSCounter>(), "frameRate", fps);
            Text paused = UText("Paused", root.transform, "PAUSED");
            PrefabTools.SetField(paused.gameObject.AddComponent<CornerPause>(), "pauseText", paused);
            Text steam = UText("SteamStatus", root.transform, "");
            steam.gameObject.AddComponent<SteamStatusDisplay>().steamText = steam;

            GameObject saving = PrefabTools.Panel("SavingIndicator", root.transform);
            GameObject icon = PrefabTools.Panel("SaveIcon", saving.transform);
            PrefabTools.Label("Text", icon.transform, "Saving...");
            icon.SetActive(false);
            PrefabTools.SetField(saving.AddComponent<GameSavingIndicator>(), "SaveIcon", icon.transform);

            GameObject cursor = PrefabTools.Panel("Cursor", root.transform);
            PrefabTools.Panel("Pointer", cursor.transform).AddComponent<Image>();
            cursor.AddComponent<FollowCursor>();
            root.SetActive(true);
        }

        /// <summary>
        /// Steam, Discord and the controller-map log.
        /// </summary>
        public static GameObject BuildServices()
        {
            return new GameObject("Services", typeof(SteamStuff), typeof(DiscordStuff), typeof(RebindTest));
        }

        /// <summary>
        /// The test bed: FlightGame set aside (the tester flies its own input), the player's
        /// aircraft "Testbed" in the cockpit view, and UniTesterController with its spawn points
        /// 6 km apart at 2000 m and an orbit for FlyPath missions.
        /// </summary>
        public static UniTesterController BuildTestbed(Essentials e)
        {
            e.FlightGame.enabled = false;
            var root = new GameObject("TestBed");
            root.SetActive(false);
            UniTesterController tester = root.AddComponent<UniTesterController>();
            tester.Cameras = e.Cameras;
            tester.CockpitAudio = e.FlightGame.DefaultCockpitAudio;
            tester.PlayerSpawn = Child("PlayerSpawn", root.transform).transform;
            tester.PlayerSpawn.SetPositionAndRotation(new Vector3(0f, 2000f, -3000f), Quaternion.identity);
            tester.EnemySpawn = Child("EnemySpawn", root.transform).transform;
            tester.EnemySpawn.SetPositionAndRotation(new Vector3(0f, 2000f, 3000f), Quaternion.Euler(0f, 180f, 0f));
            tester.PlayerWaypoints = MissionFlyPath.CreateOrbitPath(new Vector3(0f, 2000f, 0f), 4000f, "TestBedPath").Item2;
            tester.EnemyWaypoints = tester.PlayerWaypoints;
            tester.PlayerSpawnData = new UniTesterSpawnData { Name = "Viper", RulesOfEngagement = ROEData.Fighter };
            tester.EnemySpawnData = new UniTesterSpawnData
            {
                Name = "Bandit",
                Aircraft = Game2.InstantAction.DogfightOptions.RedFighter,
                Loadout = "Dogfight",
                Faction = "Russia",
                RulesOfEngagement = ROEData.Fighter,
                Stance = Stance.Aggressive,
                FormationSize = 2,
                Mission = MissionType.FlyPath
            };
            // The inspector's aircraft, flown at the start and again after key O.
            tester.Player = UniAircraftLoader.SpawnAircraft("Testbed", "AV8B", FactionLoader.GetFactionByName("USA"), PilotSkill.Ace, new Vector3(-500f, 2000f, -3000f), Quaternion.identity, true);
            UniAircraft.Player = tester.Player;
            e.Cameras.SetNewOwnship(tester.Player);
            e.FloatingOrigin.ReferenceObject = tester.Player.transform;
            root.SetActive(true);
            return tester;
        }

        /// <summary>
        /// A legacy UI text under the parent.
        /// </summary>
        public static Text UText(string name, Transform parent, string text)
        {
            Text label = PrefabTools.Panel(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }
    }
}

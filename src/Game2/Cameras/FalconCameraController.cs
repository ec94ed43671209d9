/*
 * Switches the player's view between cockpit, chase, external, flyby, weapon and free cameras,
 * driven by Rewired button and axis actions registered in OnEnable. Each switch method turns every
 * camera rig off through ShutdownAllCameras and then turns one back on through
 * EnableCameraForMode, and together these keep ActiveType and ActiveCamera in step. ViewTarget is
 * the shared object being watched. SetNewViewTarget hands it to the chase and flyby rigs and
 * refreshes the on-screen label and flight stats, which Update also refreshes every tenth of a
 * second of real time. Photo mode saves the current camera state, forces the free camera, blocks
 * every switch method, and restores the saved state when stopped.
 */
using Cinemachine;
using Falcon.Audio;
using Falcon.Constants;
using Falcon.Factions;
using Falcon.Game2.Settings;
using Falcon.Game2.UI;
using Falcon.Stores;
using Falcon.UniversalAircraft;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace Falcon.Game2.Cameras
{
    /// <summary>
    /// Owns the camera rigs and the camera label. Its public entry points are SetNewOwnship,
    /// SetNewViewTarget, SetFreeCameraPosition, SwitchToFreeCamera and the photo-mode pair, while
    /// all other switching arrives through input callbacks.
    /// </summary>
    public class FalconCameraController : MonoBehaviour
    {
        /// <summary>
        /// Modes tracked in ActiveType. None means no rig is enabled, which is the state after
        /// OnEnable and between ShutdownAllCameras and EnableCameraForMode. Chase and External both
        /// run on the Chase rig and differ only in its relative setting.
        /// </summary>
        public enum CameraType
        {
            None, Cockpit, External, Flyby, Chase, Weapon, Free
        }

        #region Variables
        [Header("Cameras")]
        [SerializeField] private FalconCockpitCamera Cockpit;
        [SerializeField] private FalconChaseCam Chase;
        [SerializeField] private FalconWeaponCamera Weapon;
        [SerializeField] private FalconFlybyCamera Flyby;
        [SerializeField] private FalconFreeCamera FreeCam;
        [Header("Audio")]
        [SerializeField] private CockpitAudioFiltering CockpitAudio;
        [Header("Photo Mode UI")]
        [SerializeField] private Falcon.UI.PhotoModeUI PhotoModeUI;
        [SerializeField] private Canvas EventLog;
        [Header("Camera Text")]
        [SerializeField] private TextMeshProUGUI CameraText;
        [SerializeField] private TextMeshProUGUI StatsHeadingText;
        [SerializeField] private TextMeshProUGUI StatsAirspeedText;
        [SerializeField] private TextMeshProUGUI StatsGText;
        [SerializeField] private TextMeshProUGUI StatsAltitudeText;

        /// <summary>
        /// Seconds of real time between refreshes of the stats text and the padlock label in
        /// Update.
        /// </summary>
        private const float StatsUpdateDelay = 0.1f;
        /// <summary>
        /// Amount added to or taken from a rig's ZoomDelta each time a zoom button goes down.
        /// Releasing either zoom button sets it back to zero.
        /// </summary>
        private const float CameraZoomSpeed = 30.0f;

		/// <summary>
		/// The object being watched. It is null in free camera and photo mode, and can be null
		/// before an ownship is set. The chase, external, flyby and weapon switches return early
		/// while it is null.
		/// </summary>
		public Viewable ViewTarget
        {
            get;
            private set;
        } = null;

        public CameraType ActiveType
		{
            get;
            private set;
		} = CameraType.None;

		/// <summary>
		/// Camera of the last rig enabled by EnableCameraForMode. ShutdownAllCameras does not clear
		/// it, so between those two calls it still names a disabled camera.
		/// </summary>
		public Camera ActiveCamera
		{
			get;
            private set;
		} = null;

        /// <summary>
        /// Mirrored into the cockpit and chase rigs. Set from the settings in ApplyCameraSettings
        /// and from the free-look button in OnCameraFreeLook.
        /// </summary>
        public bool IsMouseLookActive
        {
            get;
            private set;
        } = false;

        /// <summary>
        /// Changed only by OnCameraQuickZoom. It is pushed to the cockpit and chase rigs there and
        /// again in ApplyCameraSettings.
        /// </summary>
        public bool IsQuickZoomActive
        {
            get;
			private set;
        } = false;

        /// <summary>
        /// While true, every camera switch method returns at once, so only StopPhotoMode leaves the
        /// free camera.
        /// </summary>
        public bool IsPhotoModeActive
		{
			get;
			private set;
		} = false;

        /// <summary>
        /// True once a FlightGame instance exists. GetFreeCamStartingLocation checks it before
        /// falling back to the player aircraft.
        /// </summary>
        public bool IsGameValid
        {
            get
            {
                return FlightGame.Instance != null;
            }
        }

        /// <summary>
        /// Static player aircraft, which may be null. Callers check it before using it.
        /// </summary>
        public UniAircraft PlayerAircraft
        {
            get
            {
                return UniAircraft.Player;
            }
        }

        /// <summary>
        /// Saved by StartPhotoMode and read by StopPhotoMode to put the view back. Defaults to
        /// cockpit, and Flyby, Weapon and None are also restored as cockpit.
        /// </summary>
        private CameraType cameraTypeBeforePhotoMode = CameraType.Cockpit;
        private Viewable viewTargetBeforePhotoMode = null;
        /// <summary>
        /// Pose of the free rig's own transform, restored only when the saved mode was Free.
        /// </summary>
        private Vector3 freeCamPositionBeforePhotoMode = Vector3.zero;
        private Quaternion freeCamRotationBeforePhotoMode = Quaternion.identity;
        /// <summary>
        /// Counts down to zero in Update. The text refresh runs when it reaches zero and then
        /// resets it to StatsUpdateDelay.
        /// </summary>
        private float textUpdateCooldown = StatsUpdateDelay;

        /// <summary>
        /// Holds every input binding made in OnEnable, so OnDisable can drop them all in one call.
        /// </summary>
        private RewiredInputActionList inputActionList = new RewiredInputActionList();
        #endregion

        #region Initialization
        /// <summary>
        /// Applies the stored camera settings once. Later changes arrive through the
        /// OnCameraSettingsChanged event subscribed in OnEnable.
        /// </summary>
        private void Start()
        {
            ApplyCameraSettings();
        }
        #endregion

        #region System Loop
        /// <summary>
        /// Rate-limits the text refresh using unscaled time, so stats keep updating while game time
        /// is slowed or paused. For example, at 60 frames per second each frame takes about 0.0167
        /// s, so the 0.1 cooldown reaches zero after about six frames.
        /// </summary>
        private void Update()
        {
            // MoveTowards clamps at zero, so a long frame cannot push the cooldown below zero.
            textUpdateCooldown = Mathf.MoveTowards(textUpdateCooldown, 0, Time.unscaledDeltaTime);
            if (textUpdateCooldown > 0.0f)
            {
                return;
            }

            // This return skips the reset at the end, so while photo mode is active the cooldown
            // stays at zero and the photo-mode panel gets fresh numbers every frame. Altitude is
            // converted from metres to feet and heading is the camera's yaw in degrees, both
            // rounded to whole numbers.
            if (IsPhotoModeActive)
            {
                PhotoModeUI.UpdateStats(FreeCam.Camera.fieldOfView,
                    Mathf.RoundToInt(FreeCam.Speed),
                    Mathf.RoundToInt(FreeCam.Camera.transform.position.y * Units.MetersToFeet), //Height in feet
                    Mathf.RoundToInt(FreeCam.Camera.transform.rotation.eulerAngles.y));
                return;
            }

            // In padlock mode the padlock follows the radar lock on each refresh. When there is no
            // lock, no new target is passed, so the padlock stays on whatever the cockpit last
            // held.
            if (Cockpit.UsePadlockMode)
            {
                if (PlayerAircraft.Radar.LockedTarget != null)
                {
                    Cockpit.SetPadlockTarget(PlayerAircraft.Radar.LockedTarget);
                }
                UpdateCameraTextPadlock();
            }

            UpdateStatsText();
            // Reset only after a normal refresh. The photo-mode branch above never reaches here.
            textUpdateCooldown = StatsUpdateDelay;
        }
        #endregion

        #region Controls
        /// <summary>
        /// Each handler is registered against a numeric Rewired action id. JustPressed handlers
        /// fire once per press, ButtonChanged handlers fire on both press and release, and Axis
        /// handlers receive the axis value.
        /// </summary>
        private void OnEnable()
        {
            inputActionList.RegisterButtonJustPressed(SwitchToCockpit, 12);
            inputActionList.RegisterButtonJustPressed(SwitchToPadlockCockpit, 103);
            inputActionList.RegisterButtonJustPressed(SwitchToExternal, 13);
            inputActionList.RegisterButtonJustPressed(SwitchToChase, 14);
            inputActionList.RegisterButtonJustPressed(SwitchToWeapon, 72);
            inputActionList.RegisterButtonJustPressed(SwitchToVehicle, 61);
            inputActionList.RegisterButtonJustPressed(SwitchToVehicleBack, 121);
            inputActionList.RegisterButtonJustPressed(SwitchToAircraft, 122);
            inputActionList.RegisterButtonJustPressed(SwitchToAircraftBack, 123);
            inputActionList.RegisterButtonJustPressed(SwitchToFlybyStatic, 15);
            inputActionList.RegisterButtonJustPressed(SwitchToFlybyFollow, 99);
            inputActionList.RegisterButtonJustPressed(SwitchToFreeCamera, 16);

            //Free cameras and Chase cameras
            inputActionList.RegisterAxis(OnCameraForward, 93);
            inputActionList.RegisterAxis(OnCameraRight, 94);
            inputActionList.RegisterAxis(OnCameraUp, 95);
            inputActionList.RegisterAxis(OnCameraSpeed, 97);
            inputActionList.RegisterButtonChanged(OnCameraTurbo, 96);
            inputActionList.RegisterButtonChanged(OnCameraZoomIn, 112);
            inputActionList.RegisterButtonChanged(OnCameraZoomOut, 113);
            inputActionList.RegisterAxis(OnCameraZoomAxis, 114);

            //Free cameras, chase cameras, and cockpit cameras
            inputActionList.RegisterAxis(OnCameraPitch, 81);
            inputActionList.RegisterAxis(OnCameraYaw, 82);
            inputActionList.RegisterButtonJustPressed(OnCameraReset, 84);
            inputActionList.RegisterButtonChanged(OnCameraFreeLook, 89);
            inputActionList.RegisterButtonChanged(OnCameraQuickZoom, 116);

            // Starting from None makes the first SwitchToCockpit take its full enable path instead
            // of only recentering.
            ActiveType = CameraType.None;
            GameSettings.OnCameraSettingsChanged += ApplyCameraSettings;
        }

        /// <summary>
        /// Pairs with OnEnable, so disabling and re-enabling the component does not leave handlers
        /// registered twice.
        /// </summary>
        private void OnDisable()
        {
            inputActionList.UnregisterAllActions();
            GameSettings.OnCameraSettingsChanged -= ApplyCameraSettings;
        }

        //Called after parsed and spawned in but before taken off
        public void SetNewOwnship(UniAircraft aircraft)
        {
            // The target is set first so the cockpit switch below starts with it. The empty
            // InputActionEventData only reaches OnCameraReset, which does not read it. The switch
            // does nothing while photo mode is active, when UniAircraft.Player is null, or when
            // the cockpit rig reports no valid cockpit.
            SetNewViewTarget(aircraft.Viewable);
            UniCockpitProperties cockpitProperties = aircraft.Data.Cockpit;
            Cockpit.SetOwnship(aircraft, cockpitProperties);

            //Force camera back to cockpit (using the input manager)
            SwitchToCockpit(new InputActionEventData());
        }

        /// <summary>
        /// Passes the new target, which may be null, to the chase and flyby rigs and refreshes the
        /// label and stats. The camera mode is not changed, so cycling targets keeps the current
        /// view type.
        /// </summary>
        public void SetNewViewTarget(Viewable viewTarget)
        {
            if (ViewTarget == viewTarget) // Old Camera and New cameras are basically the same. Don't bother switching.
            {
                return;
            }
            ViewTarget = viewTarget;
            Chase.SetChaseTarget(ViewTarget);
            Flyby.SetFollowTarget(ViewTarget);

            UpdateCameraText();
            // Writes nothing while the stats are black (hidden). Callers that show the stats
            // afterwards see them filled at the next timed refresh.
            UpdateStatsText();
        }

        /// <summary>
        /// Moves the free rig without enabling it or changing ActiveType.
        /// </summary>
        public void SetFreeCameraPosition(Vector3 position, Quaternion rotation)
        {
            FreeCam.InitializePosition(position, rotation, false);
        }
        #endregion

        #region Photo Mode
        /// <summary>
        /// The mode, target and free-rig pose are saved before anything changes. IsPhotoModeActive
        /// is set only after the free camera is running, since from then on the switch methods
        /// refuse to run.
        /// </summary>
        public void StartPhotoMode()
        {
            cameraTypeBeforePhotoMode = ActiveType;
            viewTargetBeforePhotoMode = ViewTarget;
            freeCamPositionBeforePhotoMode = FreeCam.transform.position;
            freeCamRotationBeforePhotoMode = FreeCam.transform.rotation;
            (Vector3 startPosition, Quaternion startRotation) = GetFreeCamStartingLocation();
            // Must follow GetFreeCamStartingLocation. Once cameras are shut down ActiveType is
            // None, and the free camera could no longer start from the current view.
            ShutdownAllCameras();
            FreeCam.InitializePosition(startPosition, startRotation, true);
            FreeCam.ResetFieldOfView();
            EnableCameraForMode(CameraType.Free);
            // Cleared directly rather than through SetNewViewTarget, so the chase and flyby rigs
            // keep the old target and the label is not rewritten.
            ViewTarget = null;
            UpdateStatsText();
            // Runs after the stats update, turning the label and stats black and emptying them.
            // Photo mode shows its numbers through PhotoModeUI in Update instead.
            HideCameraText();
            IsPhotoModeActive = true;
            PhotoModeUI.gameObject.SetActive(true);
            EventLog.enabled = false;
        }

        /// <summary>
        /// The flag is cleared before the switch calls below because each of them returns at once
        /// while photo mode is active. The saved target is restored first so the chase and external
        /// switches, which need a target, have one.
        /// </summary>
        public void StopPhotoMode()
        {
            PhotoModeUI.gameObject.SetActive(false);
            EventLog.enabled = true;
            IsPhotoModeActive = false;
            SetNewViewTarget(viewTargetBeforePhotoMode);
            switch (cameraTypeBeforePhotoMode)
            {
                case CameraType.Cockpit:
                    SwitchToCockpit(new InputActionEventData());
                    break;
                case CameraType.Chase:
                    SwitchToChase(new InputActionEventData());
                    break;
                case CameraType.External:
                    SwitchToExternal(new InputActionEventData());
                    break;
                // SwitchToFreeCamera starts the rig at the photo-mode camera's pose. The saved
                // pose is applied afterwards to return it to where it was before photo mode.
                case CameraType.Free:
                    SwitchToFreeCamera(new InputActionEventData());
                    FreeCam.InitializePosition(freeCamPositionBeforePhotoMode, freeCamRotationBeforePhotoMode, true);
                    break;
                // Flyby, Weapon and None land here and come back as the cockpit.
                default:
                    SwitchToCockpit(new InputActionEventData());
                    break;
            }
        }
        #endregion

        #region Global Camera Settings
        /// <summary>
        /// Sets default fields of view on the cockpit and chase rigs and resets mouse look from the
        /// current mode. Only Always turns it on; Hold and Toggle start off and wait for the
        /// free-look button in OnCameraFreeLook. Quick zoom is pushed unchanged, so a settings
        /// change keeps the current quick-zoom state.
        /// </summary>
        private void ApplyCameraSettings()
        {
            float cockpitDefaultFov = GameSettings.Camera.DefaultCockpitFOV;
            Cockpit.SetFOV(cockpitDefaultFov, true);

            float externalDefaultFov = GameSettings.Camera.DefaultExternalFOV;
            Chase.SetFOV(externalDefaultFov, true);

            bool isMouseLookActive;
            switch (GameSettings.Camera.MouseLookMode)
            {
                case MouseLookMode.Disabled:
                    isMouseLookActive = false;
                    break;
                case MouseLookMode.Hold:
                    isMouseLookActive = false;
                    break;
                case MouseLookMode.Toggle:
                    isMouseLookActive = false;
                    break;
                case MouseLookMode.Always:
                    isMouseLookActive = true;
                    break;
                default:
                    isMouseLookActive = false;
                    break;
            }

            IsMouseLookActive = isMouseLookActive;
            Cockpit.IsMouseLookActive = IsMouseLookActive;
            Chase.IsMouseLookActive = IsMouseLookActive;

            Cockpit.IsQuickZoomActive = IsQuickZoomActive;
            Chase.IsQuickZoomActive = IsQuickZoomActive;
        }
        #endregion

        #region Camera Switching (Keyboard)
        //Switches to cockpit (sets the ownship objects as the camtarget)
        private void SwitchToCockpit(InputActionEventData data)
        {
            // Pressing the cockpit key while already in the cockpit only recenters the view.
            // Otherwise the player aircraft becomes the target and the cockpit rig replaces
            // whatever was active. No switch happens without a player aircraft or a valid cockpit.
            if (IsPhotoModeActive) return;

            if (PlayerAircraft == null)
            {
                return;
            }
            if (!Cockpit.HasValidCockpit)
            {
                return;
            }

            if (ActiveType == CameraType.Cockpit)
            {
                OnCameraReset(data);
            }
            else
            {
                SetNewViewTarget(PlayerAircraft.Viewable);
                ShutdownAllCameras();
                EnableCameraForMode(CameraType.Cockpit);
                // Tells the cockpit audio filter the view is inside. The other switch methods set
                // it back to false.
                CockpitAudio.SetInCockpit(true);
                HideCameraText();
            }

            HideCameraText(); //Always hide text when coming back to cockpit
            Cockpit.UsePadlockMode = false; //Don't use padlock by default
        }

        private void SwitchToPadlockCockpit(InputActionEventData data)
        {
            // Works as a toggle. A second press while padlocked goes through SwitchToCockpit,
            // which recenters and clears padlock. From any other mode the cockpit is entered
            // first, and padlock is set afterwards because SwitchToCockpit clears it.
            if (IsPhotoModeActive) return;

            if (PlayerAircraft == null)
            {
                return;
            }

            if (ActiveType == CameraType.Cockpit && Cockpit.UsePadlockMode)
            {
                SwitchToCockpit(data); //Toggle off of cockpit mode. This is consisted with toggling off of padlock
                return;
            }
            else if (ActiveType != CameraType.Cockpit)
            {
                SwitchToCockpit(data);
            }

            Cockpit.UsePadlockMode = true;
            Cockpit.SetPadlockTarget(PlayerAircraft.Radar.LockedTarget);
            // Shows the label but keeps the stats black. The mode name it writes is then replaced
            // by the padlock text.
            ShowCameraText(false);
            UpdateCameraTextPadlock();
        }

        /// <summary>
        /// Public so other code can enter free camera. The rig starts at the pose of the view being
        /// left, so the picture does not jump, and its field of view is reset. Pressing it again
        /// while already free restarts from the free rig's own camera pose.
        /// </summary>
        public void SwitchToFreeCamera(InputActionEventData data)
        {
            if (IsPhotoModeActive) return;

            (Vector3 startPosition, Quaternion startRotation) = GetFreeCamStartingLocation();
            ShutdownAllCameras();
            FreeCam.InitializePosition(startPosition, startRotation, true);
            FreeCam.ResetFieldOfView();
            EnableCameraForMode(CameraType.Free);
            ViewTarget = null;
            // If the stats were hidden they are still black here, so this writes nothing. The
            // free-camera stats then appear at the next timed refresh in Update, after
            // ShowCameraText has turned them white.
            UpdateStatsText();
            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        /// <summary>
        /// Returns the first pose available, in this order: the active camera (only Cockpit, Chase,
        /// Weapon and Free have one here), a point behind and above the view target, the same point
        /// behind the player aircraft, and finally 1000 units straight above the world origin with
        /// no rotation.
        /// </summary>
        private (Vector3 position, Quaternion rotation) GetFreeCamStartingLocation()
        {
            Transform cameraTransform = GetActiveCameraTransform();
            if (cameraTransform != null)
            {
                return (cameraTransform.position, cameraTransform.rotation);
            }

            if (ViewTarget != null)
            {
                // TransformPoint reads the offset in the target's local space: 5 up and 20 back
                // along its forward axis, scaled by the transform's scale. For example, a
                // unit-scale target at the origin facing +z gives (0, 5, -20).
                return (ViewTarget.Transform.TransformPoint(new Vector3(0, 5, -20)), ViewTarget.transform.rotation);
            }

            if (IsGameValid && PlayerAircraft != null)
            {
                return (PlayerAircraft.transform.TransformPoint(new Vector3(0, 5, -20)), PlayerAircraft.transform.rotation);
            }

            return (Vector3.up * 1000, Quaternion.identity);
        }

        /// <summary>
        /// Chase and External share the Chase rig, so moving from Chase only turns its relative
        /// setting off without a shutdown. Pressing External again while in it recenters the view.
        /// From other modes all rigs are shut down first.
        /// </summary>
        private void SwitchToExternal(InputActionEventData data)
        {
            if (IsPhotoModeActive) return;

            if (ViewTarget == null)
            {
                return;
            }

            if (ActiveType == CameraType.Chase)
            {
                EnableCameraForMode(CameraType.External);
            }
            else if (ActiveType == CameraType.External)
            {
                Chase.RecenterCamera();
            }
            else
            {
                ShutdownAllCameras();
                EnableCameraForMode(CameraType.External);

                // If we don't have a target, set target to the ownship
                if ((ViewTarget == null) && (PlayerAircraft != null))
                {
                    Viewable playerViewable = PlayerAircraft.Viewable;
                    SetNewViewTarget(playerViewable);
                }
            }

            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        private void SwitchToFlybyStatic(InputActionEventData data)
        {
            SwitchToFlyby(false);
        }

        private void SwitchToFlybyFollow(InputActionEventData data)
        {
            SwitchToFlyby(true);
        }

        /// <summary>
        /// Always restarts the flyby rig, even when already in flyby, and reassigns the follow
        /// target. The follow flag also picks the label text "Flyby (Follow)" or "Flyby (Static)"
        /// in UpdateCameraText.
        /// </summary>
        private void SwitchToFlyby(bool isFollowing)
        {
            if (IsPhotoModeActive) return;

            if (ViewTarget == null)
            {
                return;
            }

            ShutdownAllCameras();
            EnableCameraForMode(CameraType.Flyby);
            Flyby.SetFollowTarget(ViewTarget);
            Flyby.SetIsFollowing(isFollowing);

            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        /// <summary>
        /// Mirror of SwitchToExternal with the roles swapped. From External only the relative
        /// setting is turned on, a repeat press recenters, and any other mode goes through a full
        /// shutdown.
        /// </summary>
        private void SwitchToChase(InputActionEventData data)
        {
            if (IsPhotoModeActive) return;

            if (ViewTarget == null)
            {
                return;
            }

            if (ActiveType == CameraType.External)
            {
                EnableCameraForMode(CameraType.Chase);
            }
            else if (ActiveType == CameraType.Chase)
            {
                Chase.RecenterCamera();
            }
            else
            {
                ShutdownAllCameras();
                EnableCameraForMode(CameraType.Chase);

                // If we don't have a target, set target to the ownship
                if ((ViewTarget == null) && (PlayerAircraft != null))
                {
                    Viewable playerViewable = PlayerAircraft.Viewable;
                    SetNewViewTarget(playerViewable);
                }
            }

            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        /// <summary>
        /// Only works when the view target is an aircraft. The last launched munition is preferred;
        /// if there is none, the currently selected weapon is used, and with neither nothing
        /// changes.
        /// </summary>
        private void SwitchToWeapon(InputActionEventData data)
        {
            if (IsPhotoModeActive) return;
            if ((ViewTarget == null) || (ViewTarget.UniAircraft == null))
            {
                return;
            }

            Munition munition;
            if (ViewTarget.UniAircraft.FireControl.LastLaunchedMunition != null)
            {
                munition = ViewTarget.UniAircraft.FireControl.LastLaunchedMunition;
            }
            else if (ViewTarget.UniAircraft.FireControl.GetActiveWeapon() != null)
            {
                munition = ViewTarget.UniAircraft.FireControl.GetActiveWeapon();
            }
            else
            {
                return;
            }

            Weapon.SetMunitionToLookAt(munition);
            // The munition becomes the view target, so the label shows its owner's faction and the
            // stats show its heading, speed and altitude without G. The label written here uses
            // the old mode and is rewritten by ShowCameraText once Weapon is active.
            SetNewViewTarget(munition.Viewable);

            ShutdownAllCameras();
            EnableCameraForMode(CameraType.Weapon);

            CockpitAudio.SetInCockpit(false);
            ShowCameraText(true);
        }

        private void SwitchToVehicle(InputActionEventData data)
        {
            SwitchToVehicle(true);
        }

        private void SwitchToVehicleBack(InputActionEventData data)
        {
            SwitchToVehicle(false);
        }

        /// <summary>
        /// When already watching a vehicle this only cycles to the next or previous one and keeps
        /// the current camera mode. Otherwise, if any vehicle is available, it switches to the
        /// external camera on the first one. With none available nothing happens.
        /// </summary>
        private void SwitchToVehicle(bool isForward)
        {
            if (IsPhotoModeActive) return;

            if ((ViewTarget != null) && (ViewTarget.ViewType == ViewType.Vehicle))
            {
                Viewable viewTarget;
                if (isForward)
                {
                    viewTarget = Viewable.GetNextAvailableOfType(ViewType.Vehicle, ViewTarget);
                }
                else
                {
                    viewTarget = Viewable.GetPreviousAvailableOfType(ViewType.Vehicle, ViewTarget);
                }
                SetNewViewTarget(viewTarget);
            }
            else
            {
                if (Viewable.IsAnyViewableAvailable(ViewType.Vehicle))
                {
                    ShutdownAllCameras();
                    EnableCameraForMode(CameraType.External);

                    Viewable vehicleViewable = Viewable.GetFirstAvailableOfType(ViewType.Vehicle);
                    SetNewViewTarget(vehicleViewable);

                    CockpitAudio.SetInCockpit(false);
                    ShowCameraText(true);
                }
            }
        }

        private void SwitchToAircraft(InputActionEventData data)
        {
            SwitchToAircraft(true);
        }

        private void SwitchToAircraftBack(InputActionEventData data)
        {
            SwitchToAircraft(false);
        }

        /// <summary>
        /// Cycling from the current target applies only while watching an aircraft other than the
        /// player's.
        /// </summary>
        private void SwitchToAircraft(bool isForward)
        {
            if (IsPhotoModeActive) return;

            bool isAircraftTarget = (ViewTarget != null) && (ViewTarget.ViewType == ViewType.Aircraft);
            bool isPlayerAircraftTarget = (ViewTarget != null)
                && (PlayerAircraft != null)
                && (ViewTarget == PlayerAircraft.Viewable);

            if (isAircraftTarget && !isPlayerAircraftTarget)
            {
                Viewable viewTarget;
                if (isForward)
                {
                    viewTarget = Viewable.GetNextAvailableOfType(ViewType.Aircraft, ViewTarget);
                }
                else
                {
                    viewTarget = Viewable.GetPreviousAvailableOfType(ViewType.Aircraft, ViewTarget);
                }
                SetNewViewTarget(viewTarget);
            }
            else
            {
                // Check active aircraft
                if (Viewable.IsAnyViewableAvailable(ViewType.Aircraft))
                {
                    // From the player's own aircraft or any non-aircraft view, the step is taken
                    // from the player's place in the list, so the first press shows the aircraft
                    // after or before the player. Without a player aircraft the first available
                    // one is used.
                    ShutdownAllCameras();
                    EnableCameraForMode(CameraType.External);

                    Viewable aircraftViewable;
                    if (PlayerAircraft != null)
                    {
                        if (isForward)
                        {
                            aircraftViewable = Viewable.GetNextAvailableOfType(ViewType.Aircraft, PlayerAircraft.Viewable);
                        }
                        else
                        {
                            aircraftViewable = Viewable.GetPreviousAvailableOfType(ViewType.Aircraft, PlayerAircraft.Viewable);
                        }
                    }
                    else
                    {
                        aircraftViewable = Viewable.GetFirstAvailableOfType(ViewType.Aircraft);
                    }
                    SetNewViewTarget(aircraftViewable);

                    CockpitAudio.SetInCockpit(false);
                    ShowCameraText(true);
                }
            }
        }
        #endregion

        #region Cameras + UI
        /// <summary>
        /// External, Flyby and None return null, so GetFreeCamStartingLocation falls back to the
        /// target-based pose for them.
        /// </summary>
        private Transform GetActiveCameraTransform()
        {
            return ActiveType switch
            {
                CameraType.Cockpit => Cockpit.Camera.transform,
                CameraType.Chase => Chase.Camera.transform,
                CameraType.Weapon => Weapon.Camera.transform,
                CameraType.Free => FreeCam.Camera.transform,
                _ => null
            };
        }

        /// <summary>
        /// Colour doubles as visibility: white shows the text and black marks it hidden.
        /// UpdateStatsText checks the heading text for black before writing. With showStats false
        /// only the label is shown.
        /// </summary>
        private void ShowCameraText(bool showStats)
        {
            CameraText.color = Color.white;
            SetStatsTextColor(showStats ? Color.white : Color.black);
            UpdateCameraText();
        }

        /// <summary>
        /// Blackens and empties the label and all four stats fields.
        /// </summary>
        private void HideCameraText()
        {
            CameraText.color = Color.black;
            CameraText.text = "";
            HideStatsText();
        }

        private void HideStatsText()
        {
            SetStatsTextColor(Color.black);
            ClearAllStatsText();
        }

        private void SetStatsTextColor(Color color)
        {
            StatsAirspeedText.color = color;
            StatsAltitudeText.color = color;
            StatsGText.color = color;
            StatsHeadingText.color = color;
        }

        private void ClearAllStatsText()
        {
            StatsAirspeedText.text = "";
            StatsAltitudeText.text = "";
            StatsGText.text = "";
            StatsHeadingText.text = "";
        }

        /// <summary>
        /// Writes a TextMeshPro rich-text label coloured by the padlock target's faction, or
        /// "Padlock: No Target" when the cockpit holds none.
        /// </summary>
        private void UpdateCameraTextPadlock()
        {
            if (Cockpit.PadlockTarget != null)
            {
                Targeting.Target padlockViewTarget = Cockpit.PadlockTarget;
                string faction = padlockViewTarget.Faction;
                // ToHtmlStringRGB gives a six-digit hex string without '#'. For example, pure red
                // becomes "FF0000" and the tag becomes <color=#FF0000>. A faction not found by
                // FactionLoader is shown in white.
                string factionColorCode = FactionLoader.GetFactionColorString(faction);
                CameraText.text = $"Padlock: <color=#{factionColorCode}>[{faction}] {padlockViewTarget.name}</color>";
            }
            else
            {
                CameraText.text = $"Padlock: No Target";
            }
        }

        /// <summary>
        /// A munition's faction comes from the aircraft that owns it; other targets use their own
        /// faction, and an unknown faction falls back to white. The mode part is the enum name,
        /// except Flyby, which shows whether it follows. Without a target the label is "Free
        /// Camera" in free mode and otherwise just the enum name, such as "None".
        /// </summary>
        private void UpdateCameraText()
        {
            string extraText;
            if (ViewTarget != null)
            {
                string faction = ViewTarget.ViewType == ViewType.Munition ? ViewTarget.Munition.Ownship.Faction : ViewTarget.Target.Faction;
                string factionColorCode = ColorUtility.ToHtmlStringRGB(FactionLoader.HasFaction(faction) ? FactionLoader.FactionsByName[faction].Color : Color.white);
                if (ActiveType == CameraType.Flyby)
                {
                    extraText = Flyby.IsFollowing ? "Flyby (Follow)" : "Flyby (Static)";
                } else
                {
                    extraText = ActiveType.ToString();
                }
                CameraText.text = $"{extraText}: <color=#{factionColorCode}>[{faction}] {ViewTarget.name}</color>";
            } else if (ActiveType == CameraType.Free)
            {
                CameraText.text = "Free Camera";
            }
            else {
                CameraText.text = $"{ActiveType}";
            }
        }

        /// <summary>
        /// Skips all writing while the stats are hidden. Heading uses the format 000., so a yaw of
        /// 7.4 degrees prints as 007. Speeds are converted from metres per second to knots and
        /// altitude from metres to feet, both rounded to whole numbers, and G keeps two decimals.
        /// </summary>
        private void UpdateStatsText()
        {
            if (StatsHeadingText.color == Color.black)
            {
                return;
            }
            if (ActiveType == CameraType.Free)
            {
                StatsHeadingText.text = $"Heading: {FreeCam.Camera.transform.eulerAngles.y:000.}";
                StatsAirspeedText.text = $"Set Speed: {FreeCam.Speed * Units.MetersPerSecondToKnots:0.}";
                StatsAltitudeText.text = $"Altitude: {FreeCam.transform.position.y * Units.MetersToFeet:0.}";
                // The G line is hidden here and, below, for munitions, so it shows only for
                // aircraft. Free-camera altitude is read from the rig's own transform, not its
                // camera.
                StatsGText.gameObject.SetActive(false);
            }
            else if (ViewTarget != null && (ViewTarget.ViewType == ViewType.Aircraft || ViewTarget.ViewType == ViewType.Munition))
            {
                StatsHeadingText.text = $"Heading: {ViewTarget.Transform.eulerAngles.y:000.}";
                StatsAirspeedText.text = $"Airspeed: {ViewTarget.Speed * Units.MetersPerSecondToKnots:0.}";
                StatsGText.text = $"G: {ViewTarget.G:0.00}";
                StatsAltitudeText.text = $"Altitude: {ViewTarget.Position.y * Units.MetersToFeet:0.}";
                StatsGText.gameObject.SetActive(ViewTarget.ViewType == ViewType.Aircraft);
            }
            else
            {
                // Vehicles and a missing target leave the stats empty.
                ClearAllStatsText();
            }
        }

        /// <summary>
        /// Turns every rig object off and sets ActiveType to None, and each caller enables the new
        /// mode right after. Padlock is cleared here too, so anything that wants padlock must set
        /// it after switching.
        /// </summary>
        private void ShutdownAllCameras()
        {
            Cockpit.gameObject.SetActive(false);
            Chase.gameObject.SetActive(false);
            Weapon.gameObject.SetActive(false);
            FreeCam.gameObject.SetActive(false);
            Flyby.gameObject.SetActive(false);
            ActiveType = CameraType.None;
            Cockpit.UsePadlockMode = false;
        }

        /// <summary>
        /// Turns on one rig and records it in ActiveCamera and ActiveType. It does not turn the
        /// others off, which is why Chase and External can swap directly on the shared rig. Passing
        /// None logs an error and leaves ActiveCamera unchanged.
        /// </summary>
        private void EnableCameraForMode(CameraType type)
        {
            switch (type)
            {
                case CameraType.Cockpit:
                    Cockpit.gameObject.SetActive(true);
                    ActiveCamera = Cockpit.Camera;
                    ActiveType = CameraType.Cockpit;
                    break;
                case CameraType.Chase:
                    Chase.gameObject.SetActive(true);
                    Chase.SetIsRelative(true);
                    ActiveCamera = Chase.Camera;
                    ActiveType = CameraType.Chase;
                    break;
                case CameraType.External:
                    Chase.gameObject.SetActive(true);
                    Chase.SetIsRelative(false);
                    ActiveCamera = Chase.Camera;
                    ActiveType = CameraType.External;
                    break;
                case CameraType.Flyby:
                    Flyby.gameObject.SetActive(true);
                    ActiveCamera = Flyby.Camera;
                    ActiveType = CameraType.Flyby;
                    break;
                case CameraType.Weapon:
                    Weapon.gameObject.SetActive(true);
                    ActiveCamera = Weapon.Camera;
                    ActiveType = CameraType.Weapon;
                    break;
                case CameraType.Free:
                    FreeCam.gameObject.SetActive(true);
                    ActiveCamera = FreeCam.Camera;
                    ActiveType = CameraType.Free;
                    break;
                default:
                    Debug.LogError($"No {type} camera type!");
                    ActiveType = CameraType.None;
                    break;
            }
        }
        #endregion

        #region Controls Callback
        /// <summary>
        /// Look input goes to the cockpit, chase and free rigs whatever mode is active.
        /// </summary>
        private void OnCameraPitch(InputActionEventData data)
        {
            Cockpit.LookInput.y = data.GetAxis();
            Chase.LookInput.y = data.GetAxis();
            FreeCam.LookInput.y = data.GetAxis();
        }

        private void OnCameraYaw(InputActionEventData data)
        {
            Cockpit.LookInput.x = data.GetAxis();
            Chase.LookInput.x = data.GetAxis();
            FreeCam.LookInput.x = data.GetAxis();
        }

        private void OnCameraForward(InputActionEventData data)
        {
            FreeCam.Movement.z = data.GetAxis();
        }

        private void OnCameraRight(InputActionEventData data)
        {
            FreeCam.Movement.x = data.GetAxis();
        }

        private void OnCameraUp(InputActionEventData data)
        {
            FreeCam.Movement.y = data.GetAxis();
        }

        /// <summary>
        /// Handled per input source. A mouse adds its raw value as a step to the free camera's
        /// speed, while other controllers set the speed input directly. With more than one source
        /// active, each is applied in turn.
        /// </summary>
        private void OnCameraSpeed(InputActionEventData data)
        {
            foreach (InputActionSourceData sourceData in data.GetCurrentInputSources())
            {
                if (sourceData.controllerType == ControllerType.Mouse)
                {
                    FreeCam.AddSpeedRawInput(data.GetAxis());
                }
                else
                {
                    FreeCam.SpeedInput = data.GetAxis();
                }
            }
        }

        /// <summary>
        /// Runs on press and release, so turbo stays on only while the button is held.
        /// </summary>
        private void OnCameraTurbo(InputActionEventData data)
        {
            FreeCam.IsTurboOn = data.GetButton();
        }

        /// <summary>
        /// Registered as a button-change action, so this runs once on press and once on release. A
        /// press subtracts CameraZoomSpeed from the active rig's ZoomDelta (0 becomes -30), and
        /// Weapon and Flyby have no zoom. Release zeroes ZoomDelta on all three zooming rigs, not
        /// just the active one.
        /// </summary>
        private void OnCameraZoomIn(InputActionEventData data)
        {
            if (data.GetButton())
            {
                switch (ActiveType)
                {
                    case CameraType.Cockpit:
                        Cockpit.ZoomDelta -= CameraZoomSpeed;
                        break;
                    case CameraType.External:
                    case CameraType.Chase:
                        Chase.ZoomDelta -= CameraZoomSpeed;
                        break;
                    case CameraType.Weapon:
                        break;
                    case CameraType.Free:
                        FreeCam.ZoomDelta -= CameraZoomSpeed;
                        break;
                    case CameraType.Flyby:
                    default:
                        break;
                }
            }
            else
            {
                Cockpit.ZoomDelta = 0;
                Chase.ZoomDelta = 0;
                FreeCam.ZoomDelta = 0;
            }
        }

        /// <summary>
        /// Same as zoom-in with the sign reversed: a press adds 30.
        /// </summary>
        private void OnCameraZoomOut(InputActionEventData data)
        {
            if (data.GetButton())
            {
                switch (ActiveType)
                {
                    case CameraType.Cockpit:
                        Cockpit.ZoomDelta += CameraZoomSpeed;
                        break;
                    case CameraType.External:
                    case CameraType.Chase:
                        Chase.ZoomDelta += CameraZoomSpeed;
                        break;
                    case CameraType.Weapon:
                        break;
                    case CameraType.Free:
                        FreeCam.ZoomDelta += CameraZoomSpeed;
                        break;
                    case CameraType.Flyby:
                    default:
                        break;
                }
            }
            else
            {
                Cockpit.ZoomDelta = 0;
                Chase.ZoomDelta = 0;
                FreeCam.ZoomDelta = 0;
            }
        }

        /// <summary>
        /// Ignored while the game window is not focused. The axis value goes to SetFOVNormalized on
        /// the cockpit or chase rig. The free camera and other modes fall to the default case and
        /// are not changed.
        /// </summary>
        private void OnCameraZoomAxis(InputActionEventData data)
        {
            if (!Application.isFocused)
            {
                return;
            }
            switch (ActiveType)
            {
                case CameraType.Cockpit:
                    Cockpit.SetFOVNormalized(data.GetAxis());
                    break;
                case CameraType.External:
                case CameraType.Chase:
                    Chase.SetFOVNormalized(data.GetAxis());
                    break;
                case CameraType.Weapon:
                    break;
                case CameraType.Flyby:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Recenters both the cockpit and chase rigs whatever mode is active. SwitchToCockpit also
        /// calls this when the cockpit key is pressed while already in the cockpit.
        /// </summary>
        private void OnCameraReset(InputActionEventData data)
        {
            Cockpit.RecenterCamera();
            Chase.RecenterCamera();
        }

        /// <summary>
        /// Runs on both press and release. In Hold mode mouse look matches the button; in Toggle
        /// mode only the press flips it, since GetButtonDown is false on release. The result goes
        /// to the cockpit and chase rigs, but not to the free camera.
        /// </summary>
        private void OnCameraFreeLook(InputActionEventData data)
        {
            switch (GameSettings.Camera.MouseLookMode)
            {
                case MouseLookMode.Disabled:
                    IsMouseLookActive = false;
                    break;
                case MouseLookMode.Hold:
                    IsMouseLookActive = data.GetButton();
                    break;
                case MouseLookMode.Toggle:
                    if (data.GetButtonDown())
                    {
                        IsMouseLookActive = !IsMouseLookActive;
                    }
                    break;
                case MouseLookMode.Always:
                    IsMouseLookActive = true;
                    break;
            }
            Cockpit.IsMouseLookActive = IsMouseLookActive;
            Chase.IsMouseLookActive = IsMouseLookActive;
        }

        /// <summary>
        /// Same press-and-release pattern as free look, driven by the quick-zoom setting. A mode
        /// other than Hold or Toggle leaves the state unchanged.
        /// </summary>
        private void OnCameraQuickZoom(InputActionEventData data)
        {
            switch (GameSettings.Camera.QuickZoomMode)
            {
                case HoldToggle.Hold:
                    IsQuickZoomActive = data.GetButton();
                    break;
                case HoldToggle.Toggle:
                    if (data.GetButtonDown())
                    {
                        IsQuickZoomActive = !IsQuickZoomActive;
                    }
                    break;
            }
            Cockpit.IsQuickZoomActive = IsQuickZoomActive;
            Chase.IsQuickZoomActive = IsQuickZoomActive;
        }
        #endregion
    }
}

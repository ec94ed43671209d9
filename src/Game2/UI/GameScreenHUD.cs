/*
 * Runs the game-mode cockpit HUD. Each LateUpdate rebuilds the RadarTracks and RWRTracks lists
 * from the player's radar contacts and threat warnings, picks range scales from the farthest
 * enemy, refreshes the text labels and moves a smoothed infrared seeker point. DrawGameHud is
 * hooked to the render pipeline's per-camera callback in OnEnable and reads that state through the
 * Shapes immediate-mode API. For HUDCamera it draws world-space target symbols, the seeker diamond
 * and a centre cross; for GameInstrumentCamera it draws the radar panel and the threat-warning
 * dial. It draws only while GameHudRoot is active, which LateUpdate controls. All shape helpers
 * share the static workingPath list and the global Draw state, so each one sets or pushes the
 * Draw.Matrix it needs.
 */
using System.Collections.Generic;
using Falcon.Constants;
using Falcon.Game2.Cameras;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.World;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Falcon.Game2.UI
{
    public class GameScreenHUD : MonoBehaviour
    {
        /// <summary>
        /// DrawGameHud compares the rendering camera against this reference to pick the world-space
        /// symbol pass, so it must be the camera that renders the cockpit view.
        /// </summary>
        public Camera HUDCamera;
        /// <summary>
        /// Camera that gets the radar and RWR panel pass in DrawGameHud; a camera matching neither
        /// reference gets nothing drawn.
        /// </summary>
        public Camera GameInstrumentCamera;
        /// <summary>
        /// LateUpdate shows and hides this object, and DrawGameHud draws nothing while it is
        /// inactive, so it gates all HUD drawing.
        /// </summary>
        public GameObject GameHudRoot;

        /// <summary>
        /// BaseColor is also used for radar borders, unimportant enemy ground symbols and all
        /// aircraft symbols on the HUD; enemy colour only distinguishes important ground targets
        /// there.
        /// </summary>
        [Header("Colors")]
        public Color BaseColor = Color.green;
        public Color EnemyRadarTrackColor = Color.white;
        public Color FriendlyRadarTrackColor = Color.blue;
        [Space]
        public Color RWRTrackingColor = Color.yellow;
        public Color RWRLockedColor = Color.red;

        [Header("Targeting")]
        [SerializeField] Transform CenterView;

        [Header("RWR")]
        [SerializeField] Transform RWRRoot;
        [SerializeField] Transform RWRShapes;
        [SerializeField] TextMeshProUGUI RWRRangeText;
        [SerializeField] TextMeshProUGUI ChaffFlareText;
        /// <summary>
        /// Side length of the RWR panel in Shapes units; half of it is the dial radius and the
        /// clamp radius for threat icons.
        /// </summary>
        public float RWRSize = 200;

        [Header("Radar")]
        [SerializeField] Transform RadarRoot;
        [SerializeField] Transform RadarShapes;
        [SerializeField] TextMeshProUGUI ModeText;
        [SerializeField] TextMeshProUGUI RangeText;
        [SerializeField] TextMeshProUGUI TargetText;
        /// <summary>
        /// Side length of the square radar panel; half of it is the clamp bound for icons and the
        /// reference for the range lines.
        /// </summary>
        public float RadarSize = 200;
        /// <summary>
        /// Rebuilt from scratch every LateUpdate and read later in the same frame by DrawGameHud;
        /// they keep the previous frame's contents while LateUpdate returns early.
        /// </summary>
        public List<GameRadarTrack> RadarTracks = new();
        public List<GameRadarTrack> RWRTracks = new();

        private UniAircraft Player => UniAircraft.Player;
        private Munition ActiveWeapon => Player.FireControl.GetActiveWeapon();
        private bool IsPlayerValid => Player != null;
        /// <summary>
        /// DrawGameHud and LateUpdate both bail out when this is false, so nothing is drawn in
        /// other camera modes.
        /// </summary>
        private bool IsCockpitCameraActive => FlightGame.Instance.Cameras.ActiveType == FalconCameraController.CameraType.Cockpit;

        /// <summary>
        /// Scale in nautical miles used at start and whenever no enemy is in a list.
        /// </summary>
        private const int DefaultRange = 10;

        private Vector3 seekerWorldPosition = Vector3.forward;
        /// <summary>
        /// -1 never matches a real scale, so the first SetRadarRange call always passes the
        /// equality guard and writes the label.
        /// </summary>
        private int radarRangeMiles = -1;
        /// <summary>
        /// Converts the whole-mile scale to metres for track placement and range lines; with the -1
        /// start value this is negative until Start runs.
        /// </summary>
        public float RadarRangeMeters => radarRangeMiles * Units.NauticalMilesToMeters;

        private int rwrRangeMiles = -1;
        public float RWRRangeMeters => rwrRangeMiles * Units.NauticalMilesToMeters;

        /// <summary>
        /// Last counts written to the label; starting at -1 makes the first frame write the text
        /// for any non-negative count.
        /// </summary>
        private int lastChaff = -1;
        private int lastFlare = -1;

        /// <summary>
        /// Pushes both labels to the 10 NM default before the first LateUpdate, replacing the -1
        /// sentinels.
        /// </summary>
        void Start()
        {
            // Initialize UI
            SetRadarRange(DefaultRange);
            SetRWRRange(DefaultRange);
        }

        void OnEnable()
        {
            // Fires for every camera the pipeline renders, so DrawGameHud itself has to filter by
            // camera.
            RenderPipelineManager.beginCameraRendering += DrawGameHud;
            // The seeker point is stored in world space and must follow origin shifts; see
            // OnOriginShift.
            FloatingOrigin.OnOriginShiftFinished += OnOriginShift;
        }

        void OnDisable()
        {
            // Unsubscribing is needed because the pipeline and FloatingOrigin events would
            // otherwise keep calling into a disabled or destroyed component.
            RenderPipelineManager.beginCameraRendering -= DrawGameHud;
            FloatingOrigin.OnOriginShiftFinished -= OnOriginShift;
        }

        /// <summary>
        /// Builds all per-frame HUD state in order: radar tracks, then radar scale and status, then
        /// RWR tracks and scale, then countermeasure text, then the seeker point. It runs before
        /// rendering, so DrawGameHud sees this frame's lists.
        /// </summary>
        void LateUpdate()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Display error if we have no player
            if (!IsPlayerValid)
            {
                // Shows an error in the mode label and hides the whole HUD; the root stays hidden
                // until a player exists and the cockpit camera is active again.
                ModeText.text = "ERR";

                if (GameHudRoot.activeSelf)
                {
                    GameHudRoot.SetActive(false);
                }
                return;
            }


            // Check if cockpit camera is active
            if (!IsCockpitCameraActive)
            {
                // Returns without hiding the root; DrawGameHud checks the camera mode itself, so
                // nothing is drawn.
                return;
            }

            if (!GameHudRoot.activeSelf)
            {
                GameHudRoot.SetActive(true);
            }

            // Update the radar
            Vector3 playerWorldPosition = Player.transform.position;
            // Heights are zeroed on the player and every target so distances, bearings and the
            // range scale are horizontal only.
            playerWorldPosition.y = 0;
            Vector3 playerHeading = Player.transform.forward;
            playerHeading.y = 0;
            float playerFOV = Player.Radar.Data.FieldOfView;

            // Null entries in DetectedTargets are skipped, so RadarTracks can be shorter than the
            // detected list.
            RadarTracks.Clear();
            int greatestDistance = 0;
            foreach(var target in Player.Radar.DetectedTargets)
            {
                if (target == null)
                {
                    continue;
                }

                var track = new GameRadarTrack(target);

                Vector3 trackWorldPosition = target.transform.position;
                trackWorldPosition.y = 0;
                Vector3 trackHeading = target.transform.forward;
                trackHeading.y = 0;

                // The scale passed here is last frame's RadarRangeMeters, because the new auto
                // range is set only after the loop, so a scale change shows in track positions one
                // frame later.
                track.SetBScopePositionRelativeToPlayer(trackWorldPosition, trackHeading, playerWorldPosition, playerHeading, RadarRangeMeters, RadarSize, playerFOV);
                track.Position = target.Position;
                track.IsImportant = target.IsImportant;
                // Friendly means the same coalition as the player's own target; the enemy test
                // comes from GameRadarTrack.
                track.IsFriendly = target.Coalition == Player.Target.Coalition;
                track.IsLocked = Player.Radar.LockedTarget == target;
                track.IsSelectable = Player.PlayerSelectableTargets.Contains(target);
                track.IsNextSelectable = target == Player.PlayerNextSelectableTarget;
                RadarTracks.Add(track);
                if (track.IsEnemy)
                {
                    // At 1/1852 NM per metre, this is ground distance in nautical miles rounded
                    // up. For example, 5000 m gives 2.7, which becomes 3 NM and selects the 5 NM
                    // scale. Only enemies widen the scale.
                    greatestDistance = Mathf.Max(Mathf.CeilToInt(Vector3.Distance(playerWorldPosition, trackWorldPosition) * Units.MetersToNauticalMiles), greatestDistance);
                }
            }

            // greatestDistance stays 0 when there are no enemy tracks, and that case falls back to
            // the 10 NM default.
            if(greatestDistance > 0)
            {
                SetRadarRange(GetAutoRangingMiles(greatestDistance));
            }
            else
            {
                SetRadarRange(DefaultRange);
            }

            UpdateRadarStatus();

            // Update the RWR
            RWRTracks.Clear();

            // The same distance variable is reused for the RWR pass, so it must be reset here or
            // the radar result would leak into the RWR scale.
            bool isMissileWarning = false;
            greatestDistance = 0;
            foreach (var threat in Player.ThreatWarning.Threats)
            {
                if (threat.OwnTarget == null)
                {
                    continue;
                }

                var track = new GameRadarTrack(threat.OwnTarget);

                Vector3 trackWorldPosition = threat.OwnTarget.Position;
                trackWorldPosition.y = 0;

                // Positions are placed within half the RWR panel, the dial radius, using last
                // frame's RWRRangeMeters, for the same reason as the radar pass.
                track.SetPositionRelativeToPlayer(trackWorldPosition, playerWorldPosition, playerHeading, Player.transform.eulerAngles.y, threat.OwnTarget.transform.eulerAngles.y, RWRRangeMeters, RWRSize / 2);
                track.Position = threat.OwnTarget.Position;
                track.IsFriendly = threat.OwnTarget.Coalition == Player.Target.Coalition;
                // Both flags are asked from the threat's side: whether that threat detects or has
                // locked the player's target.
                track.IsTracking = threat.IsTargetDetected(Player.Target);
                track.IsLocked = threat.IsTargetLocked(Player.Target);
                RWRTracks.Add(track);

                if (track.IsEnemy)
                {
                    greatestDistance = Mathf.Max(Mathf.CeilToInt(Vector3.Distance(playerWorldPosition, trackWorldPosition) * Units.MetersToNauticalMiles), greatestDistance);

                    if (track.IsLocked)
                    {
                        isMissileWarning |= true;
                    }
                }
            }

            if (greatestDistance > 0)
            {
                SetRWRRange(GetAutoRangingMiles(greatestDistance));
            }
            else
            {
                SetRWRRange(DefaultRange);
            }

            // Update chaff/flare count
            int currentChaff = Player.Countermeasures.GetChaffAmmo();
            // The label is rewritten only when either count changes; the last values are stored
            // every frame either way.
            int currentFlare = Player.Countermeasures.GetFlareCount();
            if(currentChaff != lastChaff || currentFlare != lastFlare)
            {
                UpdateChaffFlareText(currentChaff, currentFlare);
            }
            lastChaff = currentChaff;
            lastFlare = currentFlare;

            // Update seeker position
            Vector3 targetPosition = Vector3.zero;
            // The target point stays at the world origin unless the active weapon has an infrared
            // seeker. It is drawn only in that case, but the smoothed point keeps following
            // whatever target is set here.
            if(ActiveWeapon != null && ActiveWeapon.SeekerSignature == GuidanceType.Infrared)
            {
                if (ActiveWeapon.Seeker.GetIsTargetWithinSeekerFOV()) // In Seeker FoV
                {
                    targetPosition = ActiveWeapon.Seeker.Target.transform.position;
                }
                else
                {
                    // With nothing inside the seeker's field of view, the point sits 2500 m along
                    // the seeker's forward direction.
                    targetPosition = ActiveWeapon.Seeker.Transform.position + ActiveWeapon.Seeker.Transform.forward * 2500;
                }
            }

            // Jitter grows with range at 1%: a point 2500 m away gets 25 m, and since each Perlin
            // sample minus 0.5 is roughly within ±0.5, each axis moves by about ±12.5 m. The three
            // seeds 0, 100 and 200 keep the axes from moving together.
            float shakeAmount = Vector3.Distance(targetPosition, Player.transform.position) * 0.01f;
            targetPosition.x += (Mathf.PerlinNoise(0, Time.time * 60) - 0.5f) * shakeAmount;
            targetPosition.y += (Mathf.PerlinNoise(100, Time.time * 60) - 0.5f) * shakeAmount;
            targetPosition.z += (Mathf.PerlinNoise(200, Time.time * 60) - 0.5f) * shakeAmount;

            // Smoothing runs on the jittered target, so the diamond trails and softens the shake
            // instead of jumping each frame.
            seekerWorldPosition = SmoothDamp.Move(seekerWorldPosition, targetPosition, 20.0f, Time.deltaTime);

        }

        /// <summary>
        /// Maps a rounded-up distance in nautical miles to the next fixed scale step: 1, 3, 5, 10,
        /// 20 or 40. For example 7 NM selects 10 and 17 NM selects 40. Callers never pass 0,
        /// because they use the default range instead.
        /// </summary>
        private int GetAutoRangingMiles(int distance)
        {
            if(distance <= 1)
            {
                return 1;
            }
            else if(distance <= 2)
            {
                return 3;
            } 
            else if (distance <= 4)
            {
                return 5;
            }
            else if (distance <= 8)
            {
                return 10;
            }
            else if(distance <= 16)
            {
                return 20;
            }
            else
            {
                return 40;
            }
        }

        /// <summary>
        /// FloatingOrigin moves the world by this offset, so the stored seeker point gets the same
        /// offset to stay on the same spot.
        /// </summary>
        private void OnOriginShift(Vector3 offset)
        {
            seekerWorldPosition += offset;
        }

        /// <summary>
        /// LockedTarget is read only when IsLocked is true; the label shows the target object's
        /// name.
        /// </summary>
        private void UpdateRadarStatus()
        {
            if (Player.Radar.IsLocked)
            {
                ModeText.text = "LOCK";
                TargetText.text = $"{Player.Radar.LockedTarget.name}";
            }
            else
            {
                ModeText.text = "SCAN";
                TargetText.text = "No Target";
            }
        }

        /// <summary>
        /// The equality guard skips the text rebuild on the many frames where the auto range is
        /// unchanged.
        /// </summary>
        public void SetRadarRange(int nauticalMiles)
        {
            if(radarRangeMiles == nauticalMiles)
            {
                return;
            }

            radarRangeMiles = nauticalMiles;
            RangeText.text = $"{radarRangeMiles} MI";
        }

        public void SetRWRRange(int nauticalMiles)
        {
            if (rwrRangeMiles == nauticalMiles)
            {
                return;
            }

            rwrRangeMiles = nauticalMiles;
            RWRRangeText.text = $"{rwrRangeMiles} MI";
        }

        /// <summary>
        /// Flares are listed first, then chaff, on two lines.
        /// </summary>
        public void UpdateChaffFlareText(int chaff, int flares)
        {
            ChaffFlareText.text = $"F: {flares}\nC: {chaff}";
        }

        /// <summary>
        /// Not called inside this class; it resizes both panel roots to squares of RWRSize and
        /// RadarSize, and needs a RectTransform on each root.
        /// </summary>
        public void UpdateSize()
        { 
            RWRRoot.GetComponent<RectTransform>().sizeDelta = Vector2.one * RWRSize;
            RadarRoot.GetComponent<RectTransform>().sizeDelta = Vector2.one * RadarSize;
        }

        /// <summary>
        /// Returns a uniform scale that grows with distance and field of view, so a symbol keeps a
        /// steady on-screen size. For distance 1000, size 0.75 and FOV 60: 1000 × 0.75 / 100 × 60 /
        /// 45 = 10.
        /// </summary>
        private Vector3 GetScreenScale(float distanceToCamera, float desiredSize, float fov)
        {
            float fovScaleFactor = fov / 45f;
            float distanceScaleFactor = 100 / desiredSize;
            return Vector3.one / distanceScaleFactor * distanceToCamera * fovScaleFactor;
        }

        /// <summary>
        /// One scratch list shared by every drawing helper and every instance. Each helper clears
        /// it before filling, and nothing may rely on its contents across helper calls.
        /// </summary>
        static List<Vector2> workingPath = new();

        /// <summary>
        /// Called once per rendering camera. The HUD camera gets world-space symbols inside one
        /// Draw.Command; the instrument camera gets the RWR dial and radar panel, each opening its
        /// own commands.
        /// </summary>
        void DrawGameHud(ScriptableRenderContext context, Camera cam)
        {
            if (!IsPlayerValid || !GameHudRoot.activeSelf)
            {
                return;
            }

            if (!IsCockpitCameraActive)
            {
                return;
            }

            // Draw state is reset first because the Draw properties are global and would otherwise
            // carry over from other drawing code.
            if (cam == HUDCamera)
            {
                using (Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
                {
                    // Update game instrument
                    Draw.ResetAllDrawStates();
                    Draw.Thickness = 2.0f;
                    Draw.ThicknessSpace = ThicknessSpace.Pixels;
                    // Additive blending makes overlapping strokes add up, and drawing in black
                    // adds nothing, which the flashing and fading effects below use to hide
                    // shapes.
                    Draw.BlendMode = ShapesBlendMode.Additive;
                    Draw.ScaleMode = Shapes.ScaleMode.Coordinate;
                    Draw.ZTest = CompareFunction.Disabled;

                    // Draw the locked target
                    if (Player.Radar.LockedTarget != null) 
                    {
                        Target lockedTarget  = Player.Radar.LockedTarget;
                        // For the locked target, an important enemy gets EnemyRadarTrackColor, any
                        // other enemy BaseColor, and a same-coalition target the friendly colour.
                        Color color = lockedTarget.Coalition != Player.Target.Coalition ? (lockedTarget.IsImportant ? EnemyRadarTrackColor : BaseColor) : FriendlyRadarTrackColor;


                        Vector3 targetPosition = Player.Radar.LockedTarget.Position;
                        if(Target.IsAirTarget(lockedTarget.TargetType))
                        {
                            // Under additive blending each repeated call adds its colour again, so
                            // the locked symbol comes out brighter than a single pass.
                            DrawTargetBox(cam, targetPosition, color, 0.75f);
                            DrawTargetBox(cam, targetPosition, color, 0.75f);
                            DrawTargetBox(cam, targetPosition, color, 0.75f);
                            DrawTargetBox(cam, targetPosition, color, 0.75f);
                            DrawTargetBox(cam, targetPosition, color, 0.75f);
                        }
                        else if(Target.IsAntiAir(lockedTarget.TargetType))
                        {
                            if (lockedTarget.TargetType == TargetType.AAA)
                            {
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                            }
                            else if (lockedTarget.TargetType == TargetType.SAM)
                            {
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                                DrawTargetAntiAirGun(cam, targetPosition, color, 0.75f);
                            }
                            else
                            {
                                DrawTargetHex(cam, targetPosition, color, 0.75f);
                                DrawTargetHex(cam, targetPosition, color, 0.75f);
                                DrawTargetHex(cam, targetPosition, color, 0.75f);
                                DrawTargetHex(cam, targetPosition, color, 0.75f);
                                DrawTargetHex(cam, targetPosition, color, 0.75f);
                            }
                        }
                        else
                        {
                            DrawTargetHex(cam, targetPosition, color, 0.75f);
                            DrawTargetHex(cam, targetPosition, color, 0.75f);
                            DrawTargetHex(cam, targetPosition, color, 0.75f);
                            DrawTargetHex(cam, targetPosition, color, 0.75f);
                            DrawTargetHex(cam, targetPosition, color, 0.75f);
                        }

                    }

                    // Locked tracks are skipped here because the locked target was already drawn
                    // above.
                    foreach (GameRadarTrack track in RadarTracks)
                    {
                        
                        if (track.IsLocked)
                        {
                            continue;
                        }

                        // Selection sets emphasis: the next selectable track is drawn at 0.75 and
                        // full alpha, other selectable tracks at 0.75 and half alpha, and the rest
                        // at 0.375.
                        if (track.TrackType == GameRadarTrackType.Aircraft)
                        {
                            Color color = track.IsEnemy ? BaseColor : FriendlyRadarTrackColor;
                            float size = 1.0f;

                            if (track.IsNextSelectable)
                            {
                                size = 0.75f;
                                color.a = 1;
                            }
                            else if (track.IsSelectable)
                            {
                                size = 0.75f;
                                color.a = 0.5f;
                            }
                            else
                            {
                                size = 0.375f;
                                color.a = 0.5f;
                            }

                            DrawTargetBox(cam, track.Position, color, size);
                        }
                        else
                        {
                            // Ground and air-defence tracks also use the importance colour, and
                            // unselectable ones fade further to 0.25 alpha than aircraft do.
                            Color color = track.IsEnemy ? (track.IsImportant ? EnemyRadarTrackColor : BaseColor) : FriendlyRadarTrackColor;
                            float size = 1.0f;

                            if (track.IsNextSelectable)
                            {
                                size = 0.75f;
                                color.a = 1;
                            }
                            else if (track.IsSelectable)
                            {
                                size = 0.75f;
                                color.a = 0.5f;
                            }
                            else
                            {
                                size = 0.375f;
                                color.a = 0.25f;
                            }


                            if (track.TrackType == GameRadarTrackType.AntiAirGun)
                            {
                                DrawTargetAntiAirGun(cam, track.Position, color, size);
                            }
                            else if (track.TrackType == GameRadarTrackType.AntiAirMissile)
                            {
                                DrawTargetAntiAirGun(cam, track.Position, color, size);
                            }
                            else
                            {
                                DrawTargetHex(cam, track.Position, color, size);
                            }
                        }
                    }

                    foreach (GameRadarTrack track in RWRTracks)
                    {

                        if (track.IsLocked)
                        {
                            // Sin(Time × 30) is above 0.5 for one third of each cycle of about
                            // 0.21 s, so the brackets show red a third of the time and are black,
                            // adding nothing, otherwise.
                            Color flashingColor = Mathf.Sin(Time.time * 30) > 0.5f ? RWRLockedColor : Color.black;
                            DrawOutlineBox(cam, track.Position, flashingColor, 1f);
                        }
                    }

                    // Update Seeker
                    bool showSeeker = false;
                    // The diamond appears only for an infrared-guided active weapon, matching the
                    // condition LateUpdate uses to aim the seeker point.
                    if (ActiveWeapon != null)
                    {
                        showSeeker = ActiveWeapon.SeekerSignature == GuidanceType.Infrared;
                    }

                    if (showSeeker)
                    {
                        var distanceToCamera = Vector3.Distance(cam.transform.position, seekerWorldPosition);
                        // The diamond faces the camera at the smoothed seeker point, and its size
                        // is rescaled by distance to stay constant on screen.
                        Draw.Matrix = Matrix4x4.TRS(
                            seekerWorldPosition,
                            cam.transform.rotation,
                            GetScreenScale(distanceToCamera, 1, cam.fieldOfView)
                        );

                        workingPath.Clear();
                        workingPath.Add(Vector2.up);
                        workingPath.Add(Vector2.right);
                        workingPath.Add(Vector2.down);
                        workingPath.Add(Vector2.left);

                        DrawLinePath(workingPath, BaseColor, 1f);
                    }

                    // Draw the center view indicator.
                    Draw.Matrix = CenterView.localToWorldMatrix;
                   
                    // Fade center view in as you look forward
                    var angle = Vector3.Angle(cam.transform.forward, Player.transform.forward);
                    // Maps the angle between the view and the aircraft nose from 10 to 15 degrees
                    // onto 0 to 1. Looking within 10 degrees of the nose gives black, which adds
                    // nothing under additive blending, and at 15 degrees or more it reaches full
                    // BaseColor.
                    var t = Maths.Remap(10.0f, 15.0f, 0.0f, 1.0f, angle);

                    var centerColor = Color.Lerp(Color.black, BaseColor, t);
                    Draw.Line(new Vector3(-5, 0, 0), new Vector3(5, 0, 0), 1f, centerColor);
                    Draw.Line(new Vector3(0, 5, 0), new Vector3(0, -5, 0), 1f, centerColor);
                }
            }

            // This branch sets global state without opening a command; DrawGameRWR and
            // DrawGameRadar each open their own Draw.Command.
            if (cam == GameInstrumentCamera)
            {
                Draw.ResetAllDrawStates();
                Draw.ZTest = CompareFunction.Disabled;
                Draw.ThicknessSpace = ThicknessSpace.Pixels;
                Draw.ScaleMode = Shapes.ScaleMode.Coordinate;

                Draw.Color = BaseColor;
                Draw.BlendMode = ShapesBlendMode.Additive;
                DrawGameRWR(cam);
                DrawGameRadar(cam);
            }
        }


        /// <summary>
        /// Draws four corner brackets of a square from -1 to 1 with legs 0.3 long, using open paths
        /// so the corners are not joined.
        /// </summary>
        void DrawOutlineBox(Camera cam, Vector3 targetPosition, Color color, float size)
        {
            if (!IsPlayerValid)
            {
                return;
            }

            float distance = Vector3.Distance(cam.transform.position, targetPosition);

            // The world position, camera rotation and screen scale all go into Draw.Matrix, so the
            // corner points below are unit-square coordinates.
            Draw.Matrix = Matrix4x4.TRS(targetPosition, cam.transform.rotation, GetScreenScale(distance, size, cam.fieldOfView));

            // Corner L
            workingPath.Clear();
            workingPath.Add(new Vector2(-1, 0.7f));
            workingPath.Add(new Vector2(-1, 1));
            workingPath.Add(new Vector2(-0.7f, 1));
            DrawLinePathOpen(workingPath, color, 1f);
            // Corner |-
            workingPath.Clear();
            workingPath.Add(new Vector2(1, 0.7f));
            workingPath.Add(new Vector2(1, 1));
            workingPath.Add(new Vector2(0.7f, 1));
            DrawLinePathOpen(workingPath, color, 1f);
            // Corner |_
            workingPath.Clear();
            workingPath.Add(new Vector2(1, -0.7f));
            workingPath.Add(new Vector2(1, -1));
            workingPath.Add(new Vector2(0.7f, -1));
            DrawLinePathOpen(workingPath, color, 1f);
            // Corner |_
            workingPath.Clear();
            workingPath.Add(new Vector2(-1, -0.7f));
            workingPath.Add(new Vector2(-1, -1));
            workingPath.Add(new Vector2(-0.7f, -1));
            DrawLinePathOpen(workingPath, color, 1f);
        }

        /// <summary>
        /// Draws a closed five-point outline: a box bottom from -1 to 1 with a roof peak at 0.5
        /// above centre.
        /// </summary>
        void DrawTargetAntiAirGun(Camera cam, Vector3 targetPosition, Color color, float size)
        {
            if (!IsPlayerValid)
            {
                return;
            }

            float distance = Vector3.Distance(cam.transform.position, targetPosition);

            Draw.Matrix = Matrix4x4.TRS(targetPosition, cam.transform.rotation, GetScreenScale(distance, size, cam.fieldOfView));

            // Flying V Arrow
            workingPath.Clear();
            workingPath.Add(new Vector2(-1, 0.0f));
            workingPath.Add(new Vector2(-1, -1));
            workingPath.Add(new Vector2(1, -1));
            workingPath.Add(new Vector2(1, 0.0f));
            workingPath.Add(new Vector2(0, 0.5f));
            DrawLinePath(workingPath, color, 1f);
        }

        /// <summary>
        /// The six points sit on a unit circle at 60 degree steps, with 0.86 standing in for sin
        /// 60°.
        /// </summary>
        void DrawTargetHex(Camera cam, Vector3 targetPosition, Color color, float size)
        {
            if (!IsPlayerValid)
            {
                return;
            }

            float distance = Vector3.Distance(cam.transform.position, targetPosition);

            Draw.Matrix = Matrix4x4.TRS(targetPosition, cam.transform.rotation, GetScreenScale(distance, size, cam.fieldOfView));

            // Hexagon        
            workingPath.Clear();
            workingPath.Add(new Vector2(0.5f, 0.86f));
            workingPath.Add(new Vector2(1, 0.0f));
            workingPath.Add(new Vector2(0.5f, -0.86f));
            workingPath.Add(new Vector2(-0.5f, -0.86f));
            workingPath.Add(new Vector2(-1, 0.0f));
            workingPath.Add(new Vector2(-0.5f, 0.86f));
            DrawLinePath(workingPath, color, 1f);
        }

        /// <summary>
        /// Draws a unit square; the path is built before the matrix is set, which is fine because
        /// the points are local and only Draw.Matrix moves them.
        /// </summary>
        void DrawTargetBox(Camera cam, Vector3 targetPosition, Color color, float size)
        {
            if (!IsPlayerValid)
            {
                return;
            }

            workingPath.Clear();
            workingPath.Add(new Vector2(-1, 1));
            workingPath.Add(new Vector2(1, 1));
            workingPath.Add(new Vector2(1, -1));
            workingPath.Add(new Vector2(-1, -1));

            float distance = Vector3.Distance(cam.transform.position, targetPosition);

            Draw.Matrix = Matrix4x4.TRS(targetPosition, cam.transform.rotation, GetScreenScale(distance, size, cam.fieldOfView));

            DrawLinePath(workingPath, color, 1f);
        }

        /// <summary>
        /// Draws the square radar panel in RadarShapes space. The first command draws the border
        /// and range ticks; the second draws range lines and track icons with the player's own
        /// position at the bottom edge.
        /// </summary>
        void DrawGameRadar(Camera cam)
        {
            Draw.Matrix = RadarShapes.localToWorldMatrix;

            // Half of RadarSize; the panel spans -radius to +radius on both axes.
            float radarNormalizedRadius = RadarSize * 0.5f;
            using (Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
            {
                // Draw Border
                Draw.Color = BaseColor;
                Draw.BlendMode = ShapesBlendMode.Additive;
                Draw.Thickness = 1.5f;

                workingPath.Clear();
                workingPath.Add(new Vector2(-radarNormalizedRadius, -radarNormalizedRadius));
                workingPath.Add(new Vector2(-radarNormalizedRadius, radarNormalizedRadius));
                workingPath.Add(new Vector2(radarNormalizedRadius, radarNormalizedRadius));
                workingPath.Add(new Vector2(radarNormalizedRadius, -radarNormalizedRadius));

                DrawLinePath(workingPath, BaseColor, 1f);

                // Draw Tickmarks for Range
                Draw.Thickness = 0.5f;
                // Six ticks per side, one sixth of the panel apart, starting at the negative edge.
                // With RadarSize 200 they sit at -100, -66.7, -33.3, 0, 33.3 and 66.7, inset
                // between 0.9 and 0.95 of the radius.
                for (int i = 0; i < 6; i++)
                {
                    float offset = RadarSize / 6f;
                    Draw.Line(new Vector2(offset * i - radarNormalizedRadius, radarNormalizedRadius * 0.95f), new Vector2(offset * i - radarNormalizedRadius, radarNormalizedRadius * 0.9f));
                    Draw.Line(new Vector2(offset * i - radarNormalizedRadius, -radarNormalizedRadius * 0.95f), new Vector2(offset * i - radarNormalizedRadius, -radarNormalizedRadius * 0.9f));

                    Draw.Line(new Vector2(-radarNormalizedRadius * 0.95f, offset * i - radarNormalizedRadius), new Vector2(-radarNormalizedRadius * 0.9f, offset * i - radarNormalizedRadius));
                    Draw.Line(new Vector2(radarNormalizedRadius * 0.95f, offset * i - radarNormalizedRadius), new Vector2(radarNormalizedRadius * 0.9f, offset * i - radarNormalizedRadius));
                }
            }

            if (!IsPlayerValid)
            {
                return;
            }

            Draw.Color = BaseColor;
            Draw.BlendMode = ShapesBlendMode.Additive;
            Draw.ThicknessSpace = ThicknessSpace.Pixels;

            // Shifts every track down by half the panel, so a track with local y 0 lands on the
            // bottom edge.
            var pivotOffset = Vector3.down * radarNormalizedRadius * 1.0f;
            using (Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
            {
                // Range Goals
                var effectiveRangeLimit = Maths.Remap(0, 1, -radarNormalizedRadius, radarNormalizedRadius, Player.Radar.Data.EffectiveRange / RadarRangeMeters);
                // The radar's effective range as a fraction of the current scale is mapped from
                // bottom edge to top edge; a fraction of 0.5 gives the centre line. The dashed
                // line is drawn only when the range falls short of the scale's top.
                if (effectiveRangeLimit < radarNormalizedRadius)
                {
                    var dashStyle = DashStyle.FixedDashCount(DashType.Basic, 6, 0.5f);
                    using (Draw.DashedScope(dashStyle))
                    {
                        Draw.Line(new Vector3(-radarNormalizedRadius, effectiveRangeLimit), new Vector3(radarNormalizedRadius, effectiveRangeLimit), 0.5f);
                    }
                }

                // Same mapping for the maximum range, drawn as a solid line.
                var maxRangeLimit = Maths.Remap(0, 1, -radarNormalizedRadius, radarNormalizedRadius, Player.Radar.Data.MaxRange / RadarRangeMeters);
                if (maxRangeLimit < radarNormalizedRadius)
                {
                    Draw.Line(new Vector3(-radarNormalizedRadius, maxRangeLimit), new Vector3(radarNormalizedRadius, maxRangeLimit), 0.5f);
                }

                // Set before the icons because the last thickness set above was the 0.5 for tick
                // marks.
                Draw.Thickness = 1;
                // Target Icons
                foreach (var track in RadarTracks)
                {
                    // When the allies setting is None, only enemy tracks appear; any other value
                    // shows all tracks.
                    if(GameSettings.Gameplay.ShowAlliesOnRadar == GameSetting_Allies.None && !track.IsEnemy)
                    {
                        continue;
                    }

                    Color color = track.IsFriendly ? FriendlyRadarTrackColor : EnemyRadarTrackColor;

                    // Each axis is clamped separately, so contacts beyond the scale stick to the
                    // panel border instead of leaving it.
                    Vector3 position = track.LocalScreenPosition + pivotOffset;
                    position.x = Mathf.Clamp(position.x, -radarNormalizedRadius, radarNormalizedRadius);
                    position.y = Mathf.Clamp(position.y, -radarNormalizedRadius, radarNormalizedRadius);


                    switch(track.TrackType)
                    {
                        case GameRadarTrackType.Aircraft:
                            // On the radar panel a locked track is expanded, filled and ringed in
                            // one go, and all other tracks are drawn as plain small outlines.
                            DrawAircraftIcon(position, GameSettings.Gameplay.RadarIconScale, track.Heading, color, track.IsLocked, track.IsLocked, track.IsLocked);
                            break;
                        case GameRadarTrackType.AntiAirGun:
                        case GameRadarTrackType.AntiAirMissile:
                            DrawAntiAirIcon(position, GameSettings.Gameplay.RadarIconScale, color, track.IsLocked, track.IsLocked, track.IsLocked);
                            break;
                        case GameRadarTrackType.Vehicle:
                            DrawVehicleIcon(position, GameSettings.Gameplay.RadarIconScale, color, track.IsLocked, track.IsLocked, track.IsLocked);
                            break;
                    }

                    if (track.IsLocked)
                    {
                        // Crosshair lines through the locked track span the full panel in a colour
                        // halfway between BaseColor and white.
                        Color tickmarkColor = Color.Lerp(BaseColor, Color.white, 0.5f);
                        Draw.Line(new Vector2(position.x, radarNormalizedRadius), new Vector2(position.x, -radarNormalizedRadius), 0.5f, tickmarkColor);
                        Draw.Line(new Vector2(-radarNormalizedRadius, position.y), new Vector2(radarNormalizedRadius, position.y), 0.5f, tickmarkColor);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current path points into a new PolygonPath; callers dispose it with using.
        /// </summary>
        private PolygonPath ToPolygonPath(List<Vector2> path)
        {
            var polygonPath = new PolygonPath();
            polygonPath.AddPoints(path);

            return polygonPath;
        }

        /// <summary>
        /// Draws a triangle pointing up with a stem, rotated by heading about the screen axis.
        /// PushMatrix and PopMatrix layer the icon's own transform on top of the panel matrix and
        /// restore it for the next icon.
        /// </summary>
        private void DrawAircraftIcon(Vector3 position, float scale, float heading, Color color, bool isExpanded, bool isFilled, bool hasRing, bool isFlashing = false)
        {
            var matrix = Matrix4x4.TRS(position, Quaternion.AngleAxis(heading, Vector3.forward), new Vector3(scale, scale, 1));
            Draw.PushMatrix();
            Draw.ApplyMatrix(matrix);
            {
                // Expanded icons are 12 units, others 9, before the settings scale is applied.
                var size = isExpanded ? 12 : 9;

                if(isFlashing)
                {
                    // Uses the same one-third duty cycle as the HUD lock brackets, switching
                    // between full colour and black.
                    float t = Mathf.Sin(Time.time * 30) > 0.5f ? 1.0f : 0.0f;
                    color = Color.Lerp(color, Color.black, t);
                }
                // Outline
                workingPath.Clear();
                // The closed path ends at the stem tip, so the wrap-around segment runs back down
                // the stem to the nose.
                workingPath.Add(new Vector2(0, size));
                workingPath.Add(new Vector2(-size, -size));
                workingPath.Add(new Vector2(size, -size));
                workingPath.Add(new Vector2(0, size));
                workingPath.Add(new Vector2(0, size * 2));
                DrawLinePath(workingPath, color, 1);

                // Filled
                if (isFilled)
                {
                    // The fill polygon repeats its first point at the end and uses the convex-only
                    // triangulation, which fits a triangle.
                    using (var polygonPath = new PolygonPath())
                    {
                        polygonPath.AddPoint(new Vector2(0, size));
                        polygonPath.AddPoint(new Vector2(-size, -size));
                        polygonPath.AddPoint(new Vector2(size, -size));
                        polygonPath.AddPoint(new Vector2(0, size));

                        Draw.Polygon(polygonPath, PolygonTriangulation.FastConvexOnly, color);
                    }
                }

                // Ring
                if (hasRing)
                {
                    Draw.Ring(Vector3.zero, 16, 1, color);
                }
            }
            Draw.PopMatrix();
        }

        /// <summary>
        /// Vehicle icons are not rotated by heading; they are squares of 6 or 4 units.
        /// </summary>
        private void DrawVehicleIcon(Vector3 position, float scale, Color color, bool isExpanded, bool isFilled, bool hasRing)
        {
            var matrix = Matrix4x4.TRS(position, Quaternion.identity, new Vector3(scale, scale, 1));
            Draw.PushMatrix();
            Draw.ApplyMatrix(matrix);
            {
                var size = isExpanded ? 6 : 4;

                // The outline is darkened halfway toward black, so the fill stands out against it.
                Color outlineColor = Color.Lerp(color, Color.black, 0.5f);

                // Outline
                workingPath.Clear();
                workingPath.Add(new Vector2(-size, -size));
                workingPath.Add(new Vector2(-size, size));
                workingPath.Add(new Vector2(size, size));
                workingPath.Add(new Vector2(size, -size));
                DrawLinePath(workingPath, outlineColor, 1);

                // Filled
                if(isFilled)
                {
                    // The fill reuses the outline's points still in workingPath, so no other
                    // helper may touch the list between these two steps.
                    using(var polygonPath = ToPolygonPath(workingPath))
                    {
                        Draw.Polygon(polygonPath, PolygonTriangulation.FastConvexOnly, color);
                    }
                }

                // Ring
                if (hasRing)
                {
                    Draw.Ring(Vector3.zero, 9, 1, color);
                }
            }
            Draw.PopMatrix();
        }

        /// <summary>
        /// Draws a six-sided shape, 1.2 × size wide and size tall, with the same outline-then-fill
        /// reuse of workingPath as the vehicle icon.
        /// </summary>
        private void DrawAntiAirIcon(Vector3 position, float scale, Color color, bool isExpanded, bool isFilled, bool hasRing, bool isFlashing = false)
        {
            var matrix = Matrix4x4.TRS(position, Quaternion.identity, new Vector3(scale, scale, 1));
            Draw.PushMatrix();
            Draw.ApplyMatrix(matrix);
            {
                var size = isExpanded ? 12 : 9;
                // When flashing, the whole icon turns black a third of the time, which makes it
                // vanish under additive blending.
                color = isFlashing && Mathf.Sin(Time.time * 30) > 0.5f ? Color.black : color;

                // Outline
                workingPath.Clear();
                workingPath.Add(new Vector2(-size * 1.2f, 0));
                workingPath.Add(new Vector2(-size * 0.6f, size));
                workingPath.Add(new Vector2(size * 0.6f, size));
                workingPath.Add(new Vector2(size * 1.2f, 0));
                workingPath.Add(new Vector2(size * 0.6f, -size));
                workingPath.Add(new Vector2(-size * 0.6f, -size));
                DrawLinePath(workingPath, color, 1);

                // Filled
                if (isFilled)
                {
                    using (var polygonPath = ToPolygonPath(workingPath))
                    {
                        Draw.Polygon(polygonPath, PolygonTriangulation.FastConvexOnly, color);
                    }
                }

                // Ring
                if (hasRing)
                {
                    Draw.Ring(Vector3.zero, 15, 1, color);
                }
            }
            Draw.PopMatrix();
        }

        /// <summary>
        /// Draws a closed loop: the modulo joins the last point back to the first. A list with one
        /// point draws a zero-length line.
        /// </summary>
        private void DrawLinePath(List<Vector2> path, Color color, float scale)
        {
            for (int i = 0; i < path.Count; i++)
            {
                Draw.Line(path[i] * scale, path[(i + 1) % path.Count] * scale, color);
            }
        }

        private void DrawLinePathOpen(List<Vector2> path, Color color, float scale)
        {
            // Stops one segment early, so the modulo never wraps and the shape stays open.
            for (int i = 0; i < path.Count - 1; i++)
            {
                Draw.Line(path[i] * scale, path[(i + 1) % path.Count] * scale, color);
            }
        }

        /// <summary>
        /// Draws the RWR dial in RWRShapes space: an outer ring, two thin inner rings, axis lines
        /// and one icon per shown threat.
        /// </summary>
        void DrawGameRWR(Camera cam)
        {
            float rwrNormalizedRadius = RWRSize * 0.5f;
            Draw.Matrix = RWRShapes.localToWorldMatrix;
            Draw.Color = BaseColor;
            Draw.BlendMode = ShapesBlendMode.Additive;
            using (Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
            {
                // With RWRSize 200 the radius is 100, so the rings sit at 100, 62.5 and 25, and
                // the axis lines run from 25 to 100.
                Draw.Ring(Vector3.zero, rwrNormalizedRadius, 2);
                Draw.Ring(Vector3.zero, rwrNormalizedRadius * 0.625f, 0.1f);
                Draw.Ring(Vector3.zero, rwrNormalizedRadius * 0.25f, 0.1f);
                Draw.Thickness = 0.25f;
                Draw.Line(Vector3.left * rwrNormalizedRadius, Vector3.left * rwrNormalizedRadius * 0.25f);
                Draw.Line(Vector3.right * rwrNormalizedRadius, Vector3.right * rwrNormalizedRadius * 0.25f);
                Draw.Line(Vector3.up * rwrNormalizedRadius, Vector3.up * rwrNormalizedRadius * 0.25f);
                Draw.Line(Vector3.down * rwrNormalizedRadius, Vector3.down * rwrNormalizedRadius * 0.25f);

                foreach(var track in RWRTracks)
                {
                    // Uses its own allies setting, separate from the radar's, with the same rule:
                    // None hides every non-enemy track.
                    if (GameSettings.Gameplay.ShowAlliesTWD == GameSetting_Allies.None && !track.IsEnemy)
                    {
                        continue;
                    }

                    // Tracks that are not enemies keep the friendly colour; for enemies, locked
                    // wins over tracking, which wins over plain detection.
                    Color color = FriendlyRadarTrackColor;
                    if (track.IsEnemy)
                    {
                        if(track.IsLocked)
                        {
                            color = RWRLockedColor;
                        }
                        else if(track.IsTracking)
                        {
                            color = RWRTrackingColor;
                        }
                        else
                        {
                            color = EnemyRadarTrackColor;
                        }
                    }

                    // The magnitude clamp pins out-of-range threats to the outer ring along their
                    // bearing.
                    Vector3 position = Vector3.ClampMagnitude( track.LocalScreenPosition, rwrNormalizedRadius);

                    switch(track.TrackType)
                    {
                        case GameRadarTrackType.Aircraft:
                            // On the RWR, icons are filled while a threat tracks or locks the
                            // player, expanded and flashing only when locked, and never ringed.
                            DrawAircraftIcon(position, GameSettings.Gameplay.TwdIconScale, track.Heading, color, track.IsLocked, track.IsLocked || track.IsTracking, false, track.IsLocked);
                            break;
                        case GameRadarTrackType.AntiAirGun:
                        case GameRadarTrackType.AntiAirMissile:
                            DrawAntiAirIcon(position, GameSettings.Gameplay.TwdIconScale, color, track.IsLocked, track.IsLocked || track.IsTracking, false, track.IsLocked);
                            break;
                        case GameRadarTrackType.Vehicle:
                            DrawVehicleIcon(position, GameSettings.Gameplay.TwdIconScale, color, track.IsLocked, track.IsLocked || track.IsTracking, false);
                            break;
                    }
                }
            }
        }
    }
}

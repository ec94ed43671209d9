/*
 * Draws the map marker for one strategic target: three discs tinted by the faction, a capture arc
 * that follows strength, name and info labels, and lines to each arena-active linked target.
 * Update reads the target each frame, recolours the discs and rebuilds the label text when name,
 * strength or disabled state change. DrawShapes uses the Shapes immediate-mode API for the link
 * lines and turns the name label toward the camera. Colours are scaled toward black by a factor
 * from the camera's height difference to the target, and the labels fade in with distance.
 */
using Falcon.Scenery;
using Falcon.Utilities;
using Falcon.Vehicles;
using Shapes;
using System.Text;
using TMPro;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    public class StrategicTarget2Visual : ImmediateModeShapeDrawer
    {
        [Space]
        public float TextSize = 1;

        [Header("References")]
        [SerializeField] private StrategicTarget2 Target;

        [Header("Visuals")]
        [SerializeField] private Disc CaptureArc;
        [SerializeField] private Disc CaptureFill;
        [SerializeField] private Disc OutlineDisc;

        [SerializeField] private TextMeshPro NameText;
        [SerializeField] private TextMeshPro InfoText;

        /// <summary>
        /// Last values seen by Update, used to skip rebuilding the labels when nothing shown has
        /// changed.
        /// </summary>
        private float lastStrengthNormalized;
        private bool isDisabled;

        private Color factionColor = Color.white;

        private StringBuilder builder = new StringBuilder();

        private void Start()
        {
            if (Target != null)
                SetNewTarget(Target);
        }

        private void Update()
        {
            if (Target == null)
                return;

            // Visibility follows IsTargetArenaActive every frame, so inactive targets hide their
            // discs and labels.
            ShowVisuals(Target.IsTargetArenaActive);

            if (!Target.IsTargetArenaActive)
                return;

            factionColor = Target.Faction != null ? Target.Faction.Color : Color.white;
            var cameraFade = Camera.main != null ? GetTransparencyFromCameraHeight(Camera.main.transform.position.y) : 1;
            CaptureFill.Color = GetCameraFadedColor(cameraFade, Color.Lerp(Color.black, factionColor, 0.1f));
            CaptureArc.Color = GetCameraFadedColor(cameraFade, Color.Lerp(Color.black, factionColor, 0.3f));
            OutlineDisc.Color = GetCameraFadedColor(cameraFade, factionColor);
            // The arc sweeps in proportion to strength: 0.5 normalized strength gives PI radians,
            // a half circle.
            CaptureArc.AngRadiansEnd = Mathf.Lerp(0, Mathf.PI * 2, Target.StrengthNormalized);

            // Update texts only when they will actually change
            if (NameText.text != Target.DisplayName ||
                lastStrengthNormalized != Target.StrengthNormalized ||
                isDisabled != Target.IsTargetDestroyed)
            {
                // lastStrengthNormalized holds normalized strength, but UpdateName receives the captured
                // percentage, e.g. strength 0.25 gives 75.
                UpdateName(Target.DisplayName, Target.IsTargetDestroyed, Target.GetCriticalTargetHPNormalized(), Target.IsBeingCaptured, (1 - Target.StrengthNormalized) * 100, IsTargetFriendlyToPlayerInArena());
                // UpdateInfo runs only inside this check, so the supply and build progress text
                // refresh when name, strength or disabled state change.
                UpdateInfo();
            }
            lastStrengthNormalized = Target.StrengthNormalized;
            isDisabled = Target.IsTargetDestroyed;
        }

        /// <summary>
        /// Called by StrategicTarget2.Awake right after instantiation, and from Start if a target
        /// is already assigned; disc radii are copied once here.
        /// </summary>
        public void SetNewTarget(StrategicTarget2 target)
        {
            this.Target = target;
            CaptureArc.Radius = target.Radius;
            CaptureFill.Radius = target.Radius;
            OutlineDisc.Radius = target.Radius;
        }

        public void ShowVisuals(bool show)
        {
            CaptureArc.enabled = show;
            CaptureFill.enabled = show;
            OutlineDisc.enabled = show;
            NameText.enabled = show;
            InfoText.enabled = show;
        }

        public void UpdateName(string displayName, bool isDisabled, float hpNormalized, bool isBeingCaptured, float capturePercent, bool isOwnSide)
        {
            builder.Clear();

            builder.AppendLine(displayName);

            // isOwnSide picks the wording: on the player's own target, the capture is shown as an
            // enemy capture.
            if (isBeingCaptured)
            {
                if (isOwnSide)
                    builder.AppendFormat($"Enemy Capturing {capturePercent:00.}%\n");
                else
                    builder.AppendFormat($"Capturing {capturePercent:00.}%\n");
            }

            // A disabled target shows Disabled instead of damage; otherwise damage is the HP loss
            // as a whole percent. For example, 0.37 HP gives 63%, and the 00. format pads 5 to 05.
            if (isDisabled)
                builder.AppendLine("<color=grey>Disabled</color>");
            else if (hpNormalized < 1)
                builder.AppendFormat($"<color=grey>{Mathf.Clamp(Mathf.FloorToInt((1 - hpNormalized) * 100), 0, 100):00.}% Damaged</color>");

            NameText.text = builder.ToString();
        }

        public void UpdateInfo()
        {
            builder.Clear();

            // The supply line is shown only when the target has a positive maximum.
            if (Target.SupplyMax > 0)
                builder.AppendLine($"Supply: {Target.Supply}/{Target.Data.MaxSupply}");

            foreach (var spawner in Target.Groups)
            {
                // Only spawners whose faction matches the owner are listed; each line shows active
                // over maximum groups and, while building, progress as a percent.
                if (spawner.GetIsCorrectFaction())
                {
                    builder.Append($"{spawner.Data.VehicleType} x{spawner.Data.GroupSize}: {spawner.GetActiveGroupCount()} / {spawner.Data.GroupCount} ");

                    if (!spawner.IsProductionAllowed)
                    {
                        builder.Append("(Paused)");
                    }
                    else if (spawner.GetIsProductionActive())
                    {
                        builder.Append($"(Building: {spawner.GetProductionProgress() * 100:00.}%)");
                    }
                    builder.Append("\n");
                }
            }

            InfoText.text = builder.ToString();
        }

        public override void DrawShapes(Camera cam)
        {
            base.DrawShapes(cam);

            if (Target == null)
                return;

            if (!Target.IsTargetArenaActive)
                return;

            TransformTextForCamera(cam);

            using (Draw.Command(cam))
            {
                var cameraFade = GetTransparencyFromCameraHeight(cam.transform.position.y);
                Color color = GetCameraFadedColor(cameraFade, factionColor);

                Draw.ResetAllDrawStates();
                // Additive blending means colours faded to black add nothing, so links vanish as
                // the fade factor reaches 0.
                Draw.BlendMode = ShapesBlendMode.Additive;
                Draw.LineGeometry = LineGeometry.Billboard;
                Draw.Thickness = 2.0f;
                Draw.ThicknessSpace = ThicknessSpace.Pixels;
                Draw.Color = color;
                Draw.ZOffsetFactor = -1.0f;

                foreach (var link in Target.Links)
                {
                    if (link.IsTargetArenaActive)
                    {
                        var linkDirection = (link.transform.position - transform.position).normalized;
                        var distance = Vector3.Distance(link.transform.position, transform.position);
                        Vector3 perimeterStart = transform.position + linkDirection * Target.Radius;
                        // A friendly link is a line from this target's edge to the midpoint
                        // between the two targets.
                        if (link.Coalition == Target.Coalition) // friendly link
                        {
                            Vector3 halfWay = transform.position + linkDirection * (distance / 2f);
                            Draw.Line(perimeterStart, halfWay);
                            Debug.DrawLine(perimeterStart, perimeterStart + Vector3.up * 1000);
                            Debug.DrawLine(halfWay, halfWay + Vector3.up * 1000);
                        }
                        else // enemy target
                        {
                            // Toward an enemy, the line stops 500 units short of the midpoint,
                            // where a triangle fills the gap: LookRotation makes local +Z point at
                            // the linked target, so the tip sits on the midpoint and the 300-wide
                            // base lies 500 back toward this target.
                            Vector3 toHalfWayPoint = transform.position + linkDirection * ((distance / 2f) - 500);
                            Draw.Line(perimeterStart, toHalfWayPoint);

                            Vector3 halfway = transform.position + linkDirection * (distance / 2f);
                            Draw.PushMatrix();
                            Draw.Matrix = Matrix4x4.TRS(halfway, Quaternion.LookRotation(linkDirection, Vector3.up), Vector3.one);
                            Draw.Line(new Vector3(0, 0, 0), new Vector3(150, 0, -500));
                            Draw.Line(new Vector3(150, 0, -500), new Vector3(-150, 0, -500));
                            Draw.Line(new Vector3(-150, 0, -500), new Vector3(0, 0, 0));
                            Draw.PopMatrix();

                            Debug.DrawLine(perimeterStart, perimeterStart + Vector3.up * 1000);
                            Debug.DrawLine(toHalfWayPoint, toHalfWayPoint + Vector3.up * 1000);
                        }
                    }
                }
            }
        }

        private float GetTransparencyFromCameraHeight(float cameraHeight)
        {
            var verticalDistance = Mathf.Abs(transform.position.y - cameraHeight);

            // The result is the fade factor passed to GetCameraFadedColor, where 0 gives black and
            // 1 gives the full colour.
            return Maths.Remap(150.0f, 300.0f, 0.0f, 1.0f, verticalDistance);
        }

        private Color GetCameraFadedColor(float cameraFade, Color color)
        {
            return Color.Lerp(Color.black, color, cameraFade);
        }

        private bool IsTargetFriendlyToPlayerInArena()
        {
            // Outside a running arena, the target is treated as the player's own side.
            if (ArenaGame.Instance == null)
                return true;

            if (!ArenaGame.Instance.IsArenaRunning)
                return true;

            return ArenaGame.Instance.PlayerCoalition == Target.Coalition;
        }

        private void TransformTextForCamera(Camera cam)
        {
            var cameraToText = NameText.transform.position - cam.transform.position;
            var distanceFromCamera = cameraToText.magnitude;
            NameText.transform.rotation = Quaternion.LookRotation(cameraToText, Vector3.up);

            // Scale grows with distance, is clamped to 1–2, then follows field of view: 9000 units
            // with TextSize 1 gives 1.5, and a 30° view halves it to 0.75.
            float size = distanceFromCamera / 6000 * TextSize;
            size = Mathf.Clamp(size, 1f, 2f);
            size *= (cam.fieldOfView / 60f);
            NameText.transform.localScale = Vector3.one * size;

            // Labels are fully transparent within 1000 units, fully opaque beyond 3000, and half
            // faded at 2000.
            var opacity = Mathf.InverseLerp(1000f, 3000f, distanceFromCamera);
            NameText.color = Color.Lerp(factionColor * new Vector4(1, 1, 1, 0), factionColor, opacity);
            InfoText.color = NameText.color;
        }
    }
}

/*
 * Draws a marker for a vehicle group: icon objects chosen by target type, a name label and a
 * status label. While enabled, it hooks the render pipeline's per-camera callback, so before each
 * camera renders, the marker is rescaled by distance and field of view and turned to face along
 * that camera's view. Update keeps the marker 50 units above FollowTransform whenever one is set.
 * InitializeAll sets icon, colour and name and then the follow target; each setter can also be
 * called on its own later.
 */
using Falcon.Targeting;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Falcon.Vehicles
{
    public class VehicleGroupVisual : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro IconText = default;
        [SerializeField]
        private TextMeshPro StatusText = default;
        [SerializeField]
        private GameObject ArmorIcon = default;
        [SerializeField]
        private GameObject InfantryIcon = default;
        [SerializeField]
        private GameObject AirDefenseIcon = default;
        [SerializeField]
        private GameObject MissileIcon = default;
        [SerializeField]
        private GameObject GunIcon = default;
        [SerializeField]
        private GameObject CombinedIcon = default;
        [Tooltip("Automatically follow some transform.")]
        public Transform FollowTransform;

        private void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += BillboardToCamera;
        }
        /// <summary>
        /// Pairing the subscribe in OnEnable with this unsubscribe stops a disabled or destroyed
        /// marker from receiving render callbacks.
        /// </summary>
        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= BillboardToCamera;
        }
        private void Update()
        {
            if (FollowTransform != null)
            {
                UpdatePosition(FollowTransform.position);
            }
        }
        /// <summary>
        /// Runs once per camera per frame, so with several cameras the marker is resized for each
        /// one just before it draws.
        /// </summary>
        private void BillboardToCamera(ScriptableRenderContext ctx, Camera cam)
        {
            // Distance divided by 100 and clamped to 1..50: at 50 units the scale stays 1, at 1000
            // units it is 10; a 30 degree field of view then halves that to 5, and a 90 degree one
            // multiplies it by 1.5.
            var localScale = Mathf.Clamp(Vector3.Distance(cam.transform.position, this.transform.position) / 100, 1, 50);
            
            // Adjust base visibility
            localScale *= 1f;
            //some multiple
            var fovRatio = cam.fieldOfView / 60;
            localScale *= fovRatio;

            transform.localScale = Vector3.one * localScale;
            // LookRotation with the camera's forward points the marker the same way the camera
            // looks, with world up as its up direction, keeping it square to the view.
            transform.rotation = Quaternion.LookRotation(cam.transform.forward, Vector3.up);
        }
        /// <summary>
        /// Places the marker 50 units above the given point; Update calls this every frame while
        /// FollowTransform is set.
        /// </summary>
        public void UpdatePosition(Vector3 position)
        {
            transform.position = position + Vector3.up * 50;
        }
        public void InitializeAll(string name, string unitName, TargetType targetType, Color color, Transform followTarget)
        {
            SetIconType(targetType);
            SetColor(color);
            SetName(name, unitName);
            // Assigned last; the position is not changed here but on the next Update.
            FollowTransform = followTarget;
        }
        /// <summary>
        /// Armor shows ArmorIcon, Vehicle shows InfantryIcon, SAM shows AirDefenseIcon and
        /// MissileIcon, AAA shows AirDefenseIcon and GunIcon; any other type hides all five, and
        /// CombinedIcon is not touched.
        /// </summary>
        public void SetIconType(TargetType type)
        {
            ArmorIcon.SetActive(type == TargetType.Armor);
            InfantryIcon.SetActive(type == TargetType.Vehicle);
            AirDefenseIcon.SetActive(type == TargetType.SAM || type == TargetType.AAA);
            MissileIcon.SetActive(type == TargetType.SAM);
            GunIcon.SetActive(type == TargetType.AAA);
        }
        public void SetName(string name, string unitName)
        {
            // An empty name shows only unitName; otherwise the label reads, for example, "Alpha
            // (Tank)".
            IconText.text = name.Length == 0 ? unitName : name + " (" + unitName + ")";
        }
        public void SetStatus(string status, string option)
        {
            // Status goes on the first line and option on the second.
            StatusText.text = string.Format("{0}\n{1}", status, option);
        }
        public void SetColor(Color color)
        {
            // Passing true includes inactive children, so hidden icons are recoloured too and
            // match when SetIconType later shows them; both labels are recoloured as well if they
            // sit under this object.
            var shapeRenderers = GetComponentsInChildren<ShapeRenderer>(true);
            foreach (var shape in shapeRenderers)
            {
                shape.Color = color;
            }
            var textModels = GetComponentsInChildren<TextMeshPro>(true);
            foreach (var text in textModels)
            {
                text.color = color;
            }
        }
    }
}

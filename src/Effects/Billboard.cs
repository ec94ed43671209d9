/*
 * Turns this object to face each camera just before that camera renders, using the render
 * pipeline's per-camera callback while the component is enabled. It either points toward the
 * camera's position or copies the camera's view direction. Either direction can be flattened onto
 * the horizontal plane so the object only turns about world up. Nothing happens until Start has
 * found a child MeshRenderer, or while no camera sees that renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Falcon.Effects
{
    public class Billboard : MonoBehaviour
    {
        [SerializeField] private bool rotateAroundUp = true;
        [SerializeField] private bool alignToView;
        [SerializeField] private bool reverseAlign;

        private Transform transform;
        private MeshRenderer mesh;

        private void Awake()
        {
            transform = gameObject.transform;
        }

        private void Start()
        {
            mesh = GetComponentInChildren<MeshRenderer>();
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable stops the pipeline from calling a
            // disabled or destroyed billboard.
            RenderPipelineManager.beginCameraRendering += BillboardToCamera;
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= BillboardToCamera;
        }

        /// <summary>
        /// Called once per camera per frame, so with several cameras each one renders the object
        /// turned toward itself.
        /// </summary>
        private void BillboardToCamera(ScriptableRenderContext context, Camera cam)
        {
            // Needs a MeshRenderer in the children. isVisible is true if any camera sees the mesh.
            // A billboard made during a frame is rendered before its Start finds the mesh.
            if (mesh == null || !mesh.isVisible)
            {
                return;
            }
            
            if (alignToView)
            {
                Vector3 direction = cam.transform.forward;
                if (reverseAlign)
                {
                    direction *= -1f;
                }

                if (rotateAroundUp)
                {
                    // Removing the vertical part keeps the object upright; the object only yaws
                    // about world up.
                    direction = Vector3.ProjectOnPlane(direction, Vector3.up);
                }
                // Negated so the object's forward points back at the viewer, against the camera's
                // look direction; reverseAlign flips this.
                transform.forward = -direction;
            }
            else
            {
                // Runs from the object to the camera, so the result depends on where the camera
                // stands, not on where it looks.
                Vector3 direction = cam.transform.position - transform.position;
                if (rotateAroundUp)
                {
                    direction = Vector3.ProjectOnPlane(direction, Vector3.up);
                }
                transform.forward = direction;
            }
        }
    }
}

using UnityEngine;

namespace Falcon.Effects.Visibility
{
    /// <summary>
    /// Enlarges a model with its distance from the main camera so that far objects stay
    /// visible. The scale never drops below the model's own scale.
    /// </summary>
    public class SmartScaling : MonoBehaviour
    {
        /// <summary>
        /// Distance: grows with the distance alone. Chihirobelmo: grows with the distance scaled by
        /// the camera's field of view, so zooming in shrinks the model back.
        /// </summary>
        public enum Method
        {
            Distance,
            Chihirobelmo
        }

        [Tooltip("Distance in metres where enlarging begins.")]
        public float ReferenceDistance = 1000f;

        /// <summary>
        /// Exponent on the distance ratio; 1 keeps the apparent size constant beyond the reference.
        /// </summary>
        public float ScalePower { get; set; } = 1f;
        /// <summary>
        /// Added to the computed scale factor.
        /// </summary>
        public float ScaleOffset { get; set; }
        public Method ActiveMethod { get; set; } = Method.Distance;
        /// <summary>
        /// Factor applied in the last update, 1 when near.
        /// </summary>
        public float CurrentScale { get; private set; } = 1f;

        private Transform scalingTransform;
        private Vector3 baseScale = Vector3.one;

        /// <summary>
        /// Sets the transform to scale and remembers its present scale as the base.
        /// </summary>
        public void SetScalingTransform(Transform target)
        {
            scalingTransform = target;
            baseScale = target != null ? target.localScale : Vector3.one;
        }

        private void OnDisable()
        {
            if (scalingTransform != null)
                scalingTransform.localScale = baseScale;
            CurrentScale = 1f;
        }

        private void LateUpdate()
        {
            Camera camera = Camera.main;
            if (camera == null || scalingTransform == null)
                return;

            float ratio = Vector3.Distance(camera.transform.position, scalingTransform.position) / ReferenceDistance;
            if (ActiveMethod == Method.Chihirobelmo)
                ratio *= Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Tan(30f * Mathf.Deg2Rad);

            CurrentScale = Mathf.Max(1f, Mathf.Pow(Mathf.Max(ratio, 0f), ScalePower) + ScaleOffset);
            scalingTransform.localScale = baseScale * CurrentScale;
        }
    }
}

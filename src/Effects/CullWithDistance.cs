/*
 * Turns a chosen GameObject, component and particle emission on or off, depending on whether the
 * main camera is within Threshold of this object. Awake records which targets are assigned and
 * Start applies the first state. Update checks again every frame but calls EnableTargets only when
 * the in-range state changes. With no main camera, the object counts as in range, so targets are
 * enabled.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Effects
{
    public class CullWithDistance : MonoBehaviour
    {
        [Tooltip("Distance at which the below objects will be disabled.")]
        public float Threshold = 100;
        [Tooltip("Set this to disable a component when it is further than the threshold distance.")]
        public MonoBehaviour TargetComponent;
        [Tooltip("Set this to disable a particle system when it is further than the threshold distance.")]
        public ParticleSystem TargetParticleSystem;
        [Tooltip("Set this to disable an entire GameObject when it is further than the threshold distance.")]
        public GameObject TargetGameObject;

        /// <summary>
        /// Filled once in Awake, so targets assigned after Awake are never toggled.
        /// </summary>
        private bool hasComponent;
        private bool hasParticleSystem;
        private bool hasGameObject;
        private bool wasInRange;

        private void Awake()
        {
            hasComponent = TargetComponent != null;
            hasGameObject = TargetGameObject != null;
            hasParticleSystem = TargetParticleSystem != null;
        }

        private void Start()
        {
            // Applied without comparing, so targets start in the right state before Update sees
            // any change.
            wasInRange = GetIsInRange();
            EnableTargets(wasInRange);
        }

        private void Update()
        {
            bool currentIsInRange = GetIsInRange();
            // Only changes call EnableTargets, so a target toggled by other code keeps that state
            // until the range state flips again.
            if (currentIsInRange != wasInRange)
            {
                EnableTargets(currentIsInRange);
            }

            wasInRange = currentIsInRange;
        }

        private bool GetIsInRange()
        {
            bool result = true;
            // Camera.main is looked up on every call; if no camera is tagged MainCamera, the
            // result stays true.
            if (Camera.main != null)
            {
                result = Maths.IsDistanceCloserThan(Camera.main.transform.position, transform.position, Threshold);
            }

            return result;
        }

        private void EnableTargets(bool enableTarget)
        {
            if (hasGameObject)
            {
                // If TargetGameObject is this object or one of its parents, deactivating it also
                // stops this Update from running.
                TargetGameObject.SetActive(enableTarget);
            }

            if (hasComponent)
            {
                TargetComponent.enabled = enableTarget;
            }

            if (hasParticleSystem)
            {
                // Only new emission stops; particles already alive finish their lifetimes.
                ParticleSystem.EmissionModule emission = TargetParticleSystem.emission;
                emission.enabled = enableTarget;
            }
        }
    }
}

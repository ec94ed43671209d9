/*
 * Fires this object's emitter as a flyby sound when the object is about to pass close to the
 * listener at speed. Each physics step it compares this object's rigidbody with
 * FalconStudioListenerPro and predicts the time to closest approach along the flight line. It
 * plays once per cooldown and passes the predicted miss distance as FlybyDistance.
 */
using UnityEngine;
using FMODUnity;

namespace Falcon.Audio
{
    public class FlybyAudio : MonoBehaviour
    {
        [EventRef]
        public string FlybyEventName = "";

        [SerializeField]
        private StudioEventEmitter emitter;

        private Rigidbody rigid;

        float lastDistance;
        float cooldown;


        void Awake()
        {
            rigid = GetComponentInParent<Rigidbody>();
        }


        void FixedUpdate()
        {
            if (FalconStudioListenerPro.Instance == null)
                return;

            // Assigned every step, so inspector changes apply to the next play.
            emitter.Event = FlybyEventName;

            Vector3 listenerPos = FalconStudioListenerPro.Instance.Position;
            Vector3 rigidVelocity = rigid.velocity;

            float distance = Vector3.Distance(listenerPos, transform.position);

            Vector3 relativeVelocity = (FalconStudioListenerPro.Instance.ListenVelocity - rigidVelocity);

            float relativeSpeed = Mathf.Abs(relativeVelocity.magnitude);

            cooldown -= Time.fixedDeltaTime;

            if (distance < 500 && relativeSpeed > 100)
            {
                // Projecting the listener's offset onto the flight direction gives the closest
                // point on the line.
                var listenerProj = Vector3.Project(listenerPos - transform.position, rigidVelocity.normalized) + transform.position;



                // The 1.2 factor shortens the predicted time. For example, 300 units along the
                // line at 250 units/s gives 1.0 s, which just fails the under-one-second test.
                float timeToNearestApproach = (listenerProj - transform.position).magnitude / (rigidVelocity.magnitude * 1.2f);



                // Mathf.Sign gives 1 for zero or positive and -1 for negative, so this holds only
                // while the distance is shrinking.
                bool distanceDecreasing = (Mathf.Sign(distance - lastDistance) < 1);

                if (timeToNearestApproach < 1f && distanceDecreasing && cooldown <= 0)
                {
                    float nearestApproach = Vector3.Distance(listenerProj, listenerPos);



                    // For example, a predicted 0.5 s gives a 1.2 s cooldown.
                    cooldown = timeToNearestApproach * 1.2f * 2;

                    emitter.Play();
                    emitter.SetParameter("FlybyDistance", nearestApproach);
                }

                // Refreshed only within range, so the first check after re-entering compares
                // against an old distance.
                lastDistance = distance;
            }

        }
    }
}

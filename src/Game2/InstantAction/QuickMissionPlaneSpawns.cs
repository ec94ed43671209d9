using UnityEngine;

namespace Falcon.Game2.InstantAction
{
    /// <summary>
    /// The two anchors where the blue and red sides of a quick mission start. The anchors are
    /// children of this transform, placed by the situation, separation and altitude.
    /// </summary>
    public class QuickMissionPlaneSpawns : MonoBehaviour
    {
        public Transform BlueAnchor;
        public Transform RedAnchor;

        public DogfightSituation Situation { get; private set; } = DogfightSituation.Neutral;
        public float SeparationMeters { get; private set; } = 6000f;
        public float AltitudeMeters { get; private set; } = 3000f;

        private void Awake()
        {
            if (BlueAnchor == null)
                BlueAnchor = CreateAnchor("BlueAnchor");
            if (RedAnchor == null)
                RedAnchor = CreateAnchor("RedAnchor");
            PlaceAnchors();
        }

        /// <summary>
        /// Neutral meets head-on; Advantage puts blue behind red, Disadvantage red behind blue.
        /// </summary>
        public void SetSituationForBlue(DogfightSituation situation)
        {
            Situation = situation;
            PlaceAnchors();
        }

        /// <summary>
        /// Distance between the two anchors in metres.
        /// </summary>
        public void SetDogfightSeparation(float meters)
        {
            SeparationMeters = meters;
            PlaceAnchors();
        }

        /// <summary>
        /// Height of both anchors in metres.
        /// </summary>
        public void SetDogfightAltitude(float meters)
        {
            AltitudeMeters = meters;
            PlaceAnchors();
        }

        /// <summary>
        /// The blue and red anchors for a fight around center, facing along rotation's forward:
        /// each half the separation from the centre at the given altitude.
        /// </summary>
        public static (Matrix4x4, Matrix4x4) GetBothDogfightAnchors(Vector3 center, Quaternion rotation, DogfightSituation situation, float altitude, float separation)
        {
            Vector3 forward = rotation * Vector3.forward;
            center.y = altitude;
            Vector3 back = center - forward * separation * 0.5f;
            Vector3 front = center + forward * separation * 0.5f;
            Quaternion reverse = rotation * Quaternion.Euler(0f, 180f, 0f);

            switch (situation)
            {
                case DogfightSituation.Advantage:
                    return (Matrix4x4.TRS(back, rotation, Vector3.one), Matrix4x4.TRS(front, rotation, Vector3.one));
                case DogfightSituation.Disadvantage:
                    return (Matrix4x4.TRS(front, rotation, Vector3.one), Matrix4x4.TRS(back, rotation, Vector3.one));
                default:
                    return (Matrix4x4.TRS(back, rotation, Vector3.one), Matrix4x4.TRS(front, reverse, Vector3.one));
            }
        }

        private Transform CreateAnchor(string anchorName)
        {
            Transform anchor = new GameObject(anchorName).transform;
            anchor.SetParent(transform, false);
            return anchor;
        }

        private void PlaceAnchors()
        {
            if (BlueAnchor == null || RedAnchor == null)
                return;
            (Matrix4x4 blue, Matrix4x4 red) = GetBothDogfightAnchors(transform.position, transform.rotation, Situation, AltitudeMeters, SeparationMeters);
            BlueAnchor.SetPositionAndRotation(blue.MultiplyPoint(Vector3.zero), blue.rotation);
            RedAnchor.SetPositionAndRotation(red.MultiplyPoint(Vector3.zero), red.rotation);
        }
    }
}

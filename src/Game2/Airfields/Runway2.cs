using UnityEngine;

namespace Falcon.Game2.Airfields
{
    /// <summary>
    /// One runway of an Airfield2. The transform sits at the runway's centre and faces along its
    /// take-off direction.
    /// </summary>
    public class Runway2 : MonoBehaviour
    {
        public float Length = 2500f;
        public float Width = 45f;
        [Tooltip("Distance from the runway's start where aircraft line up.")]
        public float LineUpDistance = 150f;

        /// <summary>
        /// The runway's centre point in scene space.
        /// </summary>
        public Vector3 GetCenterlinePoint()
        {
            return transform.position;
        }

        /// <summary>
        /// The line-up point near the start of the runway and the take-off heading.
        /// </summary>
        public (Vector3, Quaternion) GetLineUpPoint()
        {
            return (transform.TransformPoint(0f, 0f, -Length * 0.5f + LineUpDistance), transform.rotation);
        }
    }
}

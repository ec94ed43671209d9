using System.Collections.Generic;
using Falcon.Game2.Airfields;
using UnityEngine;

namespace Falcon.Game2
{
    /// <summary>
    /// An airfield of the map: its runways and its parking ramp, where the player can spawn.
    /// </summary>
    public class Airfield2 : MonoBehaviour
    {
        /// <summary>
        /// Name shown to the player, e.g. in "Touched down at ...".
        /// </summary>
        public string DisplayName = string.Empty;
        public List<Runway2> Runways = new List<Runway2>();
        [Tooltip("Parking spot; beside the first runway when not set.")]
        public Transform Ramp;

        /// <summary>
        /// Line-up point and heading on the first runway, or this transform without runways.
        /// </summary>
        public (Vector3, Quaternion) GetRunwaySpawn()
        {
            if (Runways.Count == 0)
                return (transform.position, transform.rotation);
            return Runways[0].GetLineUpPoint();
        }

        /// <summary>
        /// The ramp's position and heading. Without a ramp, a spot 150 m to the right of the first
        /// runway's line-up point.
        /// </summary>
        public (Vector3, Quaternion) GetRampSpawn()
        {
            if (Ramp != null)
                return (Ramp.position, Ramp.rotation);
            (Vector3 position, Quaternion rotation) = GetRunwaySpawn();
            return (position + rotation * Vector3.right * 150f, rotation);
        }
    }
}

using UnityEngine;

namespace Falcon.World
{
    /// <summary>
    /// The scene's weather: the wind that drifts clouds and parachutes and that the flight stats
    /// subtract to get airspeed.
    /// </summary>
    public class Environment : SingletonMonobehaviour<Environment>
    {
        /// <summary>
        /// Wind velocity in metres per second (the direction the air moves).
        /// </summary>
        public Vector3 WindVelocityMS = Vector3.zero;
    }
}

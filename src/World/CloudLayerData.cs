using System;

namespace Falcon.World
{
    /// <summary>
    /// One layer of clouds: how many, how big and at what altitude.
    /// </summary>
    [Serializable]
    public class CloudLayerData
    {
        /// <summary>
        /// Height of the layer in metres.
        /// </summary>
        public float Altitude = 3000f;

        /// <summary>
        /// Number of clouds in the layer.
        /// </summary>
        public int Count = 10;

        /// <summary>
        /// Scale applied to each cloud model.
        /// </summary>
        public float Scale = 100f;
    }
}

/*
 * Holds one frame of pilot control: FlightInput keeps the stick and rudder axes in a nested
 * StickAndRudder, plus throttle, afterburner, nozzle, flaps, brakes and engine state. The Pitch,
 * Yaw and Roll properties write straight through to the nested struct field, and the Safe
 * properties clamp on read without changing what was stored.
 */
using System;
using UnityEngine;

namespace Falcon.Controls
{
    [Serializable]
    public struct VTOLState
    {
        public VTOLPreset Position;
        public float Angle;

        public VTOLState(VTOLPreset position, float angle)
        {
            Position = position;
            Angle = angle;
        }
    }

    [Serializable]
    public struct StickAndRudder
    {
        public float Pitch;
        public float Yaw;
        public float Roll;

        public static implicit operator Vector3(StickAndRudder s)
        {
            return new Vector3(s.Pitch, s.Yaw, s.Roll);
        }

        /// <summary>
        /// Maps x, y and z to Pitch, Yaw and Roll, the inverse of the operator above; this is what
        /// lets Reset assign Vector3.zero.
        /// </summary>
        public static implicit operator StickAndRudder(Vector3 v)
        {
            return new StickAndRudder()
            {
                Pitch = v.x,
                Yaw = v.y,
                Roll = v.z
            };
        }
    }

    [Serializable]
    public struct FlightInput
    {
        public StickAndRudder StickAndRudder;

        public float Pitch
        {
            get => StickAndRudder.Pitch;
            set => StickAndRudder.Pitch = value;
        }

        public float Yaw
        {
            get => StickAndRudder.Yaw;
            set => StickAndRudder.Yaw = value;
        }

        public float Roll
        {
            get => StickAndRudder.Roll;
            set => StickAndRudder.Roll = value;
        }

        public float Throttle;
        public float Afterburner;
        public float NozzleAnalog;
        public bool AreFlapsRequested;
        public float Brakes;
        public bool IsEngineOn;

        /// <summary>
        /// The raw fields can hold any value: a stored Pitch of 1.5 reads back here as 1, and a
        /// Throttle of -0.2 as 0.
        /// </summary>
        public float PitchSafe => Mathf.Clamp(StickAndRudder.Pitch, -1, 1);
        public float YawSafe => Mathf.Clamp(StickAndRudder.Yaw, -1, 1);
        public float RollSafe => Mathf.Clamp(StickAndRudder.Roll, -1, 1);
        public float ThrottleSafe => Mathf.Clamp01(Throttle);
        public float AfterburnerSafe => Mathf.Clamp01(Afterburner);

        /// <summary>
        /// True for any positive value, even 0.01.
        /// </summary>
        public bool IsAfterburning => Afterburner > 0.0f;

        public FlightInput(bool isEngineOn)
        {
            StickAndRudder = default(StickAndRudder);
            Throttle = 0;
            Afterburner = 0;
            NozzleAnalog = 0;
            AreFlapsRequested = false;
            Brakes = 0;
            IsEngineOn = isEngineOn;
        }

        /// <summary>
        /// The constructor leaves throttle at 0 and takes the engine state from its argument,
        /// whereas Reset sets throttle to half and turns the engine on.
        /// </summary>
        public void Reset()
        {
            StickAndRudder = Vector3.zero;
            Throttle = 0.5f;
            Afterburner = 0.0f;
            NozzleAnalog = 0.0f;
            IsEngineOn = true;
            AreFlapsRequested = false;
            Brakes = 0;
        }
    }
}

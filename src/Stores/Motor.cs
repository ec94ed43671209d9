using Falcon.Audio;
using Falcon.Constants;
using Falcon.Effects;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// One rocket motor stage of a munition. After Prime, it waits Delay seconds, burns for Duration
    /// seconds with the stage's thrust (given in kN in the data), then drops its Discard part.
    /// </summary>
    public class Motor
    {
        /// <summary>Thrust in newtons; 0 outside the burn.</summary>
        public float Thrust { get; private set; }
        /// <summary>True during the burn.</summary>
        public bool IsBurning { get; private set; }

        private readonly MotorStageProperties stage;
        private readonly Transform fxParent;
        private readonly Transform discard;
        private float time;
        private bool isPrimed;
        private bool isFinished;
        private MissileMotorFX motorFX;
        private FMODSoundEvent loopSound;

        /// <summary>Creates a stage whose effect spawns under fxParent; discard may be null.</summary>
        public Motor(MotorStageProperties stage, Transform fxParent, Transform discard)
        {
            this.stage = stage;
            this.fxParent = fxParent;
            this.discard = discard;
        }

        /// <summary>Starts the stage's clock; called at launch.</summary>
        public void Prime()
        {
            isPrimed = true;
            time = 0f;
        }

        /// <summary>Advances the stage by deltaTime seconds.</summary>
        public void Update(float deltaTime, Vector3 velocity)
        {
            if (!isPrimed || isFinished)
            {
                return;
            }

            time += deltaTime;
            if (!IsBurning && time >= stage.Delay)
            {
                StartBurn();
            }

            if (IsBurning && time >= stage.Delay + stage.Duration)
            {
                EndBurn();
                if (discard != null)
                {
                    Debris.SeparateAndPhysicalize(discard.gameObject, null, Debris.Effect.None, 0.1f);
                }
            }

            Thrust = IsBurning ? stage.Thrust * Units.KiloNewtonsToNewtons : 0f;
        }

        /// <summary>Stops the stage for good, e.g. when the munition explodes.</summary>
        public void Destroy()
        {
            if (IsBurning)
            {
                EndBurn();
            }

            isFinished = true;
            Thrust = 0f;
        }

        private void StartBurn()
        {
            IsBurning = true;
            if (stage.FXName.Length > 0 && fxParent != null)
            {
                GameObject fx = Object.Instantiate(Resources.Load(stage.FXName), fxParent, false) as GameObject;
                motorFX = fx != null ? fx.GetComponent<MissileMotorFX>() : null;
                if (motorFX != null)
                {
                    motorFX.Fire();
                }
            }

            if (stage.LoopSound.Length > 0)
            {
                loopSound = new FMODSoundEvent(stage.LoopSound, true, fxParent, null);
            }
        }

        private void EndBurn()
        {
            IsBurning = false;
            isFinished = true;
            if (motorFX != null)
            {
                motorFX.Stop();
            }

            if (loopSound != null)
            {
                loopSound.Stop();
                loopSound.Release();
                loopSound = null;
            }

            if (stage.DiscardSound.Length > 0 && fxParent != null)
            {
                FMODUnity.RuntimeManager.PlayOneShot(stage.DiscardSound, fxParent.position);
            }
        }
    }
}

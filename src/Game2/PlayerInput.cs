/*
 * Turns Rewired action callbacks and Unity mouse axes into the FlightInput and WeaponInput state
 * for player 0. InitializeInput binds handler methods to numbered actions. Some handlers write
 * FlightInput or WeaponInput directly. Others only set private fields: the raw stick,
 * throttleDelta, relativeNozzleInput and the hold timers. Update reads those fields each frame: it
 * curves the stick, mixes in mouse-joystick input according to GameSettings.Controls, clamps the
 * axes, ramps throttle and nozzle, and fires the hold-triggered unlock and nav actions. Either
 * blocking flag makes every handler return early and makes Update clear held states instead of
 * updating.
 */
using Falcon.Audio;
using Falcon.Controls;
using Falcon.Game2;
using Falcon.Game2.Settings;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;

namespace Falcon.Game2
{
    public class PlayerInput
    {
        /// <summary>
        /// Rewired player 0, fetched in InitializeInput; this class binds actions through
        /// inputActionList rather than reading this field.
        /// </summary>
        public  Player           Player;
        public FlightInput       FlightInput;
        public WeaponInput       WeaponInput = new();
        public CockpitSwitchAudio SwitchAudio;

        /// <summary>
        /// Checked by every handler and by Update, so either flag alone freezes input.
        /// </summary>
        public bool IsAnyInputBlocked => IsInputBlockedFromGame || IsInputBlockedFromCamera;
        public bool UseMouseJoystick => GameSettings.Controls.MouseControlMode == MouseControlMode.Enabled;

        /// <summary>
        /// Continuous mode keeps its own sensitivity setting because Update adds scaled deltas into
        /// a stored position (divided by 20), whereas momentary mode uses each frame's delta
        /// directly.
        /// </summary>
        public float VerticalSensitivity
        {
            get
            {
                return GameSettings.Controls.VerticalMode != MouseVerticalMode.Continuous ?
                    GameSettings.Controls.VerticalSensitivity :
                    GameSettings.Controls.VerticalSensitivityCont;
            }
        }

        public float HorizontalSensitivity
        {
            get
            {
                return GameSettings.Controls.HorizontalMode != MouseHorizontalMode.Continuous ?
                    GameSettings.Controls.HorizontalSensitivity :
                    GameSettings.Controls.HorizontalSensitivityCont;
            }
        }

        /// <summary>
        /// Last values from OnPitch, OnRoll and OnYaw; they persist until the next axis event or
        /// Reset, and Update curves them every frame.
        /// </summary>
        private StickAndRudder rawAnalogStick;

        /// <summary>
        /// Mouse contribution to pitch. It is zeroed each frame in mouse-joystick mode; outside
        /// that mode it is either zeroed or, with MousePitchFreeLookHold, kept and added again.
        /// </summary>
        private float mousePitch;
        private float smoothedMouseX;
        private float smoothedMouseY;
        /// <summary>
        /// In momentary mode these hold this frame's scaled mouse delta; in continuous mode they
        /// hold an accumulated position clamped to [-1, 1].
        /// </summary>
        private float rawMouseX;
        private float rawMouseY;

        private RewiredInputActionList inputActionList = new RewiredInputActionList();
        public  bool                   IsActive { get; private set; }

        /// <summary>
        /// Set to -1, 0 or +1 by the throttle buttons; Update turns it into a ramp of ThrottleSpeed
        /// per second.
        /// </summary>
        private float throttleDelta;
        /// <summary>
        /// -1 while raise is held, +1 while lower is held, otherwise 0; Update ramps NozzleAnalog
        /// by half of this per second.
        /// </summary>
        private float relativeNozzleInput;

        /// <summary>
        /// A next-weapon press released within NavHoldTime selects the next weapon; one held longer
        /// selects nav from Update instead.
        /// </summary>
        private       float nextWeaponPressTime;
        private       bool  isNextWeaponHeld;
        private const float NavHoldTime = 0.5f;

        /// <summary>
        /// Together with isLockHeld, this lets a short press lock the front target and a press held
        /// past UnlockHoldTime unlock instead.
        /// </summary>
        private       float lockPressTime;
        private       bool  isLockHeld;
        private const float UnlockHoldTime = 0.5f;

        public bool   IsInputBlockedFromGame;
        public bool   IsInputBlockedFromCamera;
        /// <summary>
        /// This class only plays the lever sound; changing the gear is left to the subscribers.
        /// </summary>
        public System.Action OnGearToggled;

        /// <summary>
        /// Each Register call binds a handler to an action id with a trigger kind, and one id can
        /// carry several bindings: action 3 drives both OnThrottleIncreased on change and
        /// OnThrottleMax on double press, and action 100 drives both press and release handlers.
        /// </summary>
        public void InitializeInput(CockpitSwitchAudio cockpitAudio)
        {
            Player = ReInput.players.GetPlayer(0);

            inputActionList.RegisterAxis(OnPitch, 0);
            inputActionList.RegisterAxis(OnRoll, 1);
            inputActionList.RegisterAxis(OnYaw, 2);

            inputActionList.RegisterButtonChanged(OnThrottleIncreased, 3);
            inputActionList.RegisterButtonChanged(OnThrottleDecreased, 4);

            inputActionList.RegisterButtonDoublePressed(OnThrottleMax, 3);
            inputActionList.RegisterButtonDoublePressed(OnThrottleZero, 4);

            inputActionList.RegisterButtonJustPressed(OnThrottleMax, 111);
            inputActionList.RegisterButtonJustPressed(OnThrottleZero, 110);

            inputActionList.RegisterButtonJustPressed(OnToggleAfterburner, 117);
            inputActionList.RegisterAxis(OnThrottleAxis, 5);

            inputActionList.RegisterButtonJustPressed(OnToggleEngine, 106);

            inputActionList.RegisterButtonJustPressed(OnToggleBrakes, 54);
            inputActionList.RegisterButtonChanged(OnApplyBrakes, 53);
            inputActionList.RegisterAxis(OnBrakesAxis, 52);

            inputActionList.RegisterAxis(OnNozzleAngleAbsolute, 11);
            inputActionList.RegisterButtonChanged(OnNozzleRaise, 9);
            inputActionList.RegisterButtonChanged(OnNozzleLower, 10);

            inputActionList.RegisterButtonJustPressed(OnToggleGear, 6);
            inputActionList.RegisterButtonJustPressed(OnToggleFlaps, 7);

            inputActionList.RegisterButtonChanged(OnFirePrimary, 58);
            inputActionList.RegisterButtonJustPressed(OnFireSecondary, 59);

            inputActionList.RegisterButtonChanged(OnSelectNextWeapon, 71);
            inputActionList.RegisterButtonJustReleased(OnSelectPreviousWeapon, 119);
            inputActionList.RegisterButtonPressed(OnSelectNavMode, 118);

            inputActionList.RegisterButtonJustPressed(OnLockFrontPressed, 100);
            inputActionList.RegisterButtonJustReleased(OnLockFrontReleased, 100);
            inputActionList.RegisterButtonJustPressed(OnUnlock, 101);

            inputActionList.RegisterButtonChanged(OnChaff, 107);
            inputActionList.RegisterButtonChanged(OnFlare, 108);
            inputActionList.RegisterButtonChanged(OnChaffFlare, 109);

            // Set only after all bindings exist; ShutdownInput clears it.
            IsActive = true;

            FlightInput.Reset();
            WeaponInput.Reset();

            // Button handlers play their sounds through this, so it must be set before they can
            // run.
            SwitchAudio = cockpitAudio;
        }

        /// <summary>
        /// Removes the bindings but leaves FlightInput and WeaponInput as they are; Reset clears
        /// those.
        /// </summary>
        public void ShutdownInput()
        {
            inputActionList.UnregisterAllActions();
            IsActive = false;
        }

        public void Reset()
        {
            FlightInput.Reset();
            WeaponInput.Reset();
            // A stick let go while input was blocked (death camera, menus) sends no further event,
            // so the next flight would keep the stale deflection.
            rawAnalogStick = default;
        }

        public void Update(float deltaTime, bool isWeightOnWheels)
        {
            // While blocked, the callbacks also ignore input, so a release during the block would
            // be lost. Held weapon, ramp and button-hold states are cleared here so nothing keeps
            // firing or moving, and no hold fires unlock or nav afterwards. The stick axes keep
            // their last values.
            if (IsAnyInputBlocked)
            {
                WeaponInput.IsFiring = false;
                WeaponInput.IsChaffFiring = false;
                WeaponInput.IsFlareFiring = false;
                isLockHeld = false;
                isNextWeaponHeld = false;

                relativeNozzleInput = 0f;
                throttleDelta = 0f;
                return;
            }

            // Sticks are curved every frame from the stored raw values, so a change of StickCurve
            // takes effect without new axis events.
            float analogueStickPitch = ApplyStickCurve(rawAnalogStick.Pitch, GameSettings.Controls.StickCurve);
            float analogueStickYaw   = ApplyStickCurve(rawAnalogStick.Yaw, GameSettings.Controls.StickCurve);
            float analogueStickRoll  = ApplyStickCurve(rawAnalogStick.Roll, GameSettings.Controls.StickCurve);

            // Stop updating the mouse input when the player is in free look
            bool isInFreeLook =
                UseMouseJoystick && FlightGame.Instance != null && FlightGame.Instance.Cameras.IsMouseLookActive;

            // Stick values are written first and mouse input is added on top, so a sum can exceed
            // 1 until the clamps further down.
            FlightInput.Pitch = analogueStickPitch;
            FlightInput.Yaw   = analogueStickYaw;
            FlightInput.Roll  = analogueStickRoll;

            if (UseMouseJoystick && !isInFreeLook)
            {
                // Zeroed here so the momentary path yields only this frame's smoothed value;
                // continuous mode keeps its position in rawMouseY instead.
                mousePitch = 0f;

                // With InvertMouse off, the Unity "Mouse Y" delta is negated before use; with it
                // on, the sign is kept.
                float verticalMouseMultiplier = GameSettings.Controls.InvertMouse ? 1f : -1f;
                switch (GameSettings.Controls.VerticalMode)
                {
                    case MouseVerticalMode.Momentary:
                        rawMouseY         = Input.GetAxis("Mouse Y") * VerticalSensitivity * verticalMouseMultiplier;
                        // SmoothDamp.Move gets 50 when the scaled delta exceeds 0.05 in size and 5
                        // otherwise, so small motions and larger ones are smoothed differently.
                        smoothedMouseY    = Mathf.Abs(rawMouseY) > 0.05f
                                                ? SmoothDamp.Move(smoothedMouseY, rawMouseY, 50f , Time.deltaTime)
                                                : SmoothDamp.Move(smoothedMouseY, rawMouseY, 5f , Time.deltaTime);
                        mousePitch       += smoothedMouseY;
                        break;
                    case MouseVerticalMode.Continuous:
                        // Example: VerticalSensitivityCont 2 and a mouse delta of 0.5 with
                        // inversion off add 0.5 × 0.1 × -1 = -0.05 per frame until the clamp at
                        // -1.
                        rawMouseY += Input.GetAxis("Mouse Y") * (VerticalSensitivity / 20f) * verticalMouseMultiplier;
                        rawMouseY =  Mathf.Clamp(rawMouseY, -1f, 1f);
                        break;
                }

                switch (GameSettings.Controls.HorizontalMode)
                {
                    case MouseHorizontalMode.Momentary:
                        rawMouseX = Input.GetAxis("Mouse X") * HorizontalSensitivity;
                        // Same scheme as the vertical axis, but with 10 instead of 5 for small
                        // motions and no inversion.
                        smoothedMouseX = Mathf.Abs(rawMouseX) > 0.05f
                                            ? SmoothDamp.Move(smoothedMouseX, rawMouseX, 50f , Time.deltaTime)
                                            : SmoothDamp.Move(smoothedMouseX, rawMouseX, 10f , Time.deltaTime);

                        // HorizontalAxis decides whether horizontal mouse motion drives roll or
                        // yaw.
                        if (GameSettings.Controls.HorizontalAxis == MouseHorizontalAxis.Roll)
                            FlightInput.Roll += smoothedMouseX;
                        else
                            FlightInput.Yaw  += smoothedMouseX;
                        break;
                    case MouseHorizontalMode.Continuous:
                        rawMouseX += Input.GetAxis("Mouse X") * (HorizontalSensitivity / 20f);
                        rawMouseX =  Mathf.Clamp(rawMouseX, -1f, 1f);
                        break;
                }

                // With both axes continuous, the curve is applied to the length of the (x, y)
                // position and its direction is kept, so diagonal moves are not curved twice.
                if (GameSettings.Controls.VerticalMode == MouseVerticalMode.Continuous &&
                    GameSettings.Controls.HorizontalMode == MouseHorizontalMode.Continuous)
                {
                    Vector2 rawMouse    = new Vector2(rawMouseX, rawMouseY);
                    // Example: position (0.3, 0.4) has length 0.5; with MouseCurve 2 this becomes
                    // 0.25, giving (0.15, 0.2). A zero position stays zero because Unity
                    // normalizes a zero vector to zero.
                    float   curvedMouseLength = ApplyStickCurve(rawMouse.magnitude, GameSettings.Controls.MouseCurve);
                    rawMouse = rawMouse.normalized * curvedMouseLength;
                    mousePitch += rawMouse.y;

                    if (GameSettings.Controls.HorizontalAxis == MouseHorizontalAxis.Roll)
                        FlightInput.Roll += rawMouse.x;
                    else
                        FlightInput.Yaw += rawMouse.x;
                }
                else
                {
                    // With only one axis continuous, that axis alone is curved; a momentary axis
                    // was already applied above.
                    if (GameSettings.Controls.VerticalMode == MouseVerticalMode.Continuous)
                        mousePitch += ApplyStickCurve(rawMouseY, GameSettings.Controls.MouseCurve);

                    if (GameSettings.Controls.HorizontalMode == MouseHorizontalMode.Continuous)
                    {
                        float curveInput = ApplyStickCurve(rawMouseX, GameSettings.Controls.MouseCurve);
                        if (GameSettings.Controls.HorizontalAxis == MouseHorizontalAxis.Roll)
                            FlightInput.Roll += curveInput;
                        else
                            FlightInput.Yaw += curveInput;
                    }
                }

                // While the wheels carry weight, horizontal mouse position is also added to yaw,
                // on top of any roll or yaw from the HorizontalAxis setting, before the final
                // clamp.
                if (isWeightOnWheels)
                    FlightInput.Yaw += Mathf.Clamp(rawMouseX, -1f, 1f);
            }
            else if (!GameSettings.Controls.MousePitchFreeLookHold)
            {
                // Reached when the mouse joystick is off or free look is active; with
                // MousePitchFreeLookHold set, the previous mousePitch is kept and added again
                // below.
                mousePitch = 0f;
            }

            FlightInput.Pitch += mousePitch;

            // All three axes leave Update in [-1, 1], whatever the stick and mouse contributions
            // summed to.
            FlightInput.Pitch = Mathf.Clamp(FlightInput.Pitch, -1f, 1f);
            FlightInput.Yaw = Mathf.Clamp(FlightInput.Yaw, -1f, 1f);
            FlightInput.Roll = Mathf.Clamp(FlightInput.Roll, -1f, 1f);

            // The button ramp runs only with the engine on. Example: ThrottleSpeed 0.5,
            // throttleDelta 1 and a 0.02 s frame add 0.01.
            if (FlightInput.IsEngineOn)
            {
                FlightInput.Throttle += throttleDelta * GameSettings.Controls.ThrottleSpeed * deltaTime;
                FlightInput.Throttle =  Mathf.Clamp01(FlightInput.Throttle);
            }

            // At ±1 input the nozzle moves 0.5 per second, so crossing the full 0–1 range takes 2
            // s.
            FlightInput.NozzleAnalog += relativeNozzleInput * 0.5f * deltaTime;
            FlightInput.NozzleAnalog =  Mathf.Clamp01(FlightInput.NozzleAnalog);

            // Clearing isLockHeld makes this fire once per hold; the later release then finds the
            // elapsed time at or above UnlockHoldTime and skips the front lock.
            if (isLockHeld && Time.time - lockPressTime > UnlockHoldTime)
            {
                WeaponInput.OnUnlock?.Invoke();
                isLockHeld = false;
            }

            // The same single-fire hold rule applies to next-weapon: a release after this point
            // selects nothing, because the elapsed time is no longer under NavHoldTime.
            if (isNextWeaponHeld && Time.time - nextWeaponPressTime > NavHoldTime)
            {
                WeaponInput.OnSelectNav?.Invoke();
                isNextWeaponHeld = false;
            }
        }

        /// <summary>
        /// Raises the magnitude to the curve power and keeps the sign. Example: 0.5 with curve 2
        /// gives 0.25, and -0.5 gives -0.25. Curve 1 is linear, and 0 stays 0 for any positive
        /// curve.
        /// </summary>
        private float ApplyStickCurve(float input, float curve)
        {
            return Mathf.Pow(Mathf.Abs(input), curve) * Mathf.Sign(input);
        }

        /// <summary>
        /// The axis handlers only store raw values; curving and mixing happen in Update.
        /// </summary>
        private void OnPitch(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            rawAnalogStick.Pitch = data.GetAxis();
        }

        private void OnRoll(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            rawAnalogStick.Roll = data.GetAxis();
        }

        private void OnYaw(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            rawAnalogStick.Yaw = data.GetAxis();
        }

        /// <summary>
        /// An absolute throttle axis overrides the button ramp and is forced to 0 while the engine
        /// is off. Events are ignored while the application lacks focus.
        /// </summary>
        private void OnThrottleAxis(InputActionEventData data)
        {
            if (IsAnyInputBlocked || !Application.isFocused)
                return;

            FlightInput.Throttle = FlightInput.IsEngineOn ? Mathf.Clamp01(data.GetAxis()) : 0f;
        }

        /// <summary>
        /// With the engine off, a press starts the engine at zero throttle instead of ramping. With
        /// the engine on, held state drives the ramp, and afterburner follows the press and release
        /// edges.
        /// </summary>
        private void OnThrottleIncreased(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            if (FlightInput.IsEngineOn)
            {
                throttleDelta = data.GetButton() ? 1f : 0f;

                // A fresh press when the throttle is already at or within 0.001 of full engages
                // the afterburner. Example: throttle 0.9995 on press goes to throttle 1 with
                // afterburner 1.
                if (data.GetButtonDown() && FlightInput.Throttle >= 0.999f)
                {
                    FlightInput.Throttle = 1f;
                    FlightInput.Afterburner = 1f;
                }
                else if (data.GetButtonUp() && FlightInput.Afterburner > 0.001f)
                {
                    // Any release of the increase button clears the afterburner, including one set
                    // by OnToggleAfterburner.
                    FlightInput.Afterburner = 0f;
                }
            }
            else
            {
                FlightInput.Throttle = 0f;
                FlightInput.IsEngineOn = true;
            }
        }

        private void OnThrottleDecreased(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // Unlike increase, decrease ramps even with the engine off, though Update applies the
            // ramp only with the engine on.
            throttleDelta = data.GetButton() ? -1f : 0f;
            // Runs on every change of the button, release included, so touching decrease always
            // cancels the afterburner.
            FlightInput.Afterburner = 0f;
        }

        private void OnThrottleMax(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // Double presses of action 3 obey ThrottleShortcutMode; events from the action 111
            // binding set full throttle unconditionally.
            if (data.GetButtonDoublePressDown())
            {
                if (GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.MaxOnly ||
                    GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.Both)
                {
                    FlightInput.Throttle = 1f;
                }
            }
            else
            {
                FlightInput.Throttle = 1f;
            }
        }

        private void OnThrottleZero(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // Mirrors OnThrottleMax: double presses of action 4 honour the IdleOnly or Both mode,
            // and action 110 always idles.
            if (data.GetButtonDoublePressDown())
            {
                if (GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.IdleOnly ||
                    GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.Both)
                {
                    FlightInput.Throttle = 0f;
                }
            }
            else
            {
                FlightInput.Throttle = 0f;
            }
        }

        private void OnToggleAfterburner(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // Both toggle directions also force full throttle; with the engine off, the toggle can
            // only clear the afterburner.
            if (FlightInput.IsEngineOn)
            {
                //Toggle the afterburners
                if (FlightInput.Afterburner > 0f)
                {
                    FlightInput.Throttle = 1f;
                    FlightInput.Afterburner = 0f;
                }
                else
                {
                    FlightInput.Throttle = 1f;
                    FlightInput.Afterburner = 1f;
                }
            }
            else
            {
                FlightInput.Afterburner = 0f;
            }
        }

        private void OnToggleGear(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // The sound reflects the lever's travel from the current gear state. It defaults to
            // "down" when there is no player aircraft.
            bool isLeverGoingDown = true;
            if (UniAircraft.Player != null)
            {
                isLeverGoingDown = !UniAircraft.Player.LandingGear.IsGearLowered;
            }
            if (isLeverGoingDown)
            {
                SwitchAudio.Play(SwitchSounds.GearLeverDown);
            }
            else
            {
                SwitchAudio.Play(SwitchSounds.GearLeverUp);
            }
            OnGearToggled?.Invoke();
        }

        private void OnNozzleAngleAbsolute(InputActionEventData data)
        {
            if (IsAnyInputBlocked || !Application.isFocused)
                return;

            // Written unclamped here; Update clamps it to [0, 1] on its next unblocked frame.
            FlightInput.NozzleAnalog = data.GetAxis();
        }

        private void OnNozzleRaise(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // -1 drives NozzleAnalog toward 0 in Update, and release returns the ramp to 0.
            relativeNozzleInput = data.GetButton() ? -1f : 0f;
        }

        private void OnNozzleLower(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            relativeNozzleInput = data.GetButton() ? 1f : 0f;
        }

        private void OnToggleEngine(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // Turning the engine off zeroes throttle and afterburner; turning it on leaves
            // throttle at that zero.
            FlightInput.IsEngineOn = !FlightInput.IsEngineOn;

            if (!FlightInput.IsEngineOn)
            {
                FlightInput.Throttle = 0f;
                FlightInput.Afterburner = 0f;
            }
        }

        private void OnToggleFlaps(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            SwitchAudio.Play(SwitchSounds.SwitchHeavy);
            FlightInput.AreFlapsRequested = !FlightInput.AreFlapsRequested;
        }

        private void OnApplyBrakes(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // A held brake button gives full brakes and its release gives none, overriding any
            // analog or toggled value.
            FlightInput.Brakes = data.GetButton() ? 1f : 0f;
        }

        private void OnToggleBrakes(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // The threshold makes a partial analog value toggle sensibly. Example: 0.3 becomes 1,
            // and 0.7 becomes 0.
            FlightInput.Brakes = FlightInput.Brakes > 0.5f ? 0f : 1f;
            SwitchAudio.Play(SwitchSounds.SwitchLight);
        }

        private void OnBrakesAxis(InputActionEventData data)
        {
            if (IsAnyInputBlocked || !Application.isFocused)
                return;

            FlightInput.Brakes = Mathf.Clamp01(data.GetAxis());
        }

        private void OnFirePrimary(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // The trigger sound plays on both press and release edges.
            if (data.GetButtonDown() || data.GetButtonUp())
            {
                SwitchAudio.Play(SwitchSounds.TriggerGun);
            }

            // Firing follows the button each change, so release stops it; Update also clears it
            // while input is blocked.
            WeaponInput.IsFiring = data.GetButton();
        }

        private void OnFireSecondary(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            if (data.GetButtonDown() || data.GetButtonUp())
            {
                SwitchAudio.Play(SwitchSounds.TrigglePickle);
            }

            // The release callback fires only on a press edge, once per press.
            if (data.GetButtonDown())
            {
                WeaponInput.OnWeaponReleased?.Invoke();
            }
        }

        private void OnSelectNextWeapon(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // Press and release will still go to next weapon
            if (data    .GetButtonUp() &&
                Time.time - nextWeaponPressTime < NavHoldTime)
            {
                // Short press: clearing the hold flag stops Update from also selecting nav.
                isNextWeaponHeld = false;
                SwitchAudio.Play(SwitchSounds.SwitchLightDown);
                WeaponInput.OnSelectNextWeapon?.Invoke();
            }

            // The press plays the sound and starts the timer; the choice between next weapon and
            // nav waits for release or for Update.
            if (data.GetButtonDown())
            {
                isNextWeaponHeld    = true;
                SwitchAudio.Play(SwitchSounds.SwitchLightDown);
                nextWeaponPressTime = Time.time;
            }
        }

        private void OnSelectPreviousWeapon(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;
            // Bound to the release of action 119, so previous-weapon selection happens when the
            // button comes up.
            SwitchAudio.Play(SwitchSounds.SwitchLightUp);
            WeaponInput.OnSelectPreviousWeapon?.Invoke();
        }

        private void OnSelectNavMode(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // The down-edge filter limits this pressed-state binding to one nav selection per
            // press.
            if (data.GetButtonDown())
            {
                SwitchAudio.Play(SwitchSounds.SwitchMedium);
                WeaponInput.OnSelectNav?.Invoke();
            }
        }

        private void OnLockFrontPressed(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;

            // Starts the hold timer that Update checks against UnlockHoldTime.
            isLockHeld = true;
            SwitchAudio.Play(SwitchSounds.SwitchLightDown);
            lockPressTime = Time.time;
        }

        private void OnLockFrontReleased(InputActionEventData data)
        {
            //Check to see if the button pressed is released before the hold time has ended, which prevents it from happening continuously
            if (IsAnyInputBlocked)
                return;

            if (Time.time - lockPressTime < UnlockHoldTime)
            {
                SwitchAudio.Play(SwitchSounds.SwitchLightUp);
                WeaponInput.OnLockFront?.Invoke();
            }

            // Cleared on every release so a later Update cannot unlock from a finished press.
            isLockHeld = false;
        }

        private void OnUnlock(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
                return;
            // A direct unlock on action 101, with no hold needed.
            SwitchAudio.Play(SwitchSounds.SwitchLight);
            WeaponInput.OnUnlock?.Invoke();
        }

        private void OnChaff(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
            {
                // The blocked path forces chaff off, so a release missed during the block cannot
                // leave it firing.
                WeaponInput.IsChaffFiring = false;
                return;
            }

            // The sound plays on every change, release included, and firing follows the held
            // state.
            SwitchAudio.Play(SwitchSounds.SwitchLight);
            WeaponInput.IsChaffFiring = data.GetButton();
        }

        private void OnFlare(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
            {
                WeaponInput.IsFlareFiring = false;
                return;
            }

            SwitchAudio.Play(SwitchSounds.SwitchLight);
            WeaponInput.IsFlareFiring = data.GetButton();
        }

        private void OnChaffFlare(InputActionEventData data)
        {
            if (IsAnyInputBlocked)
            {
                WeaponInput.IsChaffFiring = false;
                WeaponInput.IsFlareFiring = false;
                return;
            }

            SwitchAudio.Play(SwitchSounds.SwitchLight);
            // One button drives chaff and flare together, and they start and stop as a pair.
            WeaponInput.IsChaffFiring = data.GetButton();
            WeaponInput.IsFlareFiring = data.GetButton();
        }
    }
}

/*
 * Wraps Rewired input registration for the first player. RewiredUtils fetches player 0 on the
 * first read of Player and caches it for later reads. RewiredInputActionList registers callbacks
 * for one action and event type at a time on that player's Update loop. It records each delegate
 * so that UnregisterAllActions can remove them together. Owners should call UnregisterAllActions
 * when they are destroyed; the finalizer attempts it only as a fallback, with a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Rewired.Data.Mapping;

namespace Falcon
{
    public static class RewiredUtils
    {
        static Player player = null;
        /// <summary>
        /// The flag makes the lookup run only once; later reads return whatever value was cached,
        /// even if it was null.
        /// </summary>
        static bool doesPlayerNeedInitialization = true;
        public static Player Player
        {
            get
            {
                if ( doesPlayerNeedInitialization )
                {
                    InitializePlayer();
                }

                return player;
            }
        }

        static void InitializePlayer()
        {
            player = ReInput.players.GetPlayer( 0 );
            doesPlayerNeedInitialization = false;

        }
    }

    public class RewiredInputActionList
    {
        /// <summary>
        /// Every delegate that has been registered, one entry per registration, so a callback
        /// registered through RegisterButtonChanged appears twice.
        /// </summary>
        List<System.Action<InputActionEventData>> actions = new List<System.Action<InputActionEventData>>();

        ~RewiredInputActionList()
        {
            // The list is non-empty only when the owner never called UnregisterAllActions.
            if ( actions.Count > 0 )
            {
                Debug.LogWarning( "RewiredInputActionList: ATTEMPTING AUTO UNREGISTER OF ACTIONS. REMEMBER TO MANUALLY UNREGISTER ACTIONS WHEN THE OBJECT IS DESTROYED TO PREVENT ERRORS." );
                UnregisterAllActions();
            }
        }

        // prefer ButtonJustPressed over ButtonDown


        public void RegisterButtonJustPressed( System.Action<InputActionEventData> callback, int actionId )
        {
            // Each Register method follows the same pattern: add the delegate on Rewired's Update
            // loop for the given action and event type, then record it for later removal.
            RewiredUtils.Player.AddInputEventDelegate( callback, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, actionId );
            actions.Add( callback );
        }

        public void RegisterButtonJustReleased( System.Action<InputActionEventData> callback, int actionId )
        {
            RewiredUtils.Player.AddInputEventDelegate( callback, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, actionId );
            actions.Add( callback );
        }

        public void RegisterButtonLongPressed( System.Action<InputActionEventData> callback, int actionId )
        {
            RewiredUtils.Player.AddInputEventDelegate( callback, UpdateLoopType.Update, InputActionEventType.ButtonLongPressed, actionId );
            actions.Add( callback );
        }


        public void RegisterButtonPressed( System.Action<InputActionEventData> callback, int actionId )
        {
            RewiredUtils.Player.AddInputEventDelegate( callback, UpdateLoopType.Update, InputActionEventType.ButtonPressed, actionId );
            actions.Add( callback );
        }

        public void RegisterButtonDoublePressed( System.Action<InputActionEventData> callback, int actionId )
        {
            RewiredUtils.Player.AddInputEventDelegate( callback, UpdateLoopType.Update, InputActionEventType.ButtonDoublePressed, actionId );
            actions.Add( callback );
        }

        // registers button just pressed / just released
        public void RegisterButtonChanged( System.Action<InputActionEventData> callback, int actionId )
        {
            // The callback fires on both the press edge and the release edge of the same action.
            RegisterButtonJustPressed( callback, actionId );
            RegisterButtonJustReleased( callback, actionId );
        }

        public void RegisterAxis( System.Action<InputActionEventData> callback, int actionId )
        {
            // AxisActiveOrJustInactive also reports the frame the axis becomes inactive, so the
            // callback sees it return to rest.
            RewiredUtils.Player.AddInputEventDelegate( callback, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, actionId );
            actions.Add( callback );
        }

        // call this ondestroy to cleanup callbacks that might error otherwise
        public void UnregisterAllActions()
        {
            foreach ( System.Action<InputActionEventData> action in actions )
            {
                RewiredUtils.Player.RemoveInputEventDelegate( action );
            }

            // Clearing the list keeps a second call from removing the delegates again and lets the
            // finalizer skip its warning.
            actions.Clear();
        }


    }
}

/*
 * Exercises pausing and input dispatch by driving the hosted player loop frame by frame and
 * checking what can be observed from outside. The pause test counts fixed steps on a probe
 * component and reads the FMOD master bus mute flag before, during and after a pause. It restores
 * pause state and time scale in a finally block so later tests start unpaused. The input test
 * registers one callback per button event on button 3 and one axis callback on axis 0, then feeds
 * host commands and compares the recorded event order. It finally unregisters everything and
 * checks that nothing more arrives.
 */
using System.Collections.Generic;
using Falcon;
using Rewired;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PauseAndInputTests
    {
        /// <summary>An observer of the fixed step.</summary>
        class FixedStepProbe : MonoBehaviour
        {
            /// <summary>
            /// Counts FixedUpdate calls; the pause test compares snapshots of this count rather
            /// than exact values, since the steps per frame depend on the fixed timestep.
            /// </summary>
            public int Steps;
            void FixedUpdate() => Steps++;
        }

        /// <summary>
        /// Reads the master bus mute flag through FMOD's out parameter; the call's result code is
        /// not checked.
        /// </summary>
        static bool MasterMuted()
        {
            FMODUnity.RuntimeManager.GetBus("Bus:/Master").getMute(out bool muted);
            return muted;
        }

        [Fact]
        public void PauseMutesMasterBusAndStopsFixedUpdateUntilResumed()
        {
            float timeScale = Time.timeScale;
            var probe = new GameObject("FixedStepProbe").AddComponent<FixedStepProbe>();
            try
            {
                // Six frames let the probe record fixed steps before the pause, so the later
                // equality check shows that fixed updates stopped rather than never started.
                PlayerLoopHost.RunFrames(6);
                Assert.True(probe.Steps > 0);
                Assert.False(MasterMuted());

                GamePause.PauseGame();
                // Snapshot taken right after pausing; any fixed step during the next six frames
                // would make the Equal below fail.
                int steps = probe.Steps;
                PlayerLoopHost.RunFrames(6);
                Assert.True(GamePause.IsPaused);
                Assert.True(MasterMuted());
                Assert.Equal(steps, probe.Steps);

                // Toggling from the paused state must resume, which the three asserts after the
                // frames confirm.
                GamePause.TogglePause();
                PlayerLoopHost.RunFrames(6);
                Assert.False(GamePause.IsPaused);
                Assert.False(MasterMuted());
                Assert.True(probe.Steps > steps);
            }
            finally
            {
                // Resuming here even when an assert fails keeps a paused, muted state out of other
                // tests, and the saved time scale is put back explicitly.
                GamePause.ResumeGame();
                Time.timeScale = timeScale;
                UnityEngine.Object.DestroyImmediate(probe.gameObject);
            }
        }

        [Fact]
        public void RegisteredCallbacksGetEachEventUntilUnregistered()
        {
            var events = new List<string>();
            var axis = new List<float>();
            var list = new RewiredInputActionList();
            // The "down?" and "up?" labels record a callback that ran while the event data did not
            // report the matching edge, so the exact sequence assertion catches that case.
            list.RegisterButtonJustPressed(d => events.Add(d.GetButtonDown() ? "down" : "down?"), 3);
            list.RegisterButtonPressed(d => events.Add("held"), 3);
            list.RegisterButtonJustReleased(d => events.Add(d.GetButtonUp() ? "up" : "up?"), 3);
            list.RegisterButtonDoublePressed(d => events.Add("double"), 3);
            list.RegisterButtonLongPressed(d => events.Add("long"), 3);
            list.RegisterButtonChanged(d => events.Add("changed"), 3);
            list.RegisterAxis(d => axis.Add(d.GetAxis()), 0);
            try
            {
                PlayerLoopHost.Execute("press 3");
                PlayerLoopHost.RunFrames(2);
                PlayerLoopHost.Execute("release 3");
                PlayerLoopHost.RunFrames(1);
                // Two held frames give two "held" entries, and "changed" follows "down" and "up"
                // within the same frame, so the expected list requires callbacks of one frame in
                // registration order.
                Assert.Equal(new[] { "down", "held", "changed", "held", "up", "changed" }, events);

                events.Clear();
                PlayerLoopHost.Execute("tap 3");
                PlayerLoopHost.Execute("tap 3");
                PlayerLoopHost.RunFrames(4);
                // Two taps before any frame runs must yield exactly one double press; Single fails
                // on none as well as on several.
                Assert.Single(events, e => e == "double");

                events.Clear();
                PlayerLoopHost.Execute("press 3");
                // Seventy frames held must count as one long press, reported once after the
                // release.
                PlayerLoopHost.RunFrames(70);
                PlayerLoopHost.Execute("release 3");
                PlayerLoopHost.RunFrames(1);
                Assert.Single(events, e => e == "long");

                PlayerLoopHost.Execute("axis 0 0.5");
                PlayerLoopHost.RunFrames(2);
                PlayerLoopHost.Execute("axis 0 0");
                PlayerLoopHost.RunFrames(2);
                // The axis callback sees 0.5 on both deflected frames but 0 only once over the two
                // zero frames.
                Assert.Equal(new[] { 0.5f, 0.5f, 0f }, axis);

                list.UnregisterAllActions();
                events.Clear();
                axis.Clear();
                PlayerLoopHost.Execute("tap 3");
                PlayerLoopHost.Execute("axis 0 1");
                PlayerLoopHost.RunFrames(2);
                Assert.Empty(events);
                Assert.Empty(axis);
            }
            finally
            {
                // Unregistering again and zeroing axis 0 leaves input idle for other tests even
                // when an assert above fails.
                list.UnregisterAllActions();
                PlayerLoopHost.Execute("axis 0 0");
                PlayerLoopHost.RunFrames(2);
            }
        }
    }
}

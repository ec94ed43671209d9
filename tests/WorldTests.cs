/*
 * Checks that stepping the player loop makes a floating origin component recenter root objects
 * once its reference object moves far away. The shift is reported to subscribers and added to a
 * running total offset, while objects marked to be ignored stay put. Static state is restored
 * afterwards.
 */
using System.Collections.Generic;
using Falcon.World;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        [Fact]
        public void FloatingOriginShiftsRootsPastThresholdButNotBlacklisted()
        {
            var originObject = new GameObject("FloatingOrigin");
            FloatingOrigin origin = originObject.AddComponent<FloatingOrigin>();
            var player = new GameObject("Player");
            var building = new GameObject("Building");
            var sky = new GameObject("Sky");
            sky.AddComponent<FloatingOriginIgnore>();
            building.transform.position = new Vector3(100f, 5f, 50f);
            sky.transform.position = new Vector3(10f, 0f, 10f);
            origin.ReferenceObject = player.transform;
            var shifts = new List<Vector3>();
            System.Action<Vector3> onShift = shifts.Add;
            FloatingOrigin.OnOriginShiftStart += onShift;
            try
            {
                // Taken before any shift, so the check at the end shows that world-space
                // coordinates survive the recentering.
                Vector3 buildingWorld = building.transform.position.ToWorldSpace();
                PlayerLoopHost.RunFrames(1);
                Assert.Empty(shifts);

                player.transform.position = new Vector3(3000f, 100f, 0f);
                PlayerLoopHost.RunFrames(1);

                // With the player at (3000, 100, 0), the shift is (-3000, 0, 0) and y is left
                // alone. The player lands at (0, 100, 0) and the building at 100 - 3000 = -2900.
                Assert.Equal(new List<Vector3> { new Vector3(-3000f, 0f, 0f) }, shifts);
                Assert.Equal(new Vector3(0f, 100f, 0f), player.transform.position);
                Assert.Equal(new Vector3(-2900f, 5f, 50f), building.transform.position);
                Assert.Equal(new Vector3(10f, 0f, 10f), sky.transform.position);
                Assert.Equal(new Vector3(3000f, 0f, 0f), FloatingOrigin.TotalOffset);
                Assert.Equal(buildingWorld, building.transform.position.ToWorldSpace());
            }
            finally
            {
                FloatingOrigin.OnOriginShiftStart -= onShift;
                origin.ReferenceObject = null;
                origin.ResetOrigin();
                Object.DestroyImmediate(originObject);
                Object.DestroyImmediate(player);
                Object.DestroyImmediate(building);
                Object.DestroyImmediate(sky);
            }
            // These checks run after cleanup, so they show that the static offset and blacklist
            // were emptied for later tests.
            Assert.Equal(Vector3.zero, FloatingOrigin.TotalOffset);
            Assert.Empty(FloatingOrigin.Blacklist);
        }
    }
}

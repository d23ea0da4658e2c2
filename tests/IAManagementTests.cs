/*
 * Checks the braking distance for a speed drop given in m/s or in km/h; the assembly attribute
 * makes every test run one at a time.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class IAManagementTests
{
    [Fact]
    public void BrakingDistanceFollowsTheSpeedDropInMetersPerSecondAndInKmh()
    {
        IAManagement ia = new GameObject("IA").AddComponent<IAManagement>();

        Assert.Equal(0.05f * 100 / 0.3f, ia.GetBreakingDistanceMetersFromMS(20, 10), 3);
        // 72 and 36 km/h equal 20 and 10 m/s, so the km/h call must give the same distance as the
        // m/s call above.
        Assert.Equal(0.05f * 100 / 0.3f, ia.GetBreakingDistanceMetersFromKMH(72, 36), 3);
        Assert.Equal(0f, ia.GetBreakingDistanceMetersFromMS(10, 20));
        Assert.Equal(0f, ia.GetBreakingDistanceMetersFromKMH(36, 72));
    }
}

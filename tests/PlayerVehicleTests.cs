/*
 * Exercises the truck's driving rules through a scripted level, in which each test sets inputs on
 * the shared GameManager and then calls level.Run for a span of time with a fed-in wheel speed.
 * The tests then read torques, friction, steer angles, camera state and sounds back from the
 * wheels and components. Because GameManager.Instance, SoundManager.Instance and
 * NGUITools.soundVolume are shared across tests, the assembly attribute turns off parallel runs so
 * tests do not race on that state. Most tests rely on earlier frames: a shift, a stuck countdown
 * or a brake ramp only shows after enough Run time.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the truck does, each through the example's level and frame loop, then the rules it rests on.
/// </summary>
public class PlayerVehicleTests {
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets a fresh Level, while controls
    /// stays the same singleton object in every test.
    /// </summary>
    private readonly Level level = new Level();
    private readonly GameManager controls = GameManager.Instance;
    /// <summary>
    /// Wheel indices as the tests use them: 0 and 1 are the front wheels, 2 and 3 the rear, with 3
    /// at the back right.
    /// </summary>
    private readonly PlayerVehicle truck;
    private readonly WheelCollider[] wheels;

    public PlayerVehicleTests() {
        truck = level.player;
        wheels = level.wheels;
    }

    private static void AssertNear(Vector3 expected, Vector3 actual) {
        // Compares by distance, not per component, with a 1e-3 tolerance; on failure the message
        // shows the actual vector.
        Assert.True((expected - actual).magnitude < 1e-3f, $"({actual.x}, {actual.y}, {actual.z})");
    }

    private void RespawnNow() {
        // The respawn only takes effect after the level runs, so a short 0.04 s run follows before
        // any position is read.
        truck.Respawn(0);
        level.Run(0.04f, 0);
    }

    #region 1 START OF A LEVEL

    [Fact]
    public void StartPlaysEngineLoopPlacesCameraAndSavesStartPose() {
        Assert.True(SoundManager.Instance.GetMusicState());
        Assert.Same(level.vehicle.cameraTarget.transform, level.follow.target);
        Assert.Equal(truck.startCameraHeight, level.mainCamera.transform.position.y);
        Assert.Equal(truck.centerOfMass.localPosition, truck.rigidbody.centerOfMass);
        // At the start, the goal count reads -1 and no goal areas are listed.
        Assert.Equal(-1, controls.currentGoals);
        Assert.Empty(controls.goalAreas);

        level.truck.transform.position = new Vector3(7, 0, 7);
        RespawnNow();
        AssertNear(Vector3.zero, level.truck.transform.position);
    }

    #endregion

    #region 2 DRIVE FORWARD

    [Fact]
    public void ForwardDrivesFrontWithThirtyPercentRearMoreWithTrailerAndCutsAboveLimit() {
        controls.accelerating = true;
        // The second Run argument acts as the wheel speed fed in, as the RPM test shows: 100 gives
        // GetRPM() == 100 * GearRatio[0].
        level.Run(0.1f, 100);
        float drive = truck.EngineTorque / truck.GearRatio[truck.CurrentGear];
        Assert.Equal(drive, wheels[0].motorTorque);
        // Rear drive is 30% of the front, e.g. a front torque of 200 gives 60 at the rear.
        Assert.Equal(drive * .3f, wheels[3].motorTorque, 4);
        level.Run(0.02f, 501);
        Assert.Equal(0, wheels[0].motorTorque);

        truck.AttachTrailer(level.trailer.transform);
        level.Run(0.02f, 100);
        // With a trailer attached, drive rises to 1.5x, and it is already cut at a wheel speed of
        // 400, below the 501 used without the trailer.
        Assert.Equal(1.5f * truck.EngineTorque / truck.GearRatio[truck.CurrentGear], wheels[1].motorTorque, 4);
        level.Run(0.02f, 400);
        Assert.Equal(0, wheels[1].motorTorque);
    }

    [Fact]
    public void ForwardWhileRollingBackwardBrakesRearAndLosesSidewaysGrip() {
        controls.accelerating = true;
        controls.steer = 200;
        level.Run(0.1f, -300);
        // Accelerating while rolling backward at -300 puts 30 of brake torque on the rear and
        // turns on the back light.
        Assert.Equal(30, wheels[2].brakeTorque);
        Assert.True(truck.backLight.enabled);
        WheelFrictionCurve sideways = wheels[0].sidewaysFriction;
        Assert.True(sideways.stiffness < 1, sideways.stiffness.ToString());
        Assert.Equal(0.2f, sideways.extremumSlip);
        Assert.Equal(0.5f, sideways.asymptoteSlip);
    }

    #endregion

    #region 3 BRAKE AND REVERSE

    [Fact]
    public void ReverseBrakesWhileRollingForwardThenDrivesBackwardWithReverseCamera() {
        // One idle frame runs first so the engine-start frame passes before the inputs are set.
        level.Run(0.02f, 0);
        controls.accelerating = true;
        // controls.currentGear = 1 selects reverse here. This is separate from truck.CurrentGear,
        // which is the gearbox gear.
        controls.currentGear = 1;
        level.Run(0.1f, 250);
        // Reverse while rolling forward at 250 brakes with 50 and plays the "brakes" clip.
        Assert.Equal(50, wheels[3].brakeTorque);
        Assert.True(truck.backLight.enabled);
        Assert.Equal("brakes", level.truck.GetComponent<AudioSource>().clip.name);

        level.Run(0.1f, -100);
        float drive = -truck.EngineTorque / truck.GearRatio[truck.CurrentGear];
        foreach(WheelCollider wheel in wheels) {
            Assert.Equal(drive, wheel.motorTorque);
        }
        // Reverse views sit three indices above their forward views: 0 maps to 3, and 1 maps to 4.
        Assert.Equal(3, controls.GetCurrentCameraIndex());
        Assert.Same(level.vehicle.cameraTargetReverse.transform, level.follow.target);

        controls.currentGear = 0;
        level.Run(0.1f, 100);
        Assert.Equal(0, controls.GetCurrentCameraIndex());
        Assert.Same(level.vehicle.cameraTarget.transform, level.follow.target);
        // Returning to the follow view leaves the camera unparented.
        Assert.Null(level.mainCamera.transform.parent);
    }

    [Fact]
    public void FixedViewSwitchesToItsReverseViewAndBackWhereTheCameraStays() {
        controls.SetCurrentCameraIndex(1);
        controls.accelerating = true;
        controls.currentGear = 1;
        level.Run(0.1f, -100);
        Assert.Equal(4, controls.GetCurrentCameraIndex());
        // In the fixed reverse view, the camera is parented to the truck.
        Assert.Same(level.truck.transform, level.mainCamera.transform.parent);

        controls.currentGear = 0;
        level.Run(0.5f, 100);
        Assert.Equal(1, controls.GetCurrentCameraIndex());
        Assert.Null(level.follow.target);
        // Back in fixed view 1, the follow script has no target and the camera rests at
        // cameraTransform2.
        AssertNear(level.vehicle.cameraTransform2.position, level.mainCamera.transform.position);
    }

    #endregion

    #region 4 COAST

    [Fact]
    public void CoastingCutsDriveAndHolds() {
        controls.accelerating = true;
        level.Run(0.1f, 100);
        controls.accelerating = false;
        level.Run(0.1f, 10);
        foreach(WheelCollider wheel in wheels) {
            Assert.Equal(0, wheel.motorTorque);
        }
        // Coasting leaves no drive and holds the wheels with 10 of brake torque.
        Assert.Equal(10, wheels[1].brakeTorque);
        Assert.Equal(10, wheels[2].brakeTorque);
    }

    [Fact]
    public void CoastingPausesTheStuckCountdown() {
        DontGoThroughThings protector = level.truck.GetComponent<DontGoThroughThings>();
        controls.accelerating = true;
        // Stuck countdown check: 2 s accelerating, 5 s coasting and 0.8 s accelerating leave the
        // protector enabled, because the coasting time does not count. Another 0.3 s, which makes
        // 3.1 s of accelerating in total, disables it.
        level.Run(2f, 0);
        controls.accelerating = false;
        level.Run(5f, 0);
        controls.accelerating = true;
        level.Run(0.8f, 0);
        Assert.True(protector.enabled);
        level.Run(0.3f, 0);
        Assert.False(protector.enabled);
    }

    #endregion

    #region 5 ENGINE AND GEARBOX

    [Fact]
    public void EngineRpmFollowsWheelsAndGearboxShifts() {
        controls.accelerating = true;
        level.Run(0.02f, 100);
        Assert.Equal(100 * truck.GearRatio[0], truck.GetRPM());
        Assert.NotEqual(0, truck.wheelTransforms[2].localEulerAngles.x);

        // A wheel speed of 400 shifts up to gear 1, and 150 shifts back down to gear 0.
        level.Run(0.02f, 400);
        Assert.Equal(1, truck.CurrentGear);
        level.Run(0.02f, 150);
        Assert.Equal(0, truck.CurrentGear);
    }

    #endregion

    #region 6 STEERING

    [Fact]
    public void FrontSteersAgainstTheWheelLessAtHighRpmAndRearCounterSteers() {
        controls.steer = 100;
        level.Run(0.02f, 50);
        // Steering of 100 at low speed turns the front wheels against the input to -4 and
        // counter-steers the rear to +2. At a wheel speed of 250, the front angle falls below 1
        // degree.
        Assert.Equal(-4f, wheels[0].steerAngle, 3);
        Assert.Equal(2f, wheels[2].steerAngle, 3);
        level.Run(0.02f, 250);
        Assert.True(Mathf.Abs(wheels[0].steerAngle) < 1, wheels[0].steerAngle.ToString());
    }

    [Fact]
    public void IceUnderTheBackRightWheelSteersOnlyThatWheelHarder() {
        // This pose puts only the back-right wheel on ice, so the front pair stays equal and wheel
        // 3 turns twice as far as wheel 2.
        level.truck.transform.position = new Vector3(14.5f, 0, 6.5f);
        controls.steer = 100;
        level.Run(0.04f, 50);
        Assert.Equal(wheels[0].steerAngle, wheels[1].steerAngle);

        level.Run(0.04f, -50);
        Assert.Equal(-2 * wheels[2].steerAngle, -wheels[3].steerAngle, 4);
    }

    #endregion

    #region 7 GROUND AND ICE

    [Fact]
    public void WheelOverIceGetsIceFrictionSteersHarderAndItsVisualWheelTurns() {
        level.truck.transform.position = new Vector3(14.5f, 0, -3.5f);
        controls.steer = 100;
        level.Run(0.1f, 50);
        // The iced wheel gets a sideways stiffness of .001, and the wheel off the ice keeps its
        // own value.
        Assert.Equal(.001f, wheels[1].sidewaysFriction.stiffness);
        Assert.NotEqual(.001f, wheels[0].sidewaysFriction.stiffness);
        Assert.Equal(2 * wheels[0].steerAngle, wheels[1].steerAngle, 4);
        // Unity reports localEulerAngles in 0..360, so a negative steer angle wraps, e.g. -8 reads
        // back as 352.
        Assert.Equal(360 + wheels[1].steerAngle, truck.wheelTransforms[1].parent.localEulerAngles.y, 2);
    }

    [Fact]
    public void WheelsOverNothingHangAndShiftTheCentreOfMass() {
        // At x = 50 no ground is under the truck. The visual wheels hang at heights 0.8 and 0.4,
        // and the centre of mass shifts to x = -0.2.
        level.truck.transform.position = new Vector3(50, 0, 0);
        level.Run(2f, 0);
        Assert.Equal(0.8f, truck.wheelTransforms[0].position.y, 3);
        Assert.Equal(0.4f, truck.wheelTransforms[1].position.y, 3);
        Assert.Equal(-0.2f, truck.rigidbody.centerOfMass.x, 3);
    }

    #endregion

    #region 8 AIR TIME AND LANDING

    private void Jump() {
        controls.accelerating = true;
        level.Run(0.1f, 100);
        // A high centre of mass and a lift to y = 5 put the truck in the air, so the test can see
        // whether airborne handling restores the saved centre of mass.
        truck.rigidbody.centerOfMass = new Vector3(0, 3, 0);
        level.truck.transform.position = new Vector3(0, 5, 0);
        level.Run(0.6f, 100);
    }

    [Fact]
    public void AirborneResetsCentreOfMassAndLandingSkidsUntilGripReturns() {
        Jump();
        Assert.Equal(truck.centerOfMass.localPosition, truck.rigidbody.centerOfMass);

        level.truck.transform.position = Vector3.zero;
        level.Run(0.04f, 100);
        float skid = wheels[0].sidewaysFriction.stiffness;
        Assert.True(skid < 0.5f, skid.ToString());
        // Right after landing, both frictions drop. After 2 s, forward stiffness is back to 1 and
        // sideways grip has risen above the landing value.
        Assert.True(wheels[0].forwardFriction.stiffness < 0.1f);
        level.Run(2f, 100);
        Assert.Equal(1, wheels[0].forwardFriction.stiffness);
        Assert.True(wheels[0].sidewaysFriction.stiffness > skid);
    }

    [Fact]
    public void ChassisContactKeepsTheTruckFromBeingAirborne() {
        // A chassis collision keeps the truck counted as grounded, so the raised centre of mass
        // from Jump stays in place.
        level.truck.SendMessage("OnCollisionEnter");
        Jump();
        Assert.NotEqual(truck.centerOfMass.localPosition, truck.rigidbody.centerOfMass);
    }

    #endregion

    #region 9 WHEELIE

    [Fact]
    public void WheelieLiftsTheFrontInFirstGear() {
        controls.wheelie = true;
        level.Run(0.1f, 50);
        // A wheelie forces gear 1 and gives the body an upward velocity.
        Assert.Equal(1, truck.CurrentGear);
        Assert.True(truck.rigidbody.velocity.y > 0);
    }

    #endregion

    #region 10 STUCK AND RESPAWN

    [Fact]
    public void StuckWhileAcceleratingRespawnsAtTheCheckpointThenPhysicsReturns() {
        level.truck.transform.position = new Vector3(5, 0, 0);
        controls.accelerating = true;
        level.Run(3.1f, 0);
        // After 3.1 s of accelerating with no wheel speed, the protector is switched off.
        Assert.False(level.truck.GetComponent<DontGoThroughThings>().enabled);

        controls.accelerating = false;
        // Releasing the accelerator then respawns the truck at the start pose with no drive, its
        // collider off and its body kinematic. 0.2 s later, collider, physics and protector are
        // all back on.
        level.Run(0.2f, 0);
        AssertNear(Vector3.zero, level.truck.transform.position);
        Assert.Equal(0, wheels[0].motorTorque);
        Assert.False(truck.collider.enabled);
        Assert.True(truck.rigidbody.isKinematic);

        level.Run(0.2f, 0);
        Assert.True(level.truck.GetComponent<DontGoThroughThings>().enabled);
        Assert.True(truck.collider.enabled);
        Assert.False(truck.rigidbody.isKinematic);
    }

    #endregion

    #region 11 CHECKPOINTS

    [Fact]
    public void CheckpointSaveKeepsThePoseUnlessTilted() {
        level.truck.transform.position = new Vector3(5, 0, 5);
        truck.CheckpointSave();
        level.truck.transform.position = new Vector3(9, 0, 9);
        // An 80-degree roll counts as tilted, so this second save is ignored and the respawn lands
        // upright at (5, 0, 5).
        level.truck.transform.rotation = Quaternion.Euler(0, 0, 80);
        truck.CheckpointSave();
        RespawnNow();
        AssertNear(new Vector3(5, 0, 5), level.truck.transform.position);
        AssertNear(Vector3.up, level.truck.transform.up);
    }

    #endregion

    #region 12 TRAILER

    [Fact]
    public void AttachTrailerCouplesAndRaisesTheCamera() {
        truck.AttachTrailer(level.trailer.transform);
        AssertNear(level.trailer.transform.position, level.truck.transform.FindChild("TrailerConnector").position);
        Assert.Same(truck.rigidbody, level.trailer.GetComponent<ConfigurableJoint>().connectedBody);
        Assert.False(level.trailer.GetComponent<Rigidbody>().isKinematic);
        Assert.True(truck.HasTrailer());

        level.Run(1f, 0);
        // After 1 s with the trailer attached, the follow offset reaches idealTrailerCameraHeight
        // in height and 15 in depth.
        Assert.Equal(truck.idealTrailerCameraHeight, level.follow.offset.y);
        Assert.Equal(15, level.follow.offset.z);
    }

    #endregion

    #region 13 HAND BRAKE

    [Fact]
    public void HandBrakeRampsToHundredFortyInGearZeroAndReleaseLeavesTen() {
        controls.accelerating = true;
        // A wheel speed of 400 shifts up first, so the test can check that the hand brake drops
        // back to gear 0.
        level.Run(0.02f, 400);
        controls.accelerating = false;
        truck.PressBrake();
        level.Run(0.6f, 0);
        foreach(WheelCollider wheel in wheels) {
            // After 0.6 s of ramping, every wheel's brake torque lies between 70 and 140.
            Assert.InRange(wheel.brakeTorque, 70, 140);
        }
        Assert.Equal(0, truck.CurrentGear);
        truck.FullStop();
        // FullStop sets wheel 0 to 140 * 0.6 = 84.
        Assert.Equal(140 * 0.6f, wheels[0].brakeTorque, 1);

        truck.ReleaseBrake();
        foreach(WheelCollider wheel in wheels) {
            // Releasing the brake leaves the same holding torque of 10 that coasting uses.
            Assert.Equal(10, wheel.brakeTorque);
        }
    }

    #endregion

    #region 14 WHEEL TURN SPIN

    [Fact]
    public void WheelTurnSpinTurnsFrontAndBackOppositeWaysClamped() {
        // Spin is clamped by its limit: 100 with a limit of 1.5 gives -1.5 at the front and +1.5
        // at the rear.
        truck.AddWheelTurnSpin(100, 1.5f);
        Assert.Equal(-1.5f, wheels[0].steerAngle);
        Assert.Equal(1.5f, wheels[3].steerAngle);

        level.Run(0.02f, 50);
        truck.AddWheelTurnSpin(10, 5);
        // After a frame has run, a spin of 10 scales by Level.STEP, giving +10·STEP on wheel 1 and
        // -10·STEP on wheel 2.
        Assert.Equal(10 * Level.STEP, wheels[1].steerAngle, 4);
        Assert.Equal(-10 * Level.STEP, wheels[2].steerAngle, 4);
    }

    #endregion

    #region 15 SOUNDS

    [Fact]
    public void EngineStartsOnFirstFrameAndStopsOutsideTheActionPhase() {
        AudioSource own = level.truck.GetComponent<AudioSource>();
        level.Run(0.02f, 0);
        Assert.Equal("sfx_engineStartNew", own.clip.name);

        NGUITools.soundVolume = 0;
        // With the volume at zero, StopSound leaves the engine source playing. With volume 1, it
        // stops it, and a horn played through SoundManager does not restart it.
        truck.StopSound();
        NGUITools.soundVolume = 1;
        Assert.True(own.isPlaying);
        truck.StopSound();
        Assert.False(own.isPlaying);
        SoundManager.Instance.PlaySound("horn", level.truck);
        Assert.False(own.isPlaying);

        // Clearing the state leaves the action phase, and the next frame turns the music off.
        controls.stateManager.SetState(null);
        level.Run(0.02f, 0);
        Assert.False(SoundManager.Instance.GetMusicState());
    }

    #endregion
}

/*
 * Checks single rules of the example, one at a time, inside this process. CineActionTests builds
 * its own two-level scene through Host with no Play base and runs one cinematic step on one
 * target. The other classes start a fresh example through Play, move to the game menu, a training
 * race or the sandbox, and then call GameMaster, AI, input and camera members directly, private
 * ones through reflection. Results are read from fields, PlayerPrefs, QualitySettings, the screen
 * text or the captured console.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CineActionTests
{
    /// <summary>
    /// Set by the level builder each time Run loads the Cine level, so it holds the target of the
    /// latest run only.
    /// </summary>
    static GameObject s_target;

    // A scene of one inactive target and one step of the given kind, run for a frame.
    static CineAction Run(CineAction.Action action, bool targetActive, params string[] arguments)
    {
        // Assigned inside the level builder; once Host.Frame returns it holds the step of the
        // loaded scene.
        CineAction step = null;
        Host.Reset();
        Host.AddLevel("Cine", () =>
        {
            s_target = new GameObject("Target");
            BootDemo receiver = s_target.AddComponent<BootDemo>();
            // The receiver starts disabled only for the activate-component kind, so that enabling
            // it can be seen; every other kind finds it enabled.
            receiver.enabled = action != CineAction.Action.e_ActivateComponent;
            s_target.active = targetActive;
            step = new GameObject("Step").AddComponent<CineAction>();
            receiver.m_cine1 = step.transform;
            step.m_action = action;
            step.m_targets = new[] { s_target.transform };
            step.m_arguments = arguments;
            // With 0.11 s, the chained step in the second test starts on the seventh frame,
            // counting Run's own.
            step.m_duration = 0.11f;
        });
        // An empty level the load-level steps can switch to.
        Host.AddLevel("Next", () => { });
        Host.LoadLevel("Cine");
        // The single frame in which the step acts.
        Host.Frame();
        return step;
    }

    [Fact]
    public void EachActionKindActsOnItsTargetsOnTheFirstFrame()
    {
        Run(CineAction.Action.e_Activate, false);
        Assert.True(s_target.active);
        Run(CineAction.Action.e_DesActivate, true);
        Assert.False(s_target.active);
        // The component steps turn the named component on or off and leave its object as it is.
        Run(CineAction.Action.e_ActivateComponent, true, "NoSuchComponent", "BootDemo");
        Assert.True(s_target.GetComponent<BootDemo>().enabled);
        Run(CineAction.Action.e_DesactivateComponent, true, "NoSuchComponent");
        // Disabling an unknown name leaves the component as it was.
        Assert.True(s_target.GetComponent<BootDemo>().enabled);
        Run(CineAction.Action.e_DesactivateComponent, true, "BootDemo");
        Assert.False(s_target.GetComponent<BootDemo>().enabled);
        Assert.True(s_target.active);
        // A load step with two arguments loads nothing; with exactly one it loads that level.
        Run(CineAction.Action.e_LoadLevel, true, "Next", "Extra");
        Assert.Equal("Cine", Host.level);
        Run(CineAction.Action.e_LoadLevel, true, "Next");
        Assert.Equal("Next", Host.level);

        // Console output is captured here, since this class has no Play base doing it.
        var log = new System.IO.StringWriter();
        System.Console.SetOut(log);
        Run(CineAction.Action.e_SendMessageTo, true, "BootDemo");
        // With only a component name no method is called and nothing is printed; the second
        // argument names the method, whose call prints.
        Assert.Equal("", log.ToString());
        Run(CineAction.Action.e_SendMessageTo, true, "BootDemo", "BloomADonf");
        Assert.Contains("in BloomADonf() ...", log.ToString());
    }

    [Fact]
    public void TheNextStepStartsOnTheFirstFrameAfterTheDurationAndEnablingAgainReplays()
    {
        CineAction step = Run(CineAction.Action.e_DesActivate, true);
        CineAction next = new GameObject("Next").AddComponent<CineAction>();
        next.m_action = CineAction.Action.e_JustWait;
        next.gameObject.active = false;
        step.m_next_cineaction = next.transform;
        step.m_then_desactivate = true;
        // Run's frame plus these five keep the next step inactive; the frame after them starts it
        // and, with m_then_desactivate set, disables this step.
        for (int i = 1; i < 6; i++) Host.Frame();
        Assert.False(next.gameObject.active);
        Host.Frame();
        Assert.True(next.gameObject.active);
        Assert.False(step.enabled);

        // Enabling the finished step again makes it act on its next frame, so the target is
        // deactivated a second time.
        s_target.active = true;
        step.enabled = true;
        Host.Frame();
        Assert.False(s_target.active);
    }
}

public class MenuRuleTests : Play
{
    [Fact]
    public void TrackSelectionStaysInTheListHidesItsEndsAndIsLockedPastTrackTwo()
    {
        ToMenuGame();
        Do("click Training");
        // The button objects are kept so they can be clicked directly, even while a button is
        // hidden from the screen.
        GameObject prev = Host.Find("/GUI/SelectTrack/GUISelectPrevTRACK"), next = Host.Find("/GUI/SelectTrack/GUISelectNextTRACK");
        Assert.DoesNotContain("button [<]", Screen);
        // Previous on the first track keeps the index at 0.
        prev.SendMessageUpwards("GUIButtonMouseClick", prev);
        Assert.Equal(0, Master.m_current_track);
        Do("click >");
        Assert.Contains("button [<]", Screen);
        Assert.DoesNotContain("button [locked]", Screen);
        Do("click >");
        // Two steps right reach index 2, the first track shown as locked.
        Assert.Contains("texture vignette-Track03", Screen);
        Assert.Contains("button [locked]", Screen);
        Do("click >");
        Assert.DoesNotContain("button [>]", Screen);
        // Next on the last track, index 3, keeps the index there.
        next.SendMessageUpwards("GUIButtonMouseClick", next);
        Assert.Equal(3, Master.m_current_track);
    }

    [Fact]
    public void OptionsMapEachQualityAndShadowChoiceAndCutTheNicknameAt15()
    {
        ToMenuGame();
        Do("click Options", "type abcdefghijklmnopqrst");
        // Twenty typed letters are cut to the first fifteen, both in GameMaster and in the saved
        // nickname.
        Assert.Equal("abcdefghijklmno", Master.m_MyName);
        Assert.Equal("abcdefghijklmno", PlayerPrefs.GetString("nickname"));
        Do("click >>");
        string[] qualities = { "Fastest", "Simple", "Good", "Fanstastic" };
        QualityLevel[] levels = { QualityLevel.Fastest, QualityLevel.Simple, QualityLevel.Good, QualityLevel.Fantastic };
        // The saved quality is the index in these arrays, from 3 for Fantastic down to 0 for
        // Fastest; the button labels are written as the screen shows them.
        for (int i = 3; i >= 0; i--)
        {
            Do("click " + qualities[i]);
            Assert.Equal(levels[i], QualitySettings.currentLevel);
            Assert.Equal(i, PlayerPrefs.GetInt("quality"));
        }
        string[] shadows = { "No Shadows", "Average", "Far" };
        float[] distances = { 0, 60, 80 };
        for (int i = 0; i < 3; i++)
        {
            // (i + 2) % 3 clicks Far, No Shadows, then Average, expecting distances of 80, 0 and
            // 60.
            Do("click " + shadows[(i + 2) % 3]);
            Assert.Equal(distances[(i + 2) % 3], QualitySettings.shadowDistance);
        }
        Do("click <<");
        // Back leads to the details window where the nickname was typed.
        Assert.Contains("window Enter your details:", Screen);
    }
}

public class KongTests : Play
{
    [Fact]
    public void SignInBeforeGameExistsKeepsTheUserAndTellsNobody()
    {
        // No menu helper runs first, so the message arrives while the /Game object does not exist
        // yet; id and name come from the "|"-separated fields.
        Do("send MyUnityObject OnKongregateUserSignedIn 12|bob|abc");
        Kong kong = GameObject.Find("/MyUnityObject").GetComponent<Kong>();
        Assert.Equal(12, kong.userId);
        Assert.Equal("bob", kong.username);
        Assert.Equal("", PlayerPrefs.GetString("nickname"));
        Assert.DoesNotContain("Error", log.ToString());
    }
}

public class RaceRuleTests : Play
{
    [Fact]
    public void CheckpointsCountOnlyInOrderAndTheFinishRanksACarOnce()
    {
        ToTrainingRace();
        // Slot 7 is the local player's car in a training race.
        Transform car = Car(7);
        var checkpoint = RaceTrigger.RaceTriggerType.e_CheckpointTrigger;
        var finish = RaceTrigger.RaceTriggerType.e_RaceCompleteTrigger;
        Master.OnRaceTrigger(car, checkpoint, 1);
        // Checkpoint 1 before checkpoint 0 is ignored, leaving the car at -1.
        Assert.Equal(-1, Master.m_players[7].m_current_racetrigger);
        Master.OnRaceTrigger(car, checkpoint, 0);
        Master.OnRaceTrigger(car, checkpoint, 0);
        // Passing checkpoint 0 twice counts once.
        Assert.Equal(0, Master.m_players[7].m_current_racetrigger);
        Master.OnRaceTrigger(car, finish, 3);
        // The finish after checkpoint 0 alone ranks nobody.
        Assert.Empty(Master.m_rankings);
        Master.OnRaceTrigger(car, checkpoint, 1);
        Master.OnRaceTrigger(car, checkpoint, 2);
        Master.OnRaceTrigger(car, finish, 3);
        Master.OnRaceTrigger(car, finish, 3);
        // After checkpoints 1 and 2 the finish ranks the car, and crossing it again adds no second
        // entry.
        Assert.Single(Master.m_rankings);
        Assert.True(car.GetComponent<VehicleScript>().bforcebreak);
        // A transform that is no player's car changes no ranking.
        Master.OnRaceTrigger(Host.Find("/Ground").transform, checkpoint, 0);
        Assert.Single(Master.m_rankings);
    }

    [Fact]
    public void RankPointsFallByFinishingPlaceAndOnlyTheLocalPlayerGetsAPointsLine()
    {
        ToTrainingRace();
        Master.OnRaceCompleteForPlayer(0);
        Master.OnRaceCompleteForPlayer(1);
        Do("wait 0.02");
        Assert.Contains("label 2-IA", Screen);
        // Only AI cars have finished, so no points line shows yet.
        Assert.DoesNotContain("Points added", Screen);
        Master.OnRaceCompleteForPlayer(7);
        Do("wait 0.02");
        // The local player, third, gets 8 points, shown on its own line only.
        Assert.Contains("label 1-IA\nlabel 2-IA\nlabel 3-" + Master.m_MyName + "**=>  +8 Points added**", Screen);
    }

    [Fact]
    public void GearboxShiftsUpWithRpmAndThrottleDownOneASecondAndByHandAfterG()
    {
        ToTrainingRace();
        VehicleScript car = Car(7).GetComponent<VehicleScript>();
        Do("hold up 3");
        int top = car.CurrentGear;
        // Three seconds of full throttle shift up to at least second gear.
        Assert.True(top >= 2);
        Do("wait 1");
        // A second off the throttle drops exactly one gear.
        Assert.Equal(top - 1, car.CurrentGear);
        // After g the gearbox is manual, so two more seconds of throttle leave the gear alone.
        Do("key g", "hold up 2");
        Assert.Equal(top - 1, car.CurrentGear);
        Do("key f");
        Assert.Equal(top, car.CurrentGear);
        Do("key d");
        // f shifts up by hand; d straight after it is ignored, and after a second's wait it shifts
        // down.
        Assert.Equal(top, car.CurrentGear);
        Do("wait 1", "key d");
        Assert.Equal(top - 1, car.CurrentGear);
        Do("key g");
        // A second g turns the automatic gearbox back on.
        Assert.True(car.IsAutGearBox);
    }
}

public class DriverRuleTests : Play
{
    /// <summary>
    /// A bare car: a speed on its VehicleScript and a disabled AI component, whose
    /// m_distanceToOptimalPath the avoidance unit reads.
    /// </summary>
    static Transform Vehicle(string name, float z, float kmh)
    {
        var g = new GameObject(name);
        g.transform.position = new Vector3(0, 0, z);
        g.AddComponent<VehicleScript>().CurrentVelocityKMH = kmh;
        g.AddComponent<VehicleControlIA>().enabled = false;
        return g.transform;
    }

    [Fact]
    public void AnActionIsKeptOnceForEachNameAndAxisSoThrottleAndHandbrakeStayApart()
    {
        var input = new GameObject("Input").AddComponent<InputManager>();
        InputManager.Action throttle = input.AddAction("Accelerate", "Vertical");
        // The same name and axis give back the same action; another axis gives a separate one.
        Assert.Same(throttle, input.AddAction("Accelerate", "Vertical"));
        Assert.NotSame(throttle, input.AddAction("Accelerate", string.Empty));
    }

    [Fact]
    public void AvoidanceUnitPassesASlowerCarBesideItAndWaitsAfterAnAbort()
    {
        Host.Reset();
        for (int i = 0; i < 150; i++) Host.Frame();
        Transform me = Vehicle("Me", -20, 80), slow = Vehicle("Slow", 0, 50);
        var unit = new AvoidanceUnit(me);
        // A car faster than Me, 100 against 80 km/h, is not taken on, nor is a slower one 3 off
        // its optimal path.
        unit.Init(Vehicle("Fast", 0, 100), e_direction.eRight);
        slow.GetComponent<VehicleControlIA>().m_distanceToOptimalPath = 3;
        unit.Init(slow, e_direction.eRight);
        Assert.False(unit.IsActive());

        slow.GetComponent<VehicleControlIA>().m_distanceToOptimalPath = 0;
        unit.Init(slow, e_direction.eRight);
        Assert.True(unit.IsActive());
        unit.Update();
        // The first target is 5 to the chosen side of the slower car and 5 behind it: x = 0 + 5, z
        // = 0 - 5.
        Assert.Equal(new Vector3(5, 0, -5), unit.getTarget());
        me.position = new Vector3(5, 0, -4);
        unit.Update();
        // Once Me is near the first target, the second lies 5 ahead of the slower car, at z = 5.
        Assert.Equal(new Vector3(5, 0, 5), unit.getTarget());
        me.position = new Vector3(5, 0, 6);
        unit.Update();
        // Past the second target, at z = 6, the pass is finished.
        Assert.True(unit.HasFinished());

        unit.Init(slow, e_direction.eLeft);
        unit.Update();
        // The left side puts the targets at x = -5.
        Assert.Equal(new Vector3(-5, 0, -5), unit.getTarget());
        slow.GetComponent<VehicleScript>().CurrentVelocityKMH = 90;
        unit.Update();
        // The slower car speeding up to 90, above Me's 80 km/h, aborts the pass.
        Assert.False(unit.IsActive());
        slow.GetComponent<VehicleScript>().CurrentVelocityKMH = 50;
        unit.Init(slow, e_direction.eLeft);
        // Right after an abort, the same car at its old speed is refused.
        Assert.False(unit.IsActive());
    }

    // The first AI car of a training race a few frames in, and one of its own steps run on it.
    VehicleControlIA RacingAI()
    {
        ToTrainingRace();
        Do("wait 0.1");
        // Car(0) is the first AI car; a tenth of a second in, its AI has run.
        return Car(0).GetComponent<VehicleControlIA>();
    }

    static void Step(VehicleControlIA ai, string method)
    {
        // Calls a private parameterless method by name; a wrong name gives a null MethodInfo and a
        // NullReferenceException.
        typeof(VehicleControlIA).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ai, null);
    }

    [Fact]
    public void ASharpTurnToEitherSideSlowsTheAIAndPullsItsHandbrake()
    {
        VehicleControlIA ai = RacingAI();
        ai.m_FrontAvoidance = ai.m_isOvertaking = false;
        ai.m_distance_to_current_objective = 100;
        ai.m_angle_to_current_objective = -60;
        ai.m_current_vehicle.CurrentVelocityKMH = 3;
        Step(ai, "_ComputeIdealSpeed");
        // At 3 km/h the 60-degree turn halves the throttle without the handbrake; at 50 km/h the
        // handbrake is pulled fully.
        Assert.Equal(0.5f, ai.m_VerticalAxis);
        Assert.Equal(0f, ai.m_HBrake);
        ai.m_current_vehicle.CurrentVelocityKMH = 50;
        Step(ai, "_ComputeIdealSpeed");
        Assert.Equal(1f, ai.m_HBrake);
    }

    [Fact]
    public void AvoidanceSteeringReachesTheCarAndAFrontCarAfterAnotherEventStartsAnOvertake()
    {
        VehicleControlIA ai = RacingAI();
        Car(0).rotation = Quaternion.identity;
        Car(1).rigidbody.velocity = new Vector3(5, 0, 10);
        // Car(0) faces along z, and its one event is Car(1) 3 ahead on its left, moving at (5, 0,
        // 10).
        ai.m_IA_EventList = new List<IAEvent> { new IAEvent { m_position = e_position.eFront, m_direction = e_direction.eLeft, m_distance = 3, m_object = Car(1) } };
        ai.m_angle_to_current_objective = -20;
        ai.m_HorizontalAxis = ai.m_HorizontalAxis_Old = 0;
        Step(ai, "_ComputeAvoidance");
        Step(ai, "_SetInputs");
        Assert.True(ai.m_LeftAvoidance);
        // Avoiding on the left steers right, a positive horizontal axis.
        Assert.True(ai.m_HorizontalAxis > 0);

        ai.m_current_vehicle.CurrentVelocityKMH = 80;
        Car(2).GetComponent<VehicleScript>().CurrentVelocityKMH = 40;
        Car(2).GetComponent<VehicleControlIA>().m_distanceToOptimalPath = 0;
        // The front car comes after another event in the list; Me at 80 km/h is faster than Car(2)
        // at 40 on its optimal path.
        ai.m_IA_EventList = new List<IAEvent>
        {
            new IAEvent { m_position = e_position.eback, m_direction = e_direction.eCenter, m_object = Car(1) },
            new IAEvent { m_position = e_position.eFront, m_direction = e_direction.eRight, m_object = Car(2) },
        };
        Step(ai, "_ComputeOvertake");
        Assert.True(ai.m_isOvertaking);
    }

    [Fact]
    public void OnlyAnUnbrokenSlowSpellMakesTheAIStuck()
    {
        VehicleControlIA ai = RacingAI();
        for (int i = 0; i < 120; i++)
        {
            // The one 50 km/h step at 60 breaks the slow spell: 60 slow steps come before it and
            // 59 after, neither enough.
            ai.m_current_vehicle.CurrentVelocityKMH = i == 60 ? 50 : 0;
            Step(ai, "_SetInputs");
        }
        Assert.False(ai.m_isStuck);
        for (int i = 0; i < 50; i++) Step(ai, "_SetInputs");
        // Fifty more slow steps make 109 unbroken ones, enough to be stuck.
        Assert.True(ai.m_isStuck);
    }

    [Fact]
    public void NearCarsAreReportedInFrontOrBehindAndBySideWithinTwentyMetres()
    {
        ToTrainingRace();
        for (int i = 0; i < 8; i++)
        {
            Car(i).GetComponent<VehicleControlIA>().enabled = false;
            // AIs are disabled and cars spread 100 apart in x, so only the cars moved next come
            // near car 0.
            Car(i).position = new Vector3(i * 100, 0.35f, 1000);
        }
        // Car 1 is 10 ahead, car 2 5 behind at x = -5, car 3 5 ahead at x = 5, and car 4 exactly
        // 20 ahead.
        Car(1).position = new Vector3(0, 0.35f, 1010);
        Car(2).position = new Vector3(-5, 0.35f, 995);
        Car(3).position = new Vector3(5, 0.35f, 1005);
        Car(4).position = new Vector3(0, 0.35f, 1020);
        Do("wait 0.02");
        var events = new List<IAEvent>();
        Master.GetComponent<IAManagement>().getEventsForCar(0, ref events);
        // Car 4, exactly 20 away, is not reported, which leaves three events.
        Assert.Equal(3, events.Count);
        IAEvent ahead = events.Find(e => e.m_object == Car(1)), behind = events.Find(e => e.m_object == Car(2)), beside = events.Find(e => e.m_object == Car(3));
        Assert.Equal(e_eventType.eNearCar, ahead.m_event);
        Assert.Equal(10f, ahead.m_distance, 3);
        Assert.Equal(e_position.eFront, ahead.m_position);
        Assert.Equal(e_direction.eCenter, ahead.m_direction);
        Assert.Equal(e_position.eback, behind.m_position);
        Assert.Equal(e_position.eFront, beside.m_position);
        // The side is the sign of the cross product of the way to the other car and the race direction.
        Assert.Equal(e_direction.eRight, behind.m_direction);
        Assert.Equal(e_direction.eLeft, beside.m_direction);
    }
}

public class CameraAndDashboardRuleTests : Play
{
    [Fact]
    public void CameraModesCycleThroughTheMountsShiftLooksBackAndSpotModeTakesTheNearestSpot()
    {
        ToTrainingRace();
        FixedCam cam = Host.Find("/Main Camera").GetComponent<FixedCam>();
        // The mount expected for each mode in turn, PLAYER7 being the local car itself for follow.
        string[] mounts = { "CameraSide", "PLAYER7", "CameraBumper", "CameraCapot" };
        CameraMode[] modes = { CameraMode.camera_side, CameraMode.camera_follow, CameraMode.camera_bumper, CameraMode.camera_capot };
        for (int i = 0; i < 4; i++)
        {
            cam.SelectNextCameraMode();
            Assert.Equal(modes[i], cam.cameraMode);
            Assert.Equal(mounts[i], cam.offset.name);
        }
        // Shift held for one frame looks back from the side mount: the camera faces against the
        // mount, 0.5 above it and 2 behind along its forward.
        Host.Press(KeyCode.LeftShift);
        Host.Frame();
        Host.Release(KeyCode.LeftShift);
        Assert.Equal(CameraMode.camera_side, cam.cameraMode);
        Assert.True(Vector3.Angle(cam.transform.forward, -cam.offset.forward) < 1);
        Assert.True((cam.transform.position - (cam.offset.position + new Vector3(0, 0.5f, 0) - cam.offset.forward * 2)).magnitude < 0.01f);

        cam.cameraMode = CameraMode.camera_spot;
        Do("wait 0.02");
        // At the grid spot 0 is the nearest, and the camera sits on it.
        Assert.Equal(0, cam.currspotidx);
        Assert.Equal(Host.Find("/CameraSpots/Spot0").transform.position, cam.transform.position);
        Car(7).position = new Vector3(150, 0.35f, 400);
        Do("wait 0.02");
        // With the car at (150, 0.35, 400), spot 2 becomes the nearest.
        Assert.Equal(2, cam.currspotidx);
    }

    [Fact]
    public void GaugeAngleIsClampedToTheValuesZeroAndHundred()
    {
        ToSandBox();
        compteur gauge = Host.Find("/Gauge").GetComponent<compteur>();
        gauge.Value = -20;
        Do("wait 0.02");
        // A value below 0 draws the needle at -125.2 degrees, and one above 100 at 123.9.
        Assert.Contains("texture needle (758, 558, 10, 10) rotated -125.2", Screen);
        gauge.Value = 150;
        Do("wait 0.02");
        Assert.Contains("texture needle (758, 558, 10, 10) rotated 123.9", Screen);
    }

    [Fact]
    public void EngineLayersTakeTheirVolumeFromRpmAndThrottle()
    {
        ToTrainingRace();
        Do("wait 0.1");
        VehicleAudio audio = Car(7).Find("VehicleAudio(Clone)").GetComponent<VehicleAudio>();
        audio.blinked = false;
        audio.MaxEngineRPM = 3000;
        audio.EngineRPM = 1500;
        audio.Throttle = 0.5f;
        Do("wait 0.02");
        // Rpm at half its maximum, 1500 of 3000, with half throttle gives these layer volumes and
        // high-layer pitch.
        Assert.Equal(0.5f, audio.low_on_obj.audio.volume, 3);
        Assert.Equal(0.75f, audio.low_off_obj.audio.volume, 3);
        Assert.Equal(0.25f, audio.idle_obj.audio.volume, 3);
        Assert.Equal(1.325f, audio.hi_on_obj.audio.pitch, 3);
        audio.Throttle = 0;
        Do("wait 0.02");
        // With no throttle the mid on layer is silent and the mid off layer takes 0.5.
        Assert.Equal(0f, audio.mid_on_obj.audio.volume, 3);
        Assert.Equal(0.5f, audio.mid_off_obj.audio.volume, 3);
    }
}

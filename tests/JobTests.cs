using UnityEngine;
using Xunit;

public class JobTests : Play
{
    [Fact]
    public void BootIntroShowsLoadingTurnsTheTargetAndRunsTheCineStepsToTheMainMenu()
    {
        // The waits add up, so the checks fall at 0.1 s, 1.6 s, 4.6 s, 6.6 s, 7.6 s and 8.6 s
        // after boot.
        Do("wait 0.1");
        Assert.Contains("label Loading:100%", Screen);
        Do("wait 1.5");
        Assert.True(Host.Find("/Target").transform.eulerAngles.y > 0);
        Assert.True(Host.Find("/Logo").active);
        Assert.Contains("in BloomADonf() ...", log.ToString());
        BloomAndFlares flare = Host.Find("/Main Camera").GetComponent<BloomAndFlares>();
        // At 1.6 s the bloom lies within 1 to 199: the ramp has begun but has not reached its end
        // value of 200.
        Assert.InRange(flare.bloomIntensity, 1f, 199f);
        Do("wait 3");
        // The bloom ramp takes its 3 s duration, counted from BloomADonf.
        Assert.Equal(200f, flare.bloomIntensity);
        Assert.Contains("texture title", Screen);
        Do("wait 2");
        Assert.DoesNotContain("texture title", Screen);
        // The title is hidden by disabling its guitexture while its object stays active, and the
        // two checks tell these apart.
        Assert.False(Host.Find("/Title").GetComponent<guitexture>().enabled);
        Assert.True(Host.Find("/Title").active);
        Do("wait 1");
        Assert.False(Host.Find("/Logo").active);
        Do("wait 1");
        Assert.Equal("MainMenu", Host.level);
    }

    [Fact]
    public void LoadingScreenCreatesGameOnceShowsProgressAndSpaceLoadsMenuGameOffline()
    {
        ToMainMenu();
        // One /Game and no /Game(Clone): the game object exists once and has not been instantiated
        // a second time.
        Assert.NotNull(Host.Find("/Game"));
        Assert.Null(Host.Find("/Game(Clone)"));
        // The newline-joined string fixes the order of drawing: the loading texture, then the 100%
        // button, then the Press Space button, one right after another.
        Assert.Contains("texture loading100 (300, 500, 200, 30)\nbutton [100%]\nbutton [Press Space]", Screen);
        Do("key space");
        Assert.Equal("MenuGame", Host.level);
        Assert.Equal(GameMaster.StartLevelMode.e_OfflineRace, Master.m_startlevel_mode);
    }

    [Fact]
    public void DeveloperMenuTogglesTheLobbyAndTheInputPanelAndLoadsALevel()
    {
        ToMainMenu();
        Assert.Contains("window Main Menu", Screen);
        Do("click Multiplayer");
        Assert.Contains("window Active Sessions:", Screen);
        // The second click on Multiplayer closes the lobby window that the first click opened.
        Do("click Multiplayer");
        Assert.DoesNotContain("Active Sessions", Screen);
        Do("click InputManager");
        Assert.True(GameObject.Find("/Game").GetComponent<InputManager>().m_bshowDebugPanel);
        Do("click SandBoxDev");
        Assert.Equal("SandBoxDev", Host.level);
    }

    [Fact]
    public void TrainingOpensTrackSelectionAndGoLoadsTheTrackOffline()
    {
        ToMenuGame();
        Do("click Training");
        Assert.Contains("texture vignette-Track01", Screen);
        Do("click Back");
        Assert.Contains("button [Training]", Screen);
        Do("click Options");
        Assert.Equal("Options", Host.level);
        // From Options, Done returns to the game menu. In the track selection ">" steps from the
        // Track01 vignette shown first to Track02, which Go then loads.
        Do("click >>", "click Done", "click Training", "click >", "click Go");
        Assert.Equal("Track02", Host.level);
        Assert.Equal(GameMaster.StartLevelMode.e_OfflineRace, Master.m_startlevel_mode);
    }

    [Fact]
    public void OptionsStoreNicknameQualityAndShadowsAndShowThemAfterARestart()
    {
        ToMenuGame();
        // "type" fills the nickname field, and ">>" turns to the page with the quality and shadow
        // toolbars; Far sets a shadow distance of 80.
        Do("click Options", "type alice", "click >>", "click Fastest", "click Far", "click Done");
        Assert.Equal("MenuGame", Host.level);
        Assert.Equal("alice", Master.m_MyName);
        Assert.Equal(QualityLevel.Fastest, QualitySettings.currentLevel);
        Assert.Equal(80f, QualitySettings.shadowDistance);

        PlayerPrefs.path = PlayerPrefs.path; // read back from the file, as a new process does
        // Restarting from boot means the checks that follow can only see what PlayerPrefs kept.
        Example.Scenes.Start();
        ToMenuGame();
        Do("click Options");
        Assert.Contains("textfield \"alice\"", Screen);
        Do("click >>");
        Assert.Contains("toolbar [Fastest] | Simple | Good | Fanstastic", Screen);
        Assert.Contains("toolbar No Shadows | Average | [Far]", Screen);
    }

    [Fact]
    public void PortalSignInParsesTheUserAndGivesTheNameToGameMaster()
    {
        ToMainMenu();
        // The message carries user id, name and token separated by "|", here 7, alice and tok, as
        // the checks below read them.
        Do("send MyUnityObject OnKongregateUserSignedIn 7|alice|tok");
        Kong kong = GameObject.Find("/MyUnityObject").GetComponent<Kong>();
        Assert.Equal(7, kong.userId);
        Assert.Equal("tok", kong.gameAuthToken);
        Assert.Contains("label [infos]-SignedTo Kongregate:alice", Screen);
        Assert.Equal("alice", Master.m_MyName);
        Assert.Equal("alice", PlayerPrefs.GetString("nickname"));
        // The API-loaded message sets the portal flag and submits a Loaded stat of 1 through an
        // external call.
        Do("send MyUnityObject OnKongregateAPILoaded 7|alice|tok");
        Assert.True(kong.isKongregate);
        Assert.Contains("ExternalCall kongregate.stats.submit(Loaded, 1)", log.ToString());
    }

    [Fact]
    public void MenuBarShowsTheExitButtonAndExitResetsTheGameForTheGameMenu()
    {
        ToTrainingRace();
        Assert.DoesNotContain("button [Exit race]", Screen);
        Do("click Menu");
        Assert.Contains("button [Exit race]", Screen);
        Do("click Menu");
        Assert.DoesNotContain("button [Exit race]", Screen);
        Do("click Menu", "click Exit race");
        Assert.Equal("MenuGame", Host.level);
        // Exit must leave every player slot free on the way back to the game menu.
        Assert.True(Master.m_players.TrueForAll(p => p.IsFree()));
    }

    // A player's lap of Track01: straight on, then a right turn from standstill at each corner.
    static readonly string[] s_lapToWestLeg =
    {
        "hold up 18", "wait 0.4", "hold up+right 0.9", "wait 0.4", "hold up 6", "wait 0.4", "hold up+right 0.93", "wait 0.4",
        "hold up 20", "wait 0.4", "hold up+right 0.9", "wait 0.4", "hold up 6",
    };
    /// <summary>
    /// The lap is split in two so the labels shown mid-race can be checked before the last corner;
    /// run back to back, the two arrays make one lap.
    /// </summary>
    static readonly string[] s_lapToFinish = { "wait 0.4", "hold up+right 0.93", "wait 0.4", "hold up 3" };

    [Fact]
    public void OfflineRaceSpawnsTheGridCountsCheckpointsInOrderRanksTheFinishersAndEnds()
    {
        ToTrainingRace();
        Path grid = Host.Find("/IA/spawnpoints").GetComponent<Path>();
        for (int i = 0; i < 8; i++)
        {
            // Slots 0 to 6 hold AI cars and slot 7 holds the local player, and each car stands
            // exactly on the grid point with its own index.
            Assert.Equal(i == 7 ? PlayerType.e_LocalPlayer : PlayerType.e_AIPlayer, Master.m_players[i].m_type);
            Assert.Equal(grid.m_points[i].transform.position, Car(i).position);
        }
        Assert.Contains("label [TIPS]", Screen);
        Do(s_lapToWestLeg);
        Assert.Contains("label [ ", Screen);
        Assert.Contains("label 1-IA", Screen);
        Do(s_lapToFinish);
        string text = log.ToString();
        // Each checkpoint line must come after the one before it. Since at starts at -1, a missing
        // line gives IndexOf -1 and fails the check.
        int at = -1;
        for (int i = 0; i <= 3; i++)
        {
            int next = text.IndexOf("PLAYER7  CHECKPOINT VALID:" + i);
            Assert.True(next > at);
            at = next;
        }
        Assert.DoesNotContain("PLAYER7  INVALID", text);
        Assert.True(Car(7).GetComponent<VehicleScript>().bforcebreak);
        Assert.Contains("-" + Master.m_MyName + "**=>  +", Screen);
        Assert.DoesNotContain("[TIPS]", Screen);
        // Twenty seconds after the finish, the race ends by itself and returns to the game menu.
        Do("wait 20");
        Assert.Equal("MenuGame", Host.level);
    }

    [Fact]
    public void SandboxButtonsSpawnAnAICarOrTheWholeRaceAndTestDepFindsNoSlot()
    {
        ToMainMenu();
        Do("click Track01");
        Assert.Contains("button [Offline Race]", Screen);
        Do("click Spawn IA");
        Assert.Equal(PlayerType.e_AIPlayer, Master.m_players[0].m_type);
        Assert.True(Car(0).GetComponent<VehicleControlIA>().enabled);
        Assert.True((Car(0).position - Host.Find("/IA/spawnpoints/0").transform.position).magnitude < 1);
        Do("click test dep.");
        // The test dep. button finds no slot for the local player, and the log shows index -1.
        Assert.Contains("**ERROR** SpawnLocalPlayer()=> idx = -1 (iriscar-cs)", log.ToString());
        Do("click Offline Race");
        // Offline Race fills all eight slots with cars and puts the last one under keyboard
        // control.
        Assert.Equal(8, Master.m_players.FindAll(p => p.m_car != null).Count);
        Assert.True(Car(7).GetComponent<VehicleControlKeyboard>().enabled);
    }

    [Fact]
    public void ArrowKeysDriveThePlayerCarThroughItsGearboxBrakesDirtAndTuningPanel()
    {
        ToTrainingRace();
        VehicleScript car = Car(7).GetComponent<VehicleScript>();
        Do("hold up 3");
        Assert.True(car.CurrentVelocityKMH > 60);
        Assert.True(car.CurrentGear > 0 && car.EngineRPM > car.MinEngineRPM);
        Assert.True(car.rigidbody.drag > 0 && car.audio.pitch > 1);
        Material dirt = car.transform.Find("BODY/Mesh").renderer.materials[1];
        Assert.True(dirt.color.a > 0);
        // NotSame shows that each car holds its own instance of the dirt material, so dirt on one
        // car does not tint the others.
        Assert.NotSame(dirt, Car(0).Find("BODY/Mesh").renderer.materials[1]);
        Do("hold up+right 0.5");
        // A right turn raises the yaw, and 1 to 179 degrees means the car turned right by less
        // than half a circle.
        Assert.InRange(car.transform.eulerAngles.y, 1, 179);
        Vector3 braking = car.transform.position;
        Do("hold up+space 0.5");
        Assert.True((car.transform.position - braking).magnitude < 1);
        Do("wait 1");
        Vector3 rest = car.transform.position;
        Do("wait 1");
        // The exact match shows the car is fully at rest, not merely slow.
        Assert.Equal(rest, car.transform.position);
        Do("key g");
        Assert.False(car.IsAutGearBox);
        // Setting bShowgui shows the tuning panel. Slider 1 takes 0.05, and Update applies it to
        // the rear low-speed grip stiffness.
        Do("set /PLAYER7 VehicleScript.bShowgui true", "slide 1 0.05", "click Update");
        Assert.Equal(0.05f, car.LowSpeedGripStiffnessBack, 3);
    }

    [Fact]
    public void AICarsFollowTheRacingLineAroundTheTrackAndSlowForTheHalfCircle()
    {
        ToTrainingRace();
        Do("wait 25");
        Path line = Find<Path>("/IA/optimal");
        for (int i = 0; i < 7; i++)
        {
            VehicleControlIA ai = Car(i).GetComponent<VehicleControlIA>();
            Assert.True(ai.enabled);
            // After 25 s, each of the seven AI cars has passed point 20 of the racing line and
            // stays within 15 m of it.
            Assert.True(ai.m_index_current_objective > 20);
            Assert.True(ai.m_distanceToOptimalPath < 15);
            // On the first half circle, aiming at its slow points: well under the straights' 98 km/h.
            Assert.True(line.m_points[ai.m_index_current_objective].m_maxspeed < 120 && ai.m_curSpeedKMH < 82);
        }
    }

    [Fact]
    public void EngineSoundFollowsRpmAndThrottleAndPlaysTheGearClip()
    {
        ToTrainingRace();
        Do("wait 0.5");
        VehicleAudio audio = Car(7).Find("VehicleAudio(Clone)").GetComponent<VehicleAudio>();
        // Before any throttle, the volume of the low-on clip is exactly 0.
        Assert.Equal(0f, audio.low_on_obj.audio.volume);
        Do("hold up 2");
        Assert.True(audio.EngineRPM > 700 && audio.CurrentGear > 0);
        Assert.True(audio.low_on_obj.audio.volume > 0 && audio.low_on_obj.audio.pitch > 0.5f);
        // Shifting up during the 2 s run starts the gear-up clip.
        Assert.True(audio.gearup.audio.isPlaying);
        // With blinked cleared, slider 1 sets the throttle, and the value 0.5 still holds after a
        // second.
        Do("set /PLAYER7/VehicleAudio(Clone) VehicleAudio.blinked false", "slide 1 0.5", "wait 1");
        Assert.Equal(0.5f, audio.Throttle);
    }

    [Fact]
    public void RaceCameraRidesThePlayerCarCtrlCyclesItsViewsAndTheSandboxCamerasTrail()
    {
        ToTrainingRace();
        FixedCam cam = Host.Find("/Main Camera").GetComponent<FixedCam>();
        Assert.Same(Car(7), cam.cars[1]);
        Assert.DoesNotContain("Exception:", log.ToString());
        Assert.True(Car(7).GetComponent<VehicleScript>().binputs);
        Do("wait 0.1");
        // After 0.1 s the camera sits exactly on the CameraCapot point of the car, which is the
        // first view.
        Assert.Equal(Car(7).Find("CameraCapot").position, cam.transform.position);
        // Two presses of left control step the camera from that first view to the follow view.
        Do("key leftcontrol", "key leftcontrol");
        Assert.Equal(CameraMode.camera_follow, cam.cameraMode);
        Do("hold up 2");
        // The camera is behind and above the car, which assumes the car heads toward +z.
        Assert.True(cam.transform.position.z < Car(7).position.z && cam.transform.position.y > Car(7).position.y);

        Example.Scenes.Start();
        ToSandBox();
        Do("hold up 2");
        Transform old = Host.Find("/OldCar").transform, follow = Host.Find("/FollowCamera").transform, look = Host.Find("/LookAtCamera").transform;
        // The follow camera keeps an x offset of -10 from the old car and matches its z, to three
        // decimals.
        Assert.Equal(old.position.x - 10, follow.position.x, 3);
        Assert.Equal(old.position.z, follow.position.z, 3);
        Assert.True(Vector3.Angle(look.forward, old.rigidbody.worldCenterOfMass - look.position) < 10);
    }

    [Fact]
    public void GaugeDrawsTheNeedleAtTheAngleOfItsValue()
    {
        ToSandBox();
        Do("set /Gauge compteur.Value 50");
        // The needle's rectangle starts at the centre of the gauge: 726 + 64/2 = 758 and 526 +
        // 64/2 = 558. A value of 50 rotates it by -0.6.
        Assert.Contains("texture gauge (726, 526, 64, 64)\ntexture needle (758, 558, 10, 10) rotated -0.6", Screen);
    }

    [Fact]
    public void SkyboxCyclerNamesTheSkyAndEscapeFreesTheCursor()
    {
        ToSandBox();
        Assert.Equal("Sky-Day", RenderSettings.skybox.name);
        Assert.Contains("text Sky-Day", Screen);
        Assert.True(UnityEngine.Screen.lockCursor);
        Assert.False(UnityEngine.Screen.showCursor);
        Do("key leftcontrol");
        Assert.Contains("text Sky-Sunset", Screen);
        // Two presses of space bring the sky from Sky-Sunset back to Sky-Day.
        Do("key space", "key space");
        Assert.Equal("Sky-Day", RenderSettings.skybox.name);
        Do("key escape");
        Assert.False(UnityEngine.Screen.lockCursor);
        Assert.True(UnityEngine.Screen.showCursor);
    }

    [Fact]
    public void StabilizerLeavesThePushedCapsuleMovingAndStopsItOnceSlow()
    {
        ToSandBox();
        Rigidbody capsule = Host.Find("/Capsule").rigidbody;
        Do("hold space 0.5", "wait 2");
        Assert.True(capsule.velocity.magnitude > 0.2f);
        Vector3 moving = capsule.position;
        Do("wait 3");
        Assert.NotEqual(moving, capsule.position);
        Assert.Equal(Vector3.zero, capsule.velocity);
    }

    [Fact]
    public void HoldingSpacePushesTheCapsule()
    {
        ToSandBox();
        Rigidbody capsule = Host.Find("/Capsule").rigidbody;
        Vector3 start = capsule.position;
        Do("wait 0.5");
        Assert.Equal(start, capsule.position);
        Do("hold space 0.5");
        Assert.True(capsule.velocity.y > 0 && capsule.position.y > start.y);
    }

    [Fact]
    public void WaterClipMovesTheTwoBoxesUpAndDownOutOfPhase()
    {
        ToSandBox();
        Transform box0 = Host.Find("/Water/Box0").transform, box1 = Host.Find("/Water/Box1").transform;
        Do("wait 2");
        float first = box0.position.y;
        Assert.InRange(first, -0.149f, -0.001f);
        // The boxes mirror each other around -0.075, because their heights add up to -0.15. For
        // example, box0 at -0.05 puts box1 at -0.10.
        Assert.Equal(-0.15f, first + box1.position.y, 3);
        Do("wait 4");
        // Four seconds later box0 is at the mirrored height, and four more seconds bring it back
        // to its first height, which makes an 8 s cycle.
        Assert.Equal(-0.15f - first, box0.position.y, 3);
        Do("wait 4");
        Assert.Equal(first, box0.position.y, 3);
    }

    [Fact]
    public void OldCarDrivesFromTheAxesAndReportsSpeedRpmAndDriftsToGameplayEvents()
    {
        ToSandBox();
        OLD_PlayerCar_Script old = Host.Find("/OldCar").GetComponent<OLD_PlayerCar_Script>();
        GameplayEvents events = Master.GetComponent<GameplayEvents>();
        Do("hold up 3");
        Assert.True(old.transform.position.z > 40 && old.CurrentGear > 0);
        // GameplayEvents holds the old car's speed and rpm, and its max rpm equals the car's own.
        Assert.True(events.m_speed > 50 && events.m_rpm > 700 && events.m_max_rpm == old.MaxEngineRPM);
        Assert.True(old.caraudio.GetComponent<caraudiomgr>().EngineRPM > 700);
        Do("hold up+right 1");
        // Steering at speed starts a drift, and its end is logged.
        Assert.Contains("Drift ended after", log.ToString());
        Do("click Tire Tunings");
        Assert.Contains("toggle [x] Tire Tunings", Screen);
        Assert.Contains("slider 8:", Screen);
    }
}

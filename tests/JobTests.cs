using UnityEngine;
using Xunit;

public class JobTests : Play
{
    [Fact]
    public void J1_BootIntroShowsLoadingTurnsTheTargetAndRunsTheCineStepsToTheMainMenu()
    {
        Do("wait 0.1");
        Assert.Contains("label Loading:100%", Screen);
        Do("wait 1.5");
        Assert.True(Host.Find("/Target").transform.eulerAngles.y > 0);
        Assert.True(Host.Find("/Logo").active);
        Assert.Contains("in BloomADonf() ...", log.ToString());
        Do("wait 3");
        Assert.True(Host.Find("/Title").active);
        float bloom = Host.Find("/Main Camera").GetComponent<BloomAndFlares>().bloomIntensity;
        Do("wait 2");
        Assert.False(Host.Find("/Title").active);
        Assert.True(Host.Find("/Main Camera").GetComponent<BloomAndFlares>().bloomIntensity > bloom);
        Do("wait 1");
        Assert.False(Host.Find("/Logo").active);
        Do("wait 1");
        Assert.Equal("MainMenu", Host.level);
    }

    [Fact]
    public void J2_LoadingScreenCreatesGameOnceShowsProgressAndSpaceLoadsMenuGameOffline()
    {
        ToMainMenu();
        Assert.NotNull(Host.Find("/Game"));
        Assert.Null(Host.Find("/Game(Clone)"));
        Assert.Contains("texture loading100 (300, 500, 200, 30)\nbutton [100%]\nbutton [Press Space]", Screen);
        Do("key space");
        Assert.Equal("MenuGame", Host.level);
        Assert.Equal(GameMaster.StartLevelMode.e_OfflineRace, Master.m_startlevel_mode);
    }

    [Fact]
    public void J3_DeveloperMenuTogglesTheLobbyAndTheInputPanelAndLoadsALevel()
    {
        ToMainMenu();
        Assert.Contains("window Main Menu", Screen);
        Do("click Multiplayer");
        Assert.Contains("window Active Sessions:", Screen);
        Do("click Multiplayer");
        Assert.DoesNotContain("Active Sessions", Screen);
        Do("click InputManager");
        Assert.True(GameObject.Find("/Game").GetComponent<InputManager>().m_bshowDebugPanel);
        Do("click SandBoxDev");
        Assert.Equal("SandBoxDev", Host.level);
    }

    [Fact]
    public void J4_TrainingOpensTrackSelectionAndGoLoadsTheTrackOffline()
    {
        ToMenuGame();
        Do("click Training");
        Assert.Contains("texture vignette-Track01", Screen);
        Do("click Back");
        Assert.Contains("button [Training]", Screen);
        Do("click Options");
        Assert.Equal("Options", Host.level);
        Do("click >>", "click Done", "click Training", "click >", "click Go");
        Assert.Equal("Track02", Host.level);
        Assert.Equal(GameMaster.StartLevelMode.e_OfflineRace, Master.m_startlevel_mode);
    }

    [Fact]
    public void J5_OptionsStoreNicknameQualityAndShadowsAndShowThemAfterARestart()
    {
        ToMenuGame();
        Do("click Options", "type alice", "click >>", "click Fastest", "click Far", "click Done");
        Assert.Equal("MenuGame", Host.level);
        Assert.Equal("alice", Master.m_MyName);
        Assert.Equal(QualityLevel.Fastest, QualitySettings.currentLevel);
        Assert.Equal(80f, QualitySettings.shadowDistance);

        PlayerPrefs.path = PlayerPrefs.path; // read back from the file, as a new process does
        Example.Scenes.Start();
        ToMenuGame();
        Do("click Options");
        Assert.Contains("textfield \"alice\"", Screen);
        Do("click >>");
        Assert.Contains("toolbar [Fastest] | Simple | Good | Fanstastic", Screen);
        Assert.Contains("toolbar No Shadows | Average | [Far]", Screen);
    }

    [Fact]
    public void J18_PortalSignInParsesTheUserAndGivesTheNameToGameMaster()
    {
        ToMainMenu();
        Do("send MyUnityObject OnKongregateUserSignedIn 7|alice|tok");
        Kong kong = GameObject.Find("/MyUnityObject").GetComponent<Kong>();
        Assert.Equal(7, kong.userId);
        Assert.Equal("tok", kong.gameAuthToken);
        Assert.Contains("label [infos]-SignedTo Kongregate:alice", Screen);
        Assert.Equal("alice", Master.m_MyName);
        Assert.Equal("alice", PlayerPrefs.GetString("nickname"));
        Do("send MyUnityObject OnKongregateAPILoaded 7|alice|tok");
        Assert.True(kong.isKongregate);
        Assert.Contains("ExternalCall kongregate.stats.submit(Loaded, 1)", log.ToString());
    }
}

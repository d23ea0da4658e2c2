using UnityEngine;
using Xunit;

public class CineActionTests
{
    static GameObject s_target;

    // A scene of one inactive target and one step of the given kind, run for a frame.
    static CineAction Run(CineAction.Action action, bool targetActive, params string[] arguments)
    {
        CineAction step = null;
        Host.Reset();
        Host.AddLevel("Cine", () =>
        {
            s_target = new GameObject("Target");
            BootDemo receiver = s_target.AddComponent<BootDemo>();
            s_target.active = targetActive;
            step = new GameObject("Step").AddComponent<CineAction>();
            receiver.m_cine1 = step.transform;
            step.m_action = action;
            step.m_targets = new[] { s_target.transform };
            step.m_arguments = arguments;
            step.m_duration = 0.11f;
        });
        Host.AddLevel("Next", () => { });
        Host.LoadLevel("Cine");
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
        Run(CineAction.Action.e_ActivateComponent, false, "NoSuchComponent", "BootDemo");
        Assert.True(s_target.active);
        Run(CineAction.Action.e_DesactivateComponent, true, "NoSuchComponent");
        Assert.True(s_target.active);
        Run(CineAction.Action.e_DesactivateComponent, true, "BootDemo");
        Assert.False(s_target.active);
        Run(CineAction.Action.e_LoadLevel, true, "Next", "Extra");
        Assert.Equal("Cine", Host.level);
        Run(CineAction.Action.e_LoadLevel, true, "Next");
        Assert.Equal("Next", Host.level);

        var log = new System.IO.StringWriter();
        System.Console.SetOut(log);
        Run(CineAction.Action.e_SendMessageTo, true, "BootDemo");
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
        for (int i = 1; i < 6; i++) Host.Frame();
        Assert.False(next.gameObject.active);
        Host.Frame();
        Assert.True(next.gameObject.active);
        Assert.False(step.enabled);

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
        GameObject prev = Host.Find("/GUI/SelectTrack/GUISelectPrevTRACK"), next = Host.Find("/GUI/SelectTrack/GUISelectNextTRACK");
        Assert.DoesNotContain("button [<]", Screen);
        prev.SendMessageUpwards("GUIButtonMouseClick", prev);
        Assert.Equal(0, Master.m_current_track);
        Do("click >");
        Assert.Contains("button [<]", Screen);
        Assert.DoesNotContain("button [locked]", Screen);
        Do("click >");
        Assert.Contains("texture vignette-Track03", Screen);
        Assert.Contains("button [locked]", Screen);
        Do("click >");
        Assert.DoesNotContain("button [>]", Screen);
        next.SendMessageUpwards("GUIButtonMouseClick", next);
        Assert.Equal(3, Master.m_current_track);
    }

    [Fact]
    public void OptionsMapEachQualityAndShadowChoiceAndCutTheNicknameAt15()
    {
        ToMenuGame();
        Do("click Options", "type abcdefghijklmnopqrst");
        Assert.Equal("abcdefghijklmno", Master.m_MyName);
        Assert.Equal("abcdefghijklmno", PlayerPrefs.GetString("nickname"));
        Do("click >>");
        string[] qualities = { "Fastest", "Simple", "Good", "Fanstastic" };
        QualityLevel[] levels = { QualityLevel.Fastest, QualityLevel.Simple, QualityLevel.Good, QualityLevel.Fantastic };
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
            Do("click " + shadows[(i + 2) % 3]);
            Assert.Equal(distances[(i + 2) % 3], QualitySettings.shadowDistance);
        }
        Do("click <<");
        Assert.Contains("window Enter your details:", Screen);
    }
}

public class KongTests : Play
{
    [Fact]
    public void SignInBeforeGameExistsKeepsTheUserAndTellsNobody()
    {
        Do("send MyUnityObject OnKongregateUserSignedIn 12|bob|abc");
        Kong kong = GameObject.Find("/MyUnityObject").GetComponent<Kong>();
        Assert.Equal(12, kong.userId);
        Assert.Equal("bob", kong.username);
        Assert.Equal("", PlayerPrefs.GetString("nickname"));
        Assert.DoesNotContain("Error", log.ToString());
    }
}

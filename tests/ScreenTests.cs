/*
 * Tests of the app's screen navigation, driven through the ui object and checked by view
 * visibility, header and footer text, PlayerPrefs values and the alert. The constructor stores a
 * session token before each test, because xUnit builds a new instance per test. Tests that need
 * the signed-out screens overwrite the token with an empty string before calling Start.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : AppTest
{
    public ScreenTests()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, "session");
    }

    [Fact]
    public void ViewsSetTheirHeaderAndFooterAndBackOrEscapeReturns()
    {
        Start();
        ui.TransitTo(View("Profile"));
        Assert.Equal("Profile", TextOf("Header/Title"));
        Assert.True(Shown("Footer"));
        // A top-level view shows the plain header, not the back header.
        Assert.False(Shown("HeaderBack"));
        ui.TransitTo(View("ChangePassword"));
        // The back header names the view being left, here Profile.
        Assert.Equal("Profile", TextOf("HeaderBack/BackName"));
        Assert.False(Shown("Header") || Shown("Footer") || Shown("Profile"));

        ui.BackFromView();
        Assert.True(Shown("Profile") && Shown("Header"));
        // Escape behaves like back: from Profile it returns to WhatsNew. A second Escape on that
        // first view requests quit.
        Host.Press(KeyCode.Escape);
        // A frame is stepped so the pressed key is handled.
        Host.Step();
        Assert.True(Shown("WhatsNew"));
        Assert.False(Shown("Profile"));
        Host.Press(KeyCode.Escape);
        Host.Step();
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void FooterButtonStartsANewHistoryAndMarksItself()
    {
        Start();
        ui.TransitTo(View("Profile"));
        RectTransform subIcon = View("Footer/subIcon");
        // The footer transition is called before TransitTo. The footer's icon colours are then
        // checked, and going back from Subjects stays on Subjects.
        ui.FooterTransition(subIcon);
        ui.TransitTo(View("Subjects"));
        Assert.Equal(ui.footerButtonPressedColor, subIcon.GetComponent<Image>().color);
        Assert.Equal(ui.footerButtonUnPressedColor, Find("Footer/whatsIcon").GetComponent<Image>().color);
        ui.BackFromView();
        Assert.True(Shown("Subjects"));
    }

    [Fact]
    public void SubjectOpensTitledWithItsNameAndGetsItsId()
    {
        Start();
        ui.TransitTo(View("Subjects"));
        Find("Subjects/Biology").GetComponent<openSubject>().MoveToSubject();
        Assert.Equal("Biology", TextOf("Header/Title"));
        // Opening a subject also hands its id, as a string, to the SubjectController.
        Assert.Equal("2", Find("Subject").GetComponent<SubjectController>().subject_id);
    }

    [Fact]
    public void SettingsSwitchMusicAndClickEffects()
    {
        Start();
        // The first call turns music on and stores 1 under the sound key; the second turns it off
        // and shows the Off sprite.
        ui.SoundSettings();
        Assert.True(ui.sound.isPlaying);
        Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.sound));
        ui.SoundSettings();
        Assert.False(ui.sound.isPlaying);
        Assert.Equal("Off", Find("Settings/Sound").GetComponent<Image>().sprite.name);

        openSubject math = Find("Subjects/Math").GetComponent<openSubject>();
        // Click effects start off, so opening a subject plays nothing until SFXSettings switches
        // them on.
        math.MoveToSubject();
        Assert.False(ui.sfx.isPlaying);
        ui.SFXSettings();
        Assert.Equal("On", Find("Settings/SFX").GetComponent<Image>().sprite.name);
        math.MoveToSubject();
        Assert.True(ui.sfx.isPlaying);
    }

    [Fact]
    public void ArabicTypingIsRecordedThenShapedIntoTheField()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, "");
        Start();
        ui.TransitTo(View("PasswordSignUp"));
        InputField name = Field("PasswordSignUp/FullName");
        fixArabicInputData typing = name.GetComponent<fixArabicInputData>();
        // The typed sequence grows, gains an extra character, drops it again, then ends. Append
        // records every step, and Fix writes the shaped result asserted below.
        foreach (string typed in new[] { "م", "مح", "محم", "محمم", "محم", "محمد" })
        {
            name.text = typed;
            typing.Append(name);
        }
        typing.Fix(name);
        Assert.Equal("\uFEAA\uFEE4\uFEA4\uFEE3", name.text);
    }

    [Fact]
    public void FormsAreClearedWhenShownAndTheAlertHidesAfterThreeSeconds()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, "");
        PlayerPrefs.SetString(PlayerPrefsKeys.firstTime, "true");
        Start();
        // Text entered before the Login form is shown again must be cleared when it reappears.
        Field("Login/Email").text = "sara@example.com";
        ui.TransitTo(View("LetsStart"));
        ui.TransitTo(View("Login"));
        Assert.Equal(string.Empty, Field("Login/Email").text);

        // With the form fields empty, the alert stays up at 2.9 s and is gone after 3.1 s.
        ui.changePassword();
        Host.Run(2.9f);
        Assert.Equal("Fill all fields", Alert());
        Host.Run(0.2f);
        Assert.Null(Alert());
    }

    [Fact]
    public void WebsiteLinkOpensTheSite()
    {
        Start();
        ui.gotoWebsite();
        // Host.OpenedURL records the address passed to the URL opener.
        Assert.Equal("http://classroom-app.example/", Host.OpenedURL);
    }
}

using System.IO;
using LanbeVan.VR.SDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests : AppTest
{
    [Fact]
    public void StartShowsWelcomeThenLoginThenWhatsNewAndSendsThePendingReport()
    {
        Start();
        Assert.True(Shown("Welcome"));
        Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.SFX));

        Host.Clear();
        // A firstTime value of "true" marks the welcome as already seen, so with no token the next
        // start opens Login instead.
        PlayerPrefs.SetString(PlayerPrefsKeys.firstTime, "true");
        Start();
        Assert.True(Shown("Login"));
        Assert.False(Shown("Welcome"));

        Host.Clear();
        // A token the API does not accept still opens WhatsNew with the footer. The pending report
        // stays stored, though; only with a real token, further down, is it sent and cleared.
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, "not-a-session");
        PlayerPrefs.SetString(PlayerPrefsKeys.QuestionsReport, "q1=a");
        // A sound value of 1 starts the background sound and gives the settings toggle its On
        // sprite.
        PlayerPrefs.SetInt(PlayerPrefsKeys.sound, 1);
        Start();
        Assert.True(Shown("WhatsNew") && Shown("Footer"));
        Assert.True(ui.sound.isPlaying);
        Assert.Equal("On", Find("Settings/Sound").GetComponent<Image>().sprite.name);
        Assert.Equal("q1=a", PlayerPrefs.GetString(PlayerPrefsKeys.QuestionsReport));

        Host.Clear();
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, Token(Register()));
        Start();
        Assert.Equal(string.Empty, PlayerPrefs.GetString(PlayerPrefsKeys.QuestionsReport));
    }

    /// <summary>
    /// Fills the login form and calls validateEmail on the email field before SignIn. It then runs
    /// 0.1 s, which Host.Run turns into 5 frames of 0.02 s, so the request's coroutine resumes on a
    /// later frame and its reply is applied before the caller asserts.
    /// </summary>
    void SignIn(string email, string password)
    {
        Field("Login/Email").text = email;
        Field("Login/Password").text = password;
        ui.validateEmail(Field("Login/Email"));
        ui.SignIn();
        Host.Run(0.1f);
    }

    [Fact]
    public void SignInLeadsToLetsStartTheFirstTimeThenToWhatsNew()
    {
        string email = Register();
        PlayerPrefs.SetString(PlayerPrefsKeys.firstTime, "true");
        Start();
        // Set only for Start, so that Login opens instead of Welcome. It is emptied before signing
        // in; after that the first successful sign-in shows LetsStart, and the sign-in after
        // logout shows WhatsNew.
        PlayerPrefs.SetString(PlayerPrefsKeys.firstTime, "");
        // A malformed address leaves no token stored.
        SignIn("bad-address", "secret1");
        Assert.Equal(string.Empty, PlayerPrefs.GetString(PlayerPrefsKeys.Token));

        SignIn(email, "wrong");
        Assert.Equal("Invalid email or password", Alert());

        SignIn(email, "secret1");
        Assert.True(Shown("LetsStart"));
        Assert.Equal("Sara Ali", PlayerPrefs.GetString(PlayerPrefsKeys.fullName));
        Assert.NotEqual(string.Empty, PlayerPrefs.GetString(PlayerPrefsKeys.Token));
        Assert.DoesNotContain("secret1", File.ReadAllText(Path.Combine(Host.DataPath, "PlayerPrefs.json")));

        ui.logout();
        ui.TransitTo(View("Login"));
        SignIn(email, "secret1");
        Assert.True(Shown("WhatsNew"));
    }

    [Fact]
    public void SignUpListsSchoolsAndAllTheirGradesThenRegistersAndSignsIn()
    {
        // With no network, opening GradeSelection shows the connection alert at once, before any
        // frame runs, and the loading panel stays hidden.
        Host.Reachability = NetworkReachability.NotReachable;
        Start();
        ui.TransitTo(View("GradeSelection"));
        Assert.Equal("Please check your internet Connection", Alert());
        Assert.False(Shown("Loading"));

        Host.Clear();
        Start();
        ui.TransitTo(View("GradeSelection"));
        Host.Run(0.1f);
        // The children of Content are addressed by index through Host.Find, so 0 is the first
        // school type's row.
        Assert.Equal("Primary School", TextOf("GradeSelection/Content/0/Text"));
        Find("GradeSelection/Content/0").GetComponent<DataFields>().MoveToGrade();
        Host.Run(0.1f);
        Transform grades = Find("GradeSelection/Content").transform;
        Assert.Equal(3, grades.childCount);
        // After a school is picked, Content holds three rows, the grades of that school. Each row
        // carries the clone name of its template.
        Assert.Equal("Grade 1", grades.Find("Grade(Clone)").Find("Text").GetComponent<Text>().text);

        grades.GetChild(1).GetComponent<DataFields>().MoveToPassword();
        // Choosing the second grade row stores grade id "2" before the password step.
        Assert.Equal("2", PlayerPrefs.GetString(PlayerPrefsKeys.gradeID));
        string email = Register();
        Field("PasswordSignUp/FullName").text = "Omar Ali";
        Field("PasswordSignUp/Email").text = email;
        Field("PasswordSignUp/Password").text = "secret2";
        ui.validateEmail(Field("PasswordSignUp/Email"));
        ui.SignUP();
        Host.Run(0.1f);
        // Register has already created this address on the API, so signing up with it is refused.
        Assert.Equal("The email has already been taken", Alert());

        Field("PasswordSignUp/Email").text = "new." + email;
        ui.validateEmail(Field("PasswordSignUp/Email"));
        ui.SignUP();
        Host.Run(0.1f);
        // Prefixing "new." gives an unused address. The sign-up then succeeds, signs the student
        // in and opens LetsStart.
        Assert.True(Shown("LetsStart"));
        Assert.Equal("Omar Ali", PlayerPrefs.GetString(PlayerPrefsKeys.fullName));

        // Unlike the first offline visit, this one still lists the school types once they have
        // been fetched online.
        Host.Reachability = NetworkReachability.NotReachable;
        ui.TransitTo(View("GradeSelection"));
        Host.Run(0.1f);
        Assert.Equal("Secondary School", TextOf("GradeSelection/Content/1/Text"));
    }

    [Fact]
    public void ChangePasswordIsSentWithTheTokenAndRefusedWhenIncomplete()
    {
        string email = Register();
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, Token(email));
        Start();
        ui.TransitTo(View("ChangePassword"));
        Field("ChangePassword/Old").text = "secret1";
        ui.changePassword();
        Assert.Equal("Fill all fields", Alert());

        Field("ChangePassword/New").text = "secret9";
        Host.Reachability = NetworkReachability.NotReachable;
        // Runs 155 frames (3.1 / 0.02) before the next attempt. The reachability is already
        // NotReachable when changePassword checks it.
        Host.Run(3.1f);
        ui.changePassword();
        Assert.Equal("Check your internet connnection!", Alert());

        Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Host.Run(3.1f);
        Field("ChangePassword/Old").text = "wrong";
        ui.changePassword();
        Host.Run(0.1f);
        Assert.Equal("The current password is incorrect", Alert());

        Field("ChangePassword/Old").text = "secret1";
        ui.changePassword();
        Host.Run(0.1f);
        Assert.True(Shown("WhatsNew"));
        Assert.DoesNotContain("secret9", File.ReadAllText(Path.Combine(Host.DataPath, "PlayerPrefs.json")));
        // Logs in directly with the new password, which shows the server accepted the change.
        Assert.True((bool)Post("/student/login", "email", email, "password", "secret9")["status"]);
    }

    [Fact]
    public void LogOutForgetsTheSessionAndTheNextStartShowsLogin()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, "session");
        PlayerPrefs.SetString(PlayerPrefsKeys.firstTime, "true");
        PlayerPrefs.SetString(PlayerPrefsKeys.QuestionsReport, "q1=a");
        Start();
        // logout drops the pending report and forgets the session. With the session gone, the next
        // start opens Login even though firstTime is still "true".
        ui.logout();
        Assert.Equal(string.Empty, PlayerPrefs.GetString(PlayerPrefsKeys.QuestionsReport));
        Host.Clear();
        Start();
        Assert.True(Shown("Login"));
    }

    [Fact]
    public void ProfileShowsTheStoredEmailAndTheArabicNameShaped()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.email, "sara@example.com");
        PlayerPrefs.SetString(PlayerPrefsKeys.fullName, "محمد");
        Start();
        ui.TransitTo(View("Profile"));
        Assert.Equal("Email : sara@example.com", TextOf("Profile/Email"));
        // The expected value is the stored name in Arabic contextual presentation forms, written
        // last letter first, so it reads right to left in a left-to-right Text.
        Assert.Equal("Full Name : \uFEAA\uFEE4\uFEA4\uFEE3", TextOf("Profile/FullName"));
    }
}

/*
 * Builds the whole main screen in code, in the shape a scene file would hold. A Canvas root
 * carries the header, the footer and one inactive child per view, and a separate inactive Prefabs
 * root holds the list templates. The scripts on these objects get their serialized fields filled
 * by reflection. Every script that needs the UI controller or the API caller gets the same
 * ControllersAccess instance. Everything is made under inactive parents so that no Awake runs
 * before its fields are set. Activating the root at the end wakes the active part in one pass.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: no scene file is written, so this builds the app's main screen as its scene holds it,
/// with the serialized fields the scene sets, and sets it going.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// Set by Load before any View call, because View parents each view here.
    /// </summary>
    static Transform canvas;

    /// <summary>
    /// Builds everything inactive, as a scene is read, then activates the canvas; the host's first
    /// frame runs Start.
    /// </summary>
    public static GameObject Load()
    {
        // One instance is shared by every script given "controllersAccess", so all of them see the
        // same UIController and ApiControler once those register.
        ControllersAccess access = ScriptableObject.CreateInstance<ControllersAccess>();
        GameObject root = new GameObject("Canvas");
        // The root stays inactive until the end, so adding a component does not wake it while its
        // fields are still empty.
        root.SetActive(false);
        canvas = root.transform;

        GameObject header = Obj("Header", canvas, false);
        Obj("Logo", header.transform);
        Label("Title", header.transform);
        GameObject headerBack = Obj("HeaderBack", canvas, false);
        Label("BackName", headerBack.transform);
        GameObject footer = Obj("Footer", canvas, false);
        // Kept so it can be given to UIController as previousFooterButton.
        RectTransform whatsIcon = (RectTransform)Add<Image>(Obj("whatsIcon", footer.transform)).transform;
        foreach (string icon in new[] { "subIcon", "profileIcon", "settingsIcon" })
        {
            Add<Image>(Obj(icon, footer.transform));
        }

        // The View flags are header, footer and back bar, then the title and the back label.
        // Login, for example, has only a back bar that reads "Welcome".
        RectTransform welcome = View("Welcome", false, false, false, "", "");
        RectTransform login = View("Login", false, false, true, "", "Welcome");
        InputField email = Field("Email", login);
        InputField password = Field("Password", login);
        // Empty arrays are given, rather than none, so the script's lists exist even where a
        // screen has no texts or images.
        Add<resetData>(login.gameObject, "fields", new[] { email, password }, "texts", new Text[0], "images", new Image[0]);
        RectTransform letsStart = View("LetsStart", false, false, false, "", "");

        // The templates sit outside the canvas with an inactive parent, so their scripts never
        // wake. Each template is itself active, so an Instantiate copy made from it is active and
        // wakes at once.
        RectTransform prefabs = (RectTransform)Obj("Prefabs", null, false).transform;
        GameObject school = Item("School", prefabs, access);
        Label("Text", school.transform);
        GameObject grade = Item("Grade", prefabs, access);
        Label("Text", grade.transform);
        GameObject card = Item("Card", prefabs, access);
        Transform info = Obj("Info", card.transform).transform;
        Label("Lesson name", info);
        Label("description", info);
        Label("subject Name", info);
        Add<Image>(Obj("Image", card.transform));

        RectTransform gradeSelection = View("GradeSelection", false, false, true, "", "Back");
        // The URL values are paths that ApiControler appends to Server.domain.
        Add<gradeController>(gradeSelection.gameObject, "contentContainer", Obj("Content", gradeSelection), "SCHOOL", school, "GRADE", grade, "URL", "/school-types", "controllersAccess", access);

        RectTransform signUp = View("PasswordSignUp", false, false, true, "", "Back");
        // The record is filled with fields first, so the same InputFields can go to
        // fixArabicInputData, resetData and UIController.
        UIController.RegisterInformations regInfos = new UIController.RegisterInformations { fullName = Field("FullName", signUp), email = Field("Email", signUp), password = Field("Password", signUp) };
        Add<fixArabicInputData>(regInfos.fullName.gameObject, "controllersAccess", access);
        Add<resetData>(signUp.gameObject, "fields", new[] { regInfos.fullName, regInfos.email, regInfos.password }, "texts", new Text[0], "images", new Image[0]);

        RectTransform whatsNew = View("WhatsNew", true, true, false, "What's new", "");
        GameObject content = Obj("Content", whatsNew);
        Obj("Title", content.transform);
        Add<whatsnewController>(whatsNew.gameObject, "URL", "/whats-new", "myScrollRect", Add<ScrollRect>(whatsNew.gameObject), "controllersAccess", access,
            "date", Label("Date", whatsNew).gameObject, "contentContainer", content, "newPrefab", card);

        RectTransform simulationView = View("Simulation", false, false, true, "", "What's new");
        foreach (string text in new[] { "LESSON Number", "Lesson Name", "Goals", "Lesson description", "Summary Content" })
        {
            Label(text, simulationView);
        }
        Add<Image>(Obj("Lisson Image", simulationView));
        // The loader starts empty, so the show command prints it as "fill 0".
        Image loader = Add<Image>(Obj("Loader", simulationView), "fillAmount", 0f);
        Add<SimulationController>(simulationView.gameObject, "URL", "/simulation", "controllersAccess", access, "video", Add<Button>(Obj("Normal", simulationView)),
            "vr", Add<Button>(Obj("VR", simulationView)), "loader", loader, "loaderPrecent", Label("Percent", loader.transform));

        RectTransform subjectsView = View("Subjects", true, true, false, "Subjects", "");
        string[] subjects = { "Physics", "Biology", "Chemistry", "Math" };
        for (int i = 0; i < subjects.Length; i++)
        {
            // Subject ids are 1-based list positions: Physics gets "1" and Math gets "4".
            Add<openSubject>(Obj(subjects[i], subjectsView), "subject_id", (i + 1).ToString(), "subject_name", subjects[i], "controllersAccess", access);
        }
        RectTransform subjectView = View("Subject", true, true, true, "", "Subjects");
        Add<SubjectController>(subjectView.gameObject);

        RectTransform profile = View("Profile", true, true, false, "Profile", "");
        Add<fillData>(profile.gameObject, "Email", Label("Email", profile), "FullName", Label("FullName", profile), "controllersAccess", access);
        RectTransform changePassword = View("ChangePassword", false, false, true, "", "Profile");
        InputField oldPassword = Field("Old", changePassword);
        InputField newPassword = Field("New", changePassword);
        Add<resetData>(changePassword.gameObject, "fields", new[] { oldPassword, newPassword }, "texts", new Text[0], "images", new Image[0]);

        RectTransform settings = View("Settings", true, true, false, "Settings", "");
        GameObject sound = Add<Image>(Obj("Sound", settings)).gameObject;
        GameObject sfx = Add<Image>(Obj("SFX", settings)).gameObject;

        RectTransform alert = View("Alert", false, false, false, "", "");
        Add<updateAlert>(alert.gameObject, "MSG", Label("Message", alert));
        RectTransform loading = View("Loading", false, false, false, "", "");

        // UIController is added last so that every view it refers to already exists. Its arguments
        // are evaluated first, so ApiControler lands on the root before it, and so wakes before
        // it.
        Add<UIController>(root, "welcome", welcome.gameObject, "whatsNew", whatsNew, "LetsStart", letsStart, "subjectView", subjectView, "subjectsView", subjectsView,
            "simulationView", simulationView, "PasswordSignUp", signUp, "login", login, "header", header, "headerBack", headerBack, "footer", footer,
            "footerButtonPressedColor", new Color(0.2f, 0.5f, 1, 1), "footerButtonUnPressedColor", new Color(0.6f, 0.6f, 0.6f, 1),
            "APIController", Add<ApiControler>(root, "controllersAccess", access), "email", email, "password", password,
            "changePasswordFieldOld", oldPassword, "changePasswordFieldNew", newPassword, "GradeSelection", gradeSelection, "alert", alert, "loading", loading,
            "regInfos", regInfos, "previousFooterButton", whatsIcon, "controllersAccess", access, "SoundSettingsBTN", sound, "sfxSettingsBTN", sfx,
            "On", new Sprite { name = "On" }, "Off", new Sprite { name = "Off" }, "sound", Add<AudioSource>(Obj("Music", canvas)), "sfx", Add<AudioSource>(Obj("Effects", canvas)));

        // Activation wakes the root's components in the order they were added, then the active
        // children in the order they were created. The inactive views and the Prefabs tree stay
        // asleep.
        root.SetActive(true);
        return root;
    }

    static GameObject Obj(string name, Transform parent, bool active = true)
    {
        GameObject obj = new GameObject(name);
        // The parent is set before activation, so an object made under an inactive parent never
        // counts as active on its own.
        obj.transform.SetParent(parent);
        obj.SetActive(active);
        return obj;
    }

    /// <summary>
    /// Adds a component with its serialized fields given as name, value pairs, as the scene file sets them.
    /// </summary>
    static T Add<T>(GameObject obj, params object[] fields) where T : Component, new()
    {
        T component = obj.AddComponent<T>();
        // Arguments come in name/value pairs. A misspelled name makes GetField return null, so
        // SetValue throws, and a value of the wrong type also throws. Only fields declared on T or
        // public inherited ones are found.
        for (int i = 0; i < fields.Length; i += 2)
        {
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        }
        return component;
    }

    static Text Label(string name, Transform parent)
    {
        return Add<Text>(Obj(name, parent));
    }

    static InputField Field(string name, Transform parent)
    {
        return Add<InputField>(Obj(name, parent));
    }

    static GameObject Item(string name, Transform parent, ControllersAccess access)
    {
        // Every list template carries a DataFields that holds the shared access.
        return Add<DataFields>(Obj(name, parent), "controllersAccess", access).gameObject;
    }

    static RectTransform View(string name, bool header, bool footer, bool back, string title, string backName)
    {
        GameObject view = Obj(name, canvas, false);
        // The field name "headerBacName" is kept as it stands, since reflection matches it
        // exactly.
        Add<headerFooterController>(view, "header", header, "footer", footer, "headerBack", back, "headerTitle", title, "headerBacName", backName);
        return (RectTransform)view.transform;
    }
}

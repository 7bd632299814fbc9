/*
 * Drives the app's screen flow. It picks the first screen from saved PlayerPrefs state, then shows
 * one RectTransform view at a time while keeping a back stack in previousViews. Sign-in, sign-up,
 * password-change and pending simulation-report requests go out through APIController. Replies
 * come back through static ApiControler events, which OnEnable subscribes and OnDisable removes;
 * each handler parses the JSON into a Response and either moves on or shows the alert panel with
 * the server message. validationFlag, set by validateEmail, must be true before ActualSignIn or
 * TransitToWithValidation will act. Music and SFX toggles are stored as 0/1 ints in PlayerPrefs
 * and mirrored on button sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text.RegularExpressions;

public class UIController : MonoBehaviour {

    public GameObject welcome;
    public RectTransform whatsNew,LetsStart, subjectView, subjectsView, simulationView, PasswordSignUp, login;
    public GameObject header, headerBack, footer;
    public Color footerButtonPressedColor, footerButtonUnPressedColor;
    public ApiControler APIController;
    public InputField email, password, changePasswordFieldOld, changePasswordFieldNew;
    public GameObject lessons, tasks;
    public RectTransform GradeSelection, alert, loading;
    public RegisterInformations regInfos;

    [System.Serializable]
    public class RegisterInformations
    {
        /// <summary>
        /// Sign-up form fields read by SignUP and, after a successful registration, by
        /// OnSignUpResponse; SignUP takes the grade from PlayerPrefs rather than from grade_id.
        /// </summary>
        public InputField fullName, email, password, grade_id;
    }

    RectTransform from;
    [SerializeField]
    RectTransform currentView;
    [SerializeField]
    RectTransform previousFooterButton;

    [SerializeField]
    public ControllersAccess controllersAccess;

    [HideInInspector]
    public Stack<RectTransform> previousViews;

    /// <summary>
    /// Result of the last validateEmail call; it starts false, so sign-in does nothing until an
    /// email field has been validated.
    /// </summary>
    bool validationFlag;
    /// <summary>
    /// Accepts a local part of letters, digits, underscore, hyphen and dot, then either a bracketed
    /// numeric address or dotted domain labels, ending in two or more letters or one to three
    /// digits.
    /// </summary>
    const string MatchEmailPattern = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";


    public GameObject SoundSettingsBTN;
    public Sprite On;
    public Sprite Off;
    public AudioSource sound;
    public AudioSource sfx;
    public GameObject sfxSettingsBTN;



    /// <summary>
    /// Picks the first view. A stored token opens whatsNew with the footer and the saved sound
    /// states. Otherwise a firstTime value of "true" opens login. Otherwise the welcome view opens
    /// and both music and SFX are reset to off.
    /// </summary>
    void Start()
    {
		Screen.orientation = ScreenOrientation.Portrait;
        Application.lowMemory += OnLowMemory;
        print(Application.persistentDataPath);
        Screen.orientation = ScreenOrientation.Portrait;
        previousViews = new Stack<RectTransform>();
        controllersAccess.uIController = this;

        if (isloggedIn() )
        {  
            whatsNew.gameObject.SetActive(true);
            currentView = whatsNew;
            footer.gameObject.SetActive(true);
            // GetInt returns 0 for a missing key, so music starts only when it was turned on
            // earlier.
            if (PlayerPrefs.GetInt(PlayerPrefsKeys.sound) == 1)
            {
                sound.Play();
                SoundSettingsBTN.GetComponent<Image>().sprite = On;
            }
            else
            {
                SoundSettingsBTN.GetComponent<Image>().sprite = Off;
            }
            // Any stored SFX value other than 0 shows the On sprite, while playSFX plays only at
            // exactly 1.
            if(PlayerPrefs.GetInt(PlayerPrefsKeys.SFX) == 0)
            {
                sfxSettingsBTN.GetComponent<Image>().sprite = Off;
            }
            else
            {
                sfxSettingsBTN.GetComponent<Image>().sprite = On;
            }
        }
        else if(PlayerPrefs.GetString(PlayerPrefsKeys.firstTime) == "true")
        {
            
            login.gameObject.SetActive(true);
            currentView = login;
        }
        else
        {
           
            PlayerPrefs.SetInt(PlayerPrefsKeys.sound, 0);
            PlayerPrefs.SetInt(PlayerPrefsKeys.SFX, 0);
            sound.Stop();
            welcome.gameObject.SetActive(true);
            currentView = welcome.GetComponent<RectTransform>();
        }

        // The first view becomes the bottom of the back stack, so Escape on it quits instead of
        // going back.
        previousViews.Push(currentView);

        // Language is reset to "en" on every start, and ActualSignIn sends this value as lang.
        PlayerPrefs.SetString(PlayerPrefsKeys.Language, "en");

        // A report saved earlier is posted again here. OnChangeSimulationReport clears it only
        // after a successful reply, so it is resent at each start until the server accepts it.
        if (PlayerPrefs.GetString(PlayerPrefsKeys.QuestionsReport).Length > 0)
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("report", PlayerPrefs.GetString(PlayerPrefsKeys.QuestionsReport));

   
            Hashtable sHeaders = new Hashtable();
            sHeaders.Add("Authorization",  PlayerPrefs.GetString(PlayerPrefsKeys.Token));

            APIController.CALLAPI("/student/simulation-answers", ApiType.Post, ApiFunctionCAllName.simulationReport, sHeaders, hashtable);

        }
          
           
    }

    /// <summary>
    /// Registered on Application.lowMemory in Start; frees unreferenced assets and forces a garbage
    /// collection.
    /// </summary>
    private void OnLowMemory()
    {
        print("LOW MEMORY");
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    public void gotoWebsite()
    {
        Application.OpenURL("http://classroom-app.example/");
    }

    /// <summary>
    /// True only when every character is in the ASCII range U+0000 to U+007F. An empty string fails
    /// the one-or-more match and returns false, so callers treat it as non-English.
    /// </summary>
    public bool IsEnglish(string title)
    {
     
        
        string pattern = @"^[\u0000-\u007F]+$";
         Regex reg = new Regex(pattern);
        if (reg.IsMatch(title))
        {
            return true;
        }
       
        
        return false;
    }

    /// <summary>
    /// Every subscription here is removed in OnDisable, so a disabled controller receives no API
    /// replies.
    /// </summary>
    private void OnEnable()
    {
        ApiControler.OnSignInResponse += OnSignInResponse;
        ApiControler.OnSignUpResponse += OnSignUpResponse;
        ApiControler.OnChangePasswordResponse += OnChangePasswordResponse;
        ApiControler.OnChangeSimulationReport += OnChangeSimulationReport;
    }

    private void OnDisable()
    {
        ApiControler.OnSignInResponse -= OnSignInResponse;
        ApiControler.OnSignUpResponse -= OnSignUpResponse;
        ApiControler.OnChangePasswordResponse -= OnChangePasswordResponse;
        ApiControler.OnChangeSimulationReport -= OnChangeSimulationReport;
    }

    /// <summary>
    /// Any non-empty stored token counts as logged in; nothing here checks the token with the
    /// server.
    /// </summary>
    bool isloggedIn()
    {
        
        if (PlayerPrefs.GetString(PlayerPrefsKeys.Token).Length > 0 )
        {
          
            return true;
        }
        else
        {
            return false;
        }

    }

    /// <summary>
    /// Sets validationFlag from the given field: non-empty text matching MatchEmailPattern gives
    /// true, and anything else gives false plus a debug log.
    /// </summary>
    public void validateEmail(InputField email)
    {
       
        Regex regex = new Regex(MatchEmailPattern);
        if (email.text.Length > 0 && regex.IsMatch(email.text))
        {
            validationFlag = true;
        }
        else
        {
            validationFlag = false;
            Debug.Log("Email is not valid");
        }
    }

    public void SignIn()
    {
        ActualSignIn(email.text, password.text);
    }

    /// <summary>
    /// Returns silently unless validationFlag is true. The email is saved to PlayerPrefs before the
    /// request, whether or not the login later succeeds, and the reply arrives in OnSignInResponse.
    /// </summary>
    public void ActualSignIn(string email , string password)
    {
        if (!validationFlag)
        {
            return;
        }
        Hashtable hashtable = new Hashtable();
        hashtable.Add("email", email);
        hashtable.Add("password", password);
        PlayerPrefs.SetString(PlayerPrefsKeys.email, email);
        hashtable.Add("lang", PlayerPrefs.GetString(PlayerPrefsKeys.Language));
        APIController.CALLAPI("/student/login", ApiType.Post, ApiFunctionCAllName.SignIn, null, hashtable);
    }

    /// <summary>
    /// Posts the registration with no auth header and no validation check, and the reply goes to
    /// OnSignUpResponse.
    /// </summary>
    public void SignUP()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("fullname", regInfos.fullName.text);
        hashtable.Add("email", regInfos.email.text);
        hashtable.Add("password", regInfos.password.text);
        hashtable.Add("grade_id", PlayerPrefs.GetString(PlayerPrefsKeys.gradeID));
         APIController.CALLAPI("/student/register", ApiType.Post, ApiFunctionCAllName.SignUp, null, hashtable);



   
    }

    /// <summary>
    /// Needs both fields non-empty and a network connection, or it shows an alert instead. The new
    /// password is sent twice, as password and as password_confirmation, so the two always match.
    /// </summary>
    public void changePassword()
    {
        if (changePasswordFieldOld.text.Length > 0 && changePasswordFieldNew.text.Length > 0)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("current_password", changePasswordFieldOld.text);
                hashtable.Add("password", changePasswordFieldNew.text);
                hashtable.Add("password_confirmation", changePasswordFieldNew.text);



                Hashtable sHeaders = new Hashtable();
                sHeaders.Add("Authorization", PlayerPrefs.GetString(PlayerPrefsKeys.Token));

                APIController.CALLAPI("/student/password/change", ApiType.Post, ApiFunctionCAllName.ChangePassword, sHeaders, hashtable);
            }
            else
            {
                alert.GetComponent<updateAlert>().msg = "Check your internet connnection!";
                alert.gameObject.SetActive(true);
            }
        }
        else
        {
            alert.GetComponent<updateAlert>().msg = "Fill all fields";
            alert.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// On success the back stack is cleared before TransitTo pushes the next view, and the token
    /// and full name from the first data entry are saved. The first successful login, while
    /// firstTime is not yet "true", sets it and shows LetsStart; later logins go to whatsNew.
    /// </summary>
    public void OnSignInResponse(string resp)
    {
        Response response = JsonUtility.FromJson<Response>(resp);
        if (response.status == true)
        {
            previousViews.Clear();
            PlayerPrefs.SetString(PlayerPrefsKeys.Token, response.data[0].token);
            PlayerPrefs.SetString(PlayerPrefsKeys.fullName, response.data[0].fullname);
            if (PlayerPrefs.GetString(PlayerPrefsKeys.firstTime) != "true")
            {
                PlayerPrefs.SetString(PlayerPrefsKeys.firstTime, "true");
                TransitTo(LetsStart);
            }
            else
            {
                TransitTo(whatsNew);
            }
        }
        else
        {
            alert.GetComponent<updateAlert>().msg = response.msg;
            alert.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// On success the history is cleared before going to whatsNew, so Back cannot return to the
    /// password form.
    /// </summary>
    public void OnChangePasswordResponse(string resp)
    {
        Response response = JsonUtility.FromJson<Response>(resp);
        if (response.status == true)
        {
            previousViews.Clear();
            TransitTo(whatsNew);

        }
        else
        {
            alert.GetComponent<updateAlert>().msg = response.msg;
            alert.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A successful registration signs in with the same email and password; that sign-in still
    /// needs validationFlag to have been set true earlier.
    /// </summary>
    public void OnSignUpResponse(string resp)
    {
 
        Response response = JsonUtility.FromJson<Response>(resp);
        if (response.status == true)
        {
            ActualSignIn(regInfos.email.text,regInfos.password.text);
        }
        else
        {
         
            alert.GetComponent<updateAlert>().msg = response.msg;
            alert.gameObject.SetActive(true);
        }

    }

    public void TransitToWithValidation(RectTransform destination)
    {
        if (validationFlag)
        {
            TransitTo(destination);
        }
    }

    /// <summary>
    /// Pushes before switching, so the stack top matches currentView. Header and footer change only
    /// when destination has a headerFooterController; otherwise they keep the previous view's
    /// state.
    /// </summary>
    public void TransitTo(RectTransform destination)
    {
        previousViews.Push(destination);
        currentView.gameObject.SetActive(false);
        destination.gameObject.SetActive(true);

        if (destination.GetComponent<headerFooterController>() != null)
        {
            updateHeaderAndFooter(destination);
        }
        currentView = destination;

    }

    /// <summary>
    /// Applies the headerFooterController flags: footer visibility directly, the header with its
    /// title in child 1's Text, and the back bar with its label in child 0's Text.
    /// </summary>
    void updateHeaderAndFooter(RectTransform destination)
    {
        footer.SetActive(destination.GetComponent<headerFooterController>().footer);


        if (destination.GetComponent<headerFooterController>().header)
        {
            header.SetActive(true);
            header.transform.GetChild(1).GetComponent<Text>().text = destination.GetComponent<headerFooterController>().headerTitle;

        }
        else
        {
            header.SetActive(false);
        }


        if (destination.GetComponent<headerFooterController>().headerBack)
        {
            headerBack.SetActive(true);
            headerBack.transform.GetChild(0).GetComponent<Text>().text = destination.GetComponent<headerFooterController>().headerBacName;
        }
        else
        {
            headerBack.SetActive(false);
        }
    }


    /// <summary>
    /// Pops the current view, then shows the one beneath it without removing it, so the stack needs
    /// at least two entries. For example, with signUp on top of login, it hides signUp and leaves
    /// only login, which is shown. It also hides the loading overlay.
    /// </summary>
    public void BackFromView()
    {
        loading.gameObject.SetActive(false);
       
            RectTransform destination;
        currentView = previousViews.Pop();
        currentView.gameObject.SetActive(false);
       
        destination = previousViews.Peek();
        currentView = destination;
        destination.gameObject.SetActive(true);
        if (destination.GetComponent<headerFooterController>() != null)
        {
            updateHeaderAndFooter(destination);
        }
        
    }

    /// <summary>
    /// Resets history to a single root: whatsNew for the button named "whatsIcon", subjectsView for
    /// "subIcon", and for any other name the stack stays empty. It switches no views itself; it
    /// only recolours the previous and the pressed button.
    /// </summary>
    public void FooterTransition(RectTransform button)
    {
        previousViews.Clear();
        if (button.gameObject.name == "whatsIcon")
        {
            previousViews.Push(whatsNew);
        }
        else if (button.gameObject.name == "subIcon")
        {
            previousViews.Push(subjectsView);

        }
        previousFooterButton.GetComponent<Image>().color = footerButtonUnPressedColor;
        button.GetComponent<Image>().color = footerButtonPressedColor;
        previousFooterButton = button;
    }

    /// <summary>
    /// Escape acts as Back: with one view left the app quits, otherwise BackFromView runs. A
    /// garbage collection is also forced every 30th frame.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (previousViews.Count == 1)
            {
                Application.Quit();
            }
            else
            {
                BackFromView();
            }
        }
       

		if (Time.frameCount % 30 == 0)
		{
			System.GC.Collect();
		}
    }

    /// <summary>
    /// Clears the stored token, so isloggedIn is false on the next start, and also clears the
    /// pending report; the views on screen stay as they are.
    /// </summary>
    public void logout()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.QuestionsReport, string.Empty);
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, string.Empty);
        previousViews.Clear();
    }

    /// <summary>
    /// Toggles music: a stored 1 becomes 0 and stops playback, and any other value becomes 1 and
    /// starts it.
    /// </summary>
    public void SoundSettings()
    {
        if (PlayerPrefs.GetInt(PlayerPrefsKeys.sound) == 1)
        {
            PlayerPrefs.SetInt(PlayerPrefsKeys.sound, 0);
            SoundSettingsBTN.GetComponent<Image>().sprite = Off;
            sound.Stop();
        }
        else
        {
            PlayerPrefs.SetInt(PlayerPrefsKeys.sound, 1);
            SoundSettingsBTN.GetComponent<Image>().sprite = On;
            sound.Play();
        }
    }

    /// <summary>
    /// Toggles the SFX flag the same way; nothing plays or stops here, because playSFX reads the
    /// flag on each call.
    /// </summary>
    public void SFXSettings()
    {
        if (PlayerPrefs.GetInt(PlayerPrefsKeys.SFX) == 1)
        {
            PlayerPrefs.SetInt(PlayerPrefsKeys.SFX, 0);
            sfxSettingsBTN.GetComponent<Image>().sprite = Off;
   
        }
        else
        {
            PlayerPrefs.SetInt(PlayerPrefsKeys.SFX, 1);
            sfxSettingsBTN.GetComponent<Image>().sprite = On;

        }
    }

    public void playSFX()
    {
        if(PlayerPrefs.GetInt(PlayerPrefsKeys.SFX) == 1)
        {
            sfx.Play();
        }
    }
    /// <summary>
    /// Clears the stored report only when the server reports success; on failure it is kept for the
    /// next Start.
    /// </summary>
    private void OnChangeSimulationReport(string resp)
    {
        Response response = JsonUtility.FromJson<Response>(resp);
        if (response.status == true)
        {
            PlayerPrefs.SetString(PlayerPrefsKeys.QuestionsReport,string.Empty);
        }

    }
}

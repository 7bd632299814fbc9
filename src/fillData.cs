/*
 * On each enable, fills two labels from saved preferences: the email as stored, and the full name,
 * which first goes through ArabicFixerUI when IsEnglish says it is not English.
 */
using UnityEngine;
using ArabicSupportUI;
public class fillData : MonoBehaviour
{
    public UnityEngine.UI.Text Email;
    public UnityEngine.UI.Text FullName;

    [SerializeField]
    ControllersAccess controllersAccess;

    private void OnEnable()
    {
        // PlayerPrefs.GetString returns an empty string for a missing key, so the label then shows
        // only its prefix.
        Email.text = "Email : " + PlayerPrefs.GetString(PlayerPrefsKeys.email);

        if (!controllersAccess.uIController.IsEnglish(PlayerPrefs.GetString(PlayerPrefsKeys.fullName)))
        {
            FullName.text = "Full Name : " + ArabicFixerUI.FixByLength(PlayerPrefs.GetString(PlayerPrefsKeys.fullName), true, true, 50);
        }
        else
        {
            FullName.text = "Full Name : " + PlayerPrefs.GetString(PlayerPrefsKeys.fullName);
        }

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

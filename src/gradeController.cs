/*
 * Fills a scrollable container with buttons: first schools, from the getGrades API or from the
 * cached copy when offline, and later, through fillGrade, the grades of one school. On enable it
 * shows the loader, clears the container, and then either parses the cache or calls the API and
 * subscribes OnApiResponse to ApiControler.onChangeGrade, which OnDisable removes. Each button's
 * DataFields gets school_type_id or grade_id, which DataFields later uses to navigate. Non-English
 * names go through ArabicFixerUI and are right-aligned.
 */
using UnityEngine;
using ArabicSupportUI;


public class gradeController : MonoBehaviour
{
    public GameObject contentContainer;

    int currentpage = 1;
    int lastPage = 1;
    bool getNews = false;

    [SerializeField]
    string URL = string.Empty;

    [HideInInspector]
    public string simulation_id;

    GameObject tempButton;
    public GameObject SCHOOL;
    public GameObject GRADE;

    [SerializeField]
    ControllersAccess controllersAccess;




    private void OnEnable()
    {
        controllersAccess.uIController.loading.gameObject.SetActive(true);
        ResetContent();

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // Length > 1 treats an empty or one-character cache as missing, so offline use then
            // shows the connection alert.
            if (PlayerPrefs.GetString(PlayerPrefsKeys.school).Length > 1)
            {
                OnApiResponse(PlayerPrefs.GetString(PlayerPrefsKeys.school));
            }
            else
            {
                controllersAccess.uIController.loading.gameObject.SetActive(false);
                controllersAccess.uIController.alert.GetComponent<updateAlert>().msg = "Please check your internet Connection";

                controllersAccess.uIController.alert.gameObject.SetActive(true);


            }


        }
        else
        {
            
            controllersAccess.apiControler.CALLAPI(URL, ApiType.Post, ApiFunctionCAllName.getGrades, null, null);
            // Subscribing here and unsubscribing in OnDisable keeps repeated enable and disable
            // cycles from stacking handlers.
            ApiControler.onChangeGrade += OnApiResponse;
        }


    }


    public void ResetContent()
    {


        // Destroy takes effect at the end of the frame, so childCount does not shrink during the
        // loop and each index still finds a child.
        for (int i = 0; i < contentContainer.transform.childCount; i++)
        {
            Destroy(contentContainer.transform.GetChild(i).gameObject);
        }
    }

    private void OnDisable()
    {
        ApiControler.onChangeGrade -= OnApiResponse;
    }
    /// <summary>
    /// A response with a true status overwrites the cached school list, which MoveToGrade reads
    /// later.
    /// </summary>
    public void OnApiResponse(string resp)
    {
        controllersAccess.uIController.loading.gameObject.SetActive(false);

        ResetContent();
        Response fullresp = JsonUtility.FromJson<Response>(resp);

        // When status is false, the container stays empty and the cached school list is left
        // unchanged.
        if (fullresp.status)
        {
            PlayerPrefs.SetString(PlayerPrefsKeys.school, resp);
            foreach (DataItem item in fullresp.data)
            {
                FillSchoolData(item);
            }

        }

    }
    public void fillGrade(gradeofSchool grade)
    {
        FillGradeData(grade);
    }

    void FillSchoolData(DataItem dataItem)
    {
        tempButton = Instantiate(this.SCHOOL);
        // SetParent keeps the world transform, so localScale is reset afterwards to stop the
        // container's scale from resizing the button.
        tempButton.transform.SetParent(contentContainer.transform);
        tempButton.transform.localScale = Vector3.one;
        tempButton.GetComponent<DataFields>().id = dataItem.school_type_id;
      

        // English names keep the prefab's alignment; only non-English names are right-aligned.
        if (!controllersAccess.uIController.IsEnglish(dataItem.name))
        {
            tempButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = ArabicFixerUI.FixByLength(dataItem.name, true, true, 50);
            tempButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().alignment = TextAnchor.MiddleRight;
        }
        else
        {
            tempButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = dataItem.name;
        }

    }

    void FillGradeData(gradeofSchool dataItem)
    {
        tempButton = Instantiate(this.GRADE);
        tempButton.transform.SetParent(contentContainer.transform);
        tempButton.transform.localScale = Vector3.one;
        tempButton.GetComponent<DataFields>().id = dataItem.grade_id;

        if (!controllersAccess.uIController.IsEnglish(dataItem.grade_name))
        {
            tempButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = ArabicFixerUI.FixByLength(dataItem.grade_name, true, true, 50);
            tempButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().alignment = TextAnchor.MiddleRight;
        }
        else
        {
            tempButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = dataItem.grade_name;
        }

    }
}

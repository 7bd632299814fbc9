/*
 * Loads one simulation's data and prepares it to open. On enable it posts the id and language with
 * the stored token, or, when offline, replays the JSON cached in PlayerPrefs under the simulation
 * key. OnApiResponse keeps the first item's file list, scene name and questions and fills the
 * lesson text and image, caching downloaded images under persistentDataPath/images.
 * downloadSimulation then finds which listed files already sit in persistentDataPath, DOWNLOAD
 * fetches the rest one at a time while FixedUpdate draws progress, and openScene loads the bundle
 * and main scene. These steps share files, fileFound, the counters and indexOfAssetBundle, so a
 * successful response must come before downloadSimulation.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using ArabicSupportUI;
using LanbeVan.VR.SDK;

public class SimulationController : MonoBehaviour {

    /// <summary>
    /// Both buttons are disabled while a download is under way and enabled again on each enable or
    /// after a failed file.
    /// </summary>
    public Button video, vr;
    GameObject tempLessonInstance, tempTaskInstance, tasksContainer;
    [SerializeField] string URL = string.Empty;
    /// <summary>
    /// Must be set before the object is enabled: it is posted, forms the cache key, and is parsed
    /// with int.Parse in downloadSimulation, so it must be numeric.
    /// </summary>
    [HideInInspector]
    public string simulation_id;
    [SerializeField] ControllersAccess controllersAccess;
    [SerializeField] GameObject lessonPrefab, taskPrefab;
    /// <summary>
    /// Holds the first data item's files after a good response; fileFound is indexed in step with
    /// it.
    /// </summary>
    filesOfSimualtion[] files;
    string mainScene, unityQuest, simulationID;
    /// <summary>
    /// Files finished so far in the current download, held as a float so the divisions in
    /// FixedUpdate give fractions.
    /// </summary>
    float currentDownloadingFile = 0;
    UnityWebRequest wwwFile, wwwFileSize;
    bool[] fileFound;
    int totalFilestoDownload;
    /// <summary>
    /// Number of listed files when the download starts; unlike totalFilestoDownload it is not
    /// reduced, so FixedUpdate can divide by it.
    /// </summary>
    int FIXEDtotalFilestoDownload;
    int indexOfAssetBundle = -1;
    public Image loader;
    public Text loaderPrecent;
    /// <summary>
    /// Runs on every enable, so each opening resets progress, disposes a leftover request and
    /// clears Unity's cache before asking for data again.
    /// </summary>
    void OnEnable()
    {

        currentDownloadingFile = 0;
        Resources.UnloadUnusedAssets();
        Caching.ClearCache();

        if (wwwFile != null)
        {
            wwwFile.Dispose();
            wwwFile = null;
        }

        controllersAccess.uIController.loading.gameObject.SetActive(true);
        // Until a response arrives files is empty, so downloadSimulation finds nothing to fetch
        // and openScene, with no bundle index, opens nothing.
        files = new filesOfSimualtion[0];
        vr.interactable = true;
        video.interactable = true;
        Caching.ClearCache();

        tasksContainer = GameObject.FindGameObjectWithTag("Tasks Container");

        Hashtable headers = new Hashtable();
        headers.Add("Authorization", PlayerPrefs.GetString(PlayerPrefsKeys.Token));

        //POST PARAMETERS
        Hashtable Params = new Hashtable();
        Params.Add("simulation_id", simulation_id);
        Params.Add("lang", PlayerPrefs.GetString(PlayerPrefsKeys.Language));

        // Offline, the response that OnApiResponse cached under the simulation key is replayed
        // directly; without one, an alert is shown and nothing loads.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            print(PlayerPrefs.GetString(PlayerPrefsKeys.simualtion + simulation_id));
            if (PlayerPrefs.GetString(PlayerPrefsKeys.simualtion + simulation_id) != string.Empty)
            {
                OnApiResponse(PlayerPrefs.GetString(PlayerPrefsKeys.simualtion + simulation_id));
            }
            else
            {
                controllersAccess.uIController.alert.GetComponent<updateAlert>().msg = "Check your internet connnection!";
                controllersAccess.uIController.alert.gameObject.SetActive(true);
            }
        }
        else
        {
            controllersAccess.apiControler.CALLAPI(URL, ApiType.Post, ApiFunctionCAllName.GetSimulationData, headers, Params);
        }

        // Subscribed on each enable and removed in OnDisable, so one handler is attached per
        // enabled period and the online reply arrives through it.
        ApiControler.OnGetSimulationDataResponse += OnApiResponse;

    }

    private void OnDisable()
    {
        ApiControler.OnGetSimulationDataResponse -= OnApiResponse;
    }

    /// <summary>
    /// data[0] is read without a check, so a true status needs at least one item; every item is
    /// then drawn into the same UI objects, so the last one's text and image stay visible.
    /// </summary>
    public void OnApiResponse(string resp)
    {
        print(resp);
        controllersAccess.uIController.loading.gameObject.SetActive(false);
        Response response = JsonUtility.FromJson<Response>(resp);
        if (response.status == true)
        {
            // A good response is cached, keyed by the first data item's id.
            PlayerPrefs.SetString(PlayerPrefsKeys.simualtion + response.data[0].simulation_id, resp);
            files = response.data[0].files;
            mainScene = response.data[0].mainScene;
            unityQuest = response.data[0].unityQuest;
            simulationID = response.data[0].simulation_id;
            foreach (var item in response.data)
            {

                FillSimulationData(item);
                StartCoroutine(FillImages(item.image));

            }
        }
        else
        {
            controllersAccess.uIController.alert.GetComponent<updateAlert>().msg = response.msg;
            controllersAccess.uIController.alert.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Finds each UI Text by object name; text that IsEnglish rejects goes through
    /// ArabicFixerUI.FixByLength with a length of 50, 100 or 150 and is aligned to the right.
    /// </summary>
    void FillSimulationData(DataItem dataItem)
    {
        GameObject.Find("LESSON Number").GetComponent<Text>().text = "LESSON " + dataItem.sort;

        if (!controllersAccess.uIController.IsEnglish(dataItem.name))
        {
            GameObject.Find("Lesson Name").GetComponent<Text>().text = ArabicFixerUI.FixByLength(dataItem.name, true, true, 50);
            GameObject.Find("Lesson Name").GetComponent<Text>().alignment = TextAnchor.MiddleRight;
        }
        else
        {
            GameObject.Find("Lesson Name").GetComponent<Text>().text = dataItem.name;
        }

        if (!controllersAccess.uIController.IsEnglish(dataItem.goals))
        {
            GameObject.Find("Goals").GetComponent<Text>().text = ArabicFixerUI.FixByLength(dataItem.goals, true, true, 100);
            GameObject.Find("Goals").GetComponent<Text>().alignment = TextAnchor.MiddleRight;
        }
        else
        {
            GameObject.Find("Goals").GetComponent<Text>().text = dataItem.goals;
        }

        if (!controllersAccess.uIController.IsEnglish(dataItem.description))
        {
            GameObject.Find("Lesson description").GetComponent<Text>().text = ArabicFixerUI.FixByLength(dataItem.goals, true, true, 100);
            GameObject.Find("Lesson description").GetComponent<Text>().alignment = TextAnchor.MiddleRight;

            GameObject.Find("Summary Content").GetComponent<Text>().text = ArabicFixerUI.FixByLength(dataItem.description, true, true, 150);
            GameObject.Find("Summary Content").GetComponent<Text>().alignment = TextAnchor.MiddleRight;

        }
        else
        {
            GameObject.Find("Lesson description").GetComponent<Text>().text = dataItem.goals;
            GameObject.Find("Summary Content").GetComponent<Text>().text = dataItem.description;

        }

    }

    /// <summary>
    /// Returns null for an empty path or a missing file; otherwise the 1x1 texture is resized by
    /// LoadImage to the image's size and the sprite is pivoted at its centre.
    /// </summary>
    Sprite LoadSprite(string path)
    {

        if (string.IsNullOrEmpty(path))
            return null;

        if (File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            return sprite;
        }
        return null;
    }
    /// <summary>
    /// Both branches first read persistentDataPath/images/&lt;name&gt;; offline that is all, online
    /// an empty local read falls back to the URL and saves the bytes locally for later offline use.
    /// </summary>
    IEnumerator FillImages(string imageURL)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // The name is the text after the last slash, e.g. "img/lesson.png" gives "lesson.png";
            // with no slash, pos is 0 and the whole string is used.
            int pos = imageURL.LastIndexOf("/") + 1;
            string imageName = imageURL.Substring(pos, imageURL.Length - pos);

            UnityWebRequest www = UnityWebRequestTexture.GetTexture("file:///" + Application.persistentDataPath + "/images/" + imageName);

            yield return www.SendWebRequest();

            if (www.downloadHandler.data.Length > 0)
            {
                // A pivot of (0, 0) anchors the sprite at its bottom-left corner.
                GameObject.Find("Lisson Image").GetComponent<Image>().sprite = Sprite.Create(((DownloadHandlerTexture)www.downloadHandler).texture,
               new Rect(0, 0, ((DownloadHandlerTexture)www.downloadHandler).texture.width, ((DownloadHandlerTexture)www.downloadHandler).texture.height),
                 new Vector2(0, 0));
            }
            www.Dispose();
        }
        else
        {
            int pos = imageURL.LastIndexOf("/") + 1;
            string imageName = imageURL.Substring(pos, imageURL.Length - pos);

            UnityWebRequest www = UnityWebRequestTexture.GetTexture("file:///" + Application.persistentDataPath + "/images/" + imageName);

            yield return www.SendWebRequest();

            print(www.downloadHandler.data.Length);
            if (www.downloadHandler.data.Length > 0)
            {
                GameObject.Find("Lisson Image").GetComponent<Image>().sprite = Sprite.Create(((DownloadHandlerTexture)www.downloadHandler).texture,
               new Rect(0, 0, ((DownloadHandlerTexture)www.downloadHandler).texture.width, ((DownloadHandlerTexture)www.downloadHandler).texture.height),
                 new Vector2(0, 0));
                www.Dispose();
            }
            else
            {
                www.Dispose();
                // Fallback to the remote image, used only when the local copy gave no bytes.
                www = UnityWebRequestTexture.GetTexture(imageURL);
                yield return www.SendWebRequest();
               

                GameObject.Find("Lisson Image").GetComponent<Image>().sprite =
                    Sprite.Create(((DownloadHandlerTexture)www.downloadHandler).texture,
                    new Rect(0, 0, ((DownloadHandlerTexture)www.downloadHandler).texture.width, ((DownloadHandlerTexture)www.downloadHandler).texture.height), new Vector2(0, 0));


                Directory.CreateDirectory(Application.persistentDataPath + "/images/");
                // PathInsideFolder yields null when the name would resolve outside the images
                // folder, and then nothing is written.
                string imagePath = PathInsideFolder(Application.persistentDataPath + "/images/", imageName);
                if (imagePath != null)
                {
                    File.WriteAllBytes(imagePath, www.downloadHandler.data);
                }

                www.Dispose();
            }
        }
    }

    /// <summary>
    /// mode is stored in PlayerPrefs along with the questions and id, then passed on to openScene.
    /// Example: three listed files with two already on disk leave totalFilestoDownload at 1, so
    /// DOWNLOAD runs.
    /// </summary>
    public void downloadSimulation(string mode)
    {
        vr.interactable = false;
        video.interactable = false;

        PlayerPrefs.SetString(PlayerPrefsKeys.VRMode, mode);
        PlayerPrefs.SetString(PlayerPrefsKeys.Questions, unityQuest);
        PlayerPrefs.SetInt(PlayerPrefsKeys.SimulationID, int.Parse(simulation_id));

        DirectoryInfo info = new DirectoryInfo(Application.persistentDataPath);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // GetFiles reads only the top level of persistentDataPath, which is where DOWNLOAD writes.
        var Filesinfo = info.GetFiles("*");

        fileFound = new bool[files.Length];
        totalFilestoDownload = files.Length;
        FIXEDtotalFilestoDownload = totalFilestoDownload;
        indexOfAssetBundle = -1;

        for (int i = 0; i < fileFound.Length; i++)
            fileFound[i] = false;


        for (int i = 0; i < files.Length; i++)
        {

            // The last file whose name contains "vr" is treated as the asset bundle that openScene
            // loads; with none, the index stays -1.
            if (files[i].name.Contains("vr"))
            {
                indexOfAssetBundle = i;
            }

            foreach (FileInfo f in Filesinfo)
            {
                // A listed file counts as present only on an exact, case-sensitive name match.
                if (files[i].name == f.Name)
                {
                    fileFound[i] = true;
                    totalFilestoDownload--;
                    break;
                }

            }
        }

        if (totalFilestoDownload == 0)
        {

            openScene(mode);
        }
        else StartCoroutine(DOWNLOAD(mode));
    }

    /// <summary>
    /// Works only while a file request is live; wwwFile is null between files, so the bar keeps its
    /// last value. Fill is progress/total plus done/total: with 4 files, 1 done and the second half
    /// loaded, 0.5/4 + 1/4 = 0.375, and the text reads 12 + 25 = "37".
    /// </summary>
    private void FixedUpdate()
    {
         print(FIXEDtotalFilestoDownload);
        if (wwwFile != null)
        {
            if (wwwFile.downloadProgress < 1)
            {
                loader.fillAmount = (wwwFile.downloadProgress / FIXEDtotalFilestoDownload) + (currentDownloadingFile / FIXEDtotalFilestoDownload);

            }
            else
                loader.fillAmount = (wwwFile.downloadProgress / FIXEDtotalFilestoDownload) + (currentDownloadingFile / FIXEDtotalFilestoDownload);

            if ((wwwFile.downloadProgress / FIXEDtotalFilestoDownload) < 1)
            {
                print(((int)((wwwFile.downloadProgress / FIXEDtotalFilestoDownload) * 100) + ((currentDownloadingFile / FIXEDtotalFilestoDownload) * 100)).ToString());
                loaderPrecent.text = ((int)((wwwFile.downloadProgress / FIXEDtotalFilestoDownload) * 100) + ((currentDownloadingFile / FIXEDtotalFilestoDownload) * 100)).ToString();
            }

            else
                loaderPrecent.text = ((int)((wwwFile.downloadProgress / FIXEDtotalFilestoDownload) * 100) + (int)((currentDownloadingFile / FIXEDtotalFilestoDownload) * 100)).ToString();

        }
      
    }
    /// <summary>
    /// Files are fetched one after another: a HEAD request for the size, then a GET, each awaited
    /// before the next step.
    /// </summary>
    IEnumerator DOWNLOAD(string mode)
    {

        bool failed = false;
        for (int i = 0; i < files.Length; i++)
        {
            if (!fileFound[i])
            {
                wwwFileSize = UnityWebRequest.Head(files[i].path);

                yield return wwwFileSize.SendWebRequest();

                wwwFile = UnityWebRequest.Get(files[i].path);

                yield return wwwFile.SendWebRequest();

                // A file is kept when its request succeeded and the downloaded byte count, as text,
                // equals the HEAD Content-Length header, if the server sent one.
                string length = wwwFileSize.GetResponseHeader("Content-Length");
                if (wwwFile.error == null && (length == null || wwwFile.downloadedBytes.ToString() == length))
                {
                    // Files are stored flat under their listed name, which is how
                    // downloadSimulation finds them next time; a name that would resolve outside
                    // the folder is counted but not written.
                    string targetPath = PathInsideFolder(Application.persistentDataPath, files[i].name);
                    if (targetPath != null)
                    {
                        File.WriteAllBytes(targetPath, wwwFile.downloadHandler.data);
                    }
                    totalFilestoDownload--;
                    currentDownloadingFile++;
                }
                else
                {
                    // A failed or cut-short file ends the download; its buttons can start it again.
                    failed = true;
                }
                wwwFile.Dispose();
                wwwFile = null;
                wwwFileSize.Dispose();
                wwwFileSize = null;

                // Runs after every file, successful or not, before the failure check.
                Resources.UnloadUnusedAssets();
                Caching.ClearCache();
                if (failed)
                {
                    vr.interactable = true;
                    video.interactable = true;
                    controllersAccess.uIController.alert.GetComponent<updateAlert>().msg = "Check your internet connnection!";
                    controllersAccess.uIController.alert.gameObject.SetActive(true);
                    yield break;
                }
            }
        }

        openScene(mode);


    }

    
    /// <summary>
    /// Resolves the folder to a full path ending in exactly one separator, joins the name and
    /// returns the result only if it still starts with that folder. Example: "../x" or an absolute
    /// path outside it gives null.
    /// </summary>
    private static string PathInsideFolder(string folder, string fileName)
    {
        string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(Path.Combine(baseFull, fileName));
        return full.StartsWith(baseFull, System.StringComparison.Ordinal) ? full : null;
    }

    void openScene(string mode) {
        // Nothing opens unless a file name containing "vr" was found; a bundle loaded by an earlier
        // opening is unloaded first.
        if (indexOfAssetBundle != -1)
        {
            AssetBundle.UnloadAllAssetBundles(false);

            string bundlePath = PathInsideFolder(Application.persistentDataPath, files[indexOfAssetBundle].name);
            if (bundlePath != null)
            {
                // The returned bundle is not kept; the next opening's UnloadAllAssetBundles(false)
                // releases it while leaving its loaded objects.
                AssetBundle.LoadFromFile(bundlePath);
            }
            // Only the exact mode "normal" passes false; any other mode forces landscape-left
            // orientation and passes true. A null bundle path still loads the scene.
            if (mode == "normal")
            {

                StartCoroutine(SceneLoader.LoadSceneWithDevice(mainScene, false));
            }
            else
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                StartCoroutine(SceneLoader.LoadSceneWithDevice(mainScene, true));

            }
        }
    }
}

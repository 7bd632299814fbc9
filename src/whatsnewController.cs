/*
 * Fills a scrolling news list from a paged API. OnEnable clears the list, and one second later
 * Call requests page 1 or, when offline, replays the page-1 reply cached in PlayerPrefs.
 * OnApiResponse adds one prefab per item and starts FillImages, which loads each item's picture
 * from a local images folder or downloads and caches it. getNews gates paging: it is set again
 * only after a page's images are done, and FixedUpdate then asks for the next page once the list
 * is scrolled past halfway. downloadSimulation and DOWNLOAD fetch a simulation's files into
 * persistentDataPath, and openScene loads the asset bundle and scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Networking;
using LanbeVan.VR.SDK;

public class whatsnewController : MonoBehaviour
{
	/// <summary>
	/// Endpoint used for every news request; set in the Inspector.
	/// </summary>
	[SerializeField] string URL = string.Empty;
	public ScrollRect myScrollRect;
	GameObject tempNews;
	[HideInInspector]
	public string simulation_id;
	[SerializeField] ControllersAccess controllersAccess;
	[SerializeField] GameObject date;

	/// <summary>
	/// Simulation files to fetch: name is matched against existing files and used as the saved file
	/// name, and path is the download source.
	/// </summary>
	filesOfSimualtion[] files;
	string mainScene;
	string unityQuest;
	string simulationID;

	/// <summary>
	/// Pages are 1-based. lastPage comes from each reply, and more pages are requested while
	/// currentpage differs from it.
	/// </summary>
	private int currentpage = 1;
	private int lastPage = 1;

	public GameObject contentContainer;
	public GameObject newPrefab;
	/// <summary>
	/// Index in files of the asset bundle, or -1 when none is found; openScene does nothing while
	/// it stays -1.
	/// </summary>
	int indexOfAssetBundle = -1;
	/// <summary>
	/// Allows the next page request. It is cleared while a page is being filled and set again when
	/// FillImages ends.
	/// </summary>
	bool getNews = false;
	byte[] bytes;
	Texture2D texture;
	Sprite sprite;

	UnityWebRequest wwwFile;
	UnityWebRequest wwwFileSize;
	/// <summary>
	/// fileFound marks files already on disk, and totalFilestoDownload counts the rest.
	/// </summary>
	bool[] fileFound;
	int totalFilestoDownload;

	/// <summary>
	/// Each time the panel opens, the list and paging are reset and the date text shows the
	/// weekday, full month name and day of the month. Call runs one second later through Invoke.
	/// </summary>
	void OnEnable()
	{
		controllersAccess.uIController.loading.gameObject.SetActive(true);
		ResetContent();
		currentpage = 1;
		lastPage = 1;

		System.DateTime today = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
		date.GetComponent<Text>().text = today.DayOfWeek + ", " + System.DateTime.Now.ToString("MMMM") + " " + System.DateTime.Now.Day;
		Caching.ClearCache();
		Invoke("Call", 1);
	}

	/// <summary>
	/// Offline, a cached page-1 reply is parsed as if it had just arrived, or an alert is shown if
	/// none is stored. Online, page 1 is posted and OnApiResponse is subscribed to the whatsnew
	/// event, which OnDisable removes.
	/// </summary>
	void Call()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (PlayerPrefs.GetString(PlayerPrefsKeys.whatsNew) != string.Empty)
			{
				OnApiResponse(PlayerPrefs.GetString(PlayerPrefsKeys.whatsNew));
			}
			else
			{
				controllersAccess.uIController.loading.gameObject.SetActive(false);
				controllersAccess.uIController.alert.GetComponent<updateAlert>().msg = "Check your internet connnection!";
				controllersAccess.uIController.alert.gameObject.SetActive(true);
			}
		}
		else
		{
			Hashtable sHeaders = new Hashtable();
			sHeaders.Add("Authorization", PlayerPrefs.GetString(PlayerPrefsKeys.Token));

			Hashtable hashtable = new Hashtable();
			hashtable.Add("page[number]", "1");
			controllersAccess.apiControler.CALLAPI(URL, ApiType.Post, ApiFunctionCAllName.whatsnew, sHeaders, hashtable);

			ApiControler.OnChangewhatsNew += OnApiResponse;
		}


	}

	/// <summary>
	/// normalizedPosition.y runs from 1 at the top to 0 at the bottom, so below 0.5 means the lower
	/// half is in view. getwhatsNew is then called on every physics step and relies on its own
	/// gate.
	/// </summary>
	void FixedUpdate()
	{

		if (myScrollRect.normalizedPosition.y < 0.5f)
		{
			getwhatsNew();
		}

	}

	/// <summary>
	/// Requests the page after currentpage only when more pages remain and getNews is set; clearing
	/// getNews at once stops repeated calls from FixedUpdate. With lastPage 3, pages 2 and 3 are
	/// fetched one at a time, and then currentpage equals lastPage and requests stop.
	/// </summary>
	void getwhatsNew()
	{
		if (currentpage != lastPage && getNews)
		{
			currentpage++;
			getNews = false;

			Hashtable sHeaders = new Hashtable();
			sHeaders.Add("Authorization", PlayerPrefs.GetString(PlayerPrefsKeys.Token));

			Hashtable hashtable = new Hashtable();
			hashtable.Add("page[number]", currentpage.ToString());
			controllersAccess.apiControler.CALLAPI(URL, ApiType.Post, ApiFunctionCAllName.whatsnew, sHeaders, hashtable);
		}

	}

	/// <summary>
	/// Starts at index 1, so the first child of contentContainer is kept and only the earlier news
	/// entries are destroyed; FillImages counts children with this in mind.
	/// </summary>
	void ResetContent()
	{
		for (int i = 1; i < contentContainer.transform.childCount; i++)
		{
			Destroy(contentContainer.transform.GetChild(i).gameObject);
		}
	}

	void OnDisable()
	{
		ApiControler.OnChangewhatsNew -= OnApiResponse;
	}

	/// <summary>
	/// Only a page-1 reply is cached for offline use. Items are built before FillImages starts, so
	/// the coroutine can find each item's child by index.
	/// </summary>
	public void OnApiResponse(string resp)
	{
		controllersAccess.uIController.loading.gameObject.SetActive(false);
		getNews = true;
		Response response = JsonUtility.FromJson<Response>(resp);
		if (response.status == true)
		{
			if (response.data[0].current_page == 1)
			{
				PlayerPrefs.SetString(PlayerPrefsKeys.whatsNew, resp);
			}
			lastPage = response.data[0].last_page;

			foreach (var dataItem in response.data[0].items)
			{
				FillNewsData(dataItem);
			}
			getNews = false;
			StartCoroutine(FillImages(response));

		}
		else
		{
			controllersAccess.uIController.alert.GetComponent<updateAlert>().msg = response.msg;
			controllersAccess.uIController.alert.gameObject.SetActive(true);
		}


	}

	/// <summary>
	/// Creates one list entry under contentContainer, stores the simulation id in DataFields, and
	/// fills the name, description and subject name. Text that IsEnglish rejects, empty text
	/// included, goes through ArabicFixerUI.FixByLength and is right-aligned.
	/// </summary>
	private void FillNewsData(Item dataItem)
	{
		tempNews = Instantiate(newPrefab);
		tempNews.transform.parent = (contentContainer.transform);
		tempNews.transform.localScale = Vector3.one;

		tempNews.GetComponent<DataFields>().id = dataItem.simulation_id;


		if (controllersAccess.uIController.IsEnglish(dataItem.name) == false)
		{

			tempNews.transform.GetChild(0).transform.Find("Lesson name").GetComponent<Text>().text = ArabicSupportUI.ArabicFixerUI.FixByLength(dataItem.name, true, true, 50);

			tempNews.transform.GetChild(0).transform.Find("Lesson name").GetComponent<Text>().alignment = TextAnchor.UpperRight;
		}
		else
		{
			tempNews.transform.GetChild(0).transform.Find("Lesson name").GetComponent<Text>().text = dataItem.name;
		}


		if (controllersAccess.uIController.IsEnglish(dataItem.description) == false)
		{

			tempNews.transform.GetChild(0).transform.Find("description").GetComponent<Text>().text = ArabicSupportUI.ArabicFixerUI.FixByLength(dataItem.description, true, true, 80);

			tempNews.transform.GetChild(0).transform.Find("description").GetComponent<Text>().alignment = TextAnchor.UpperRight;
		}
		else
		{
			tempNews.transform.GetChild(0).transform.Find("description").GetComponent<Text>().text = dataItem.description;
		}


		if (controllersAccess.uIController.IsEnglish(dataItem.subject_name) == false)
		{

			tempNews.transform.GetChild(0).transform.Find("subject Name").GetComponent<Text>().text = ArabicSupportUI.ArabicFixerUI.FixByLength(dataItem.subject_name, true, true, 80);
			tempNews.transform.GetChild(0).transform.Find("subject Name").GetComponent<Text>().alignment = TextAnchor.UpperRight;
		}
		else
		{
			tempNews.transform.GetChild(0).transform.Find("subject Name").GetComponent<Text>().text = dataItem.subject_name;
		}

	}

	/// <summary>
	/// Returns null for an empty path or a missing file. Otherwise it decodes the file bytes into a
	/// texture and builds a sprite covering all of it with a centred pivot.
	/// </summary>
	Sprite LoadSprite(string path)
	{
		if (string.IsNullOrEmpty(path)) return null;
		if (System.IO.File.Exists(path))
		{
			bytes = System.IO.File.ReadAllBytes(path);
			texture = new Texture2D(1, 1);
			texture.LoadImage(bytes);
			sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			texture = new Texture2D(1, 1);
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			bytes = null;
			return sprite;
		}
		return null;
	}

	/// <summary>
	/// Child indexes assume ten items per page plus the kept first child: on page 2 the first item
	/// is child (2 - 1) * 10 + 1 = 11. The image file name is the text after the last '/', so
	/// a/b/pic.png gives pic.png, and a name with no slash is used whole.
	/// </summary>
	IEnumerator FillImages(Response response)
	{
		UnityWebRequest www;
		// Offline, only the local copy under images is tried for each item.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			int i = (currentpage - 1) * 10;


			foreach (var dataItem in response.data[0].items)
			{
				i++;

				int pos = dataItem.image.LastIndexOf("/") + 1;
				string imageName = dataItem.image.Substring(pos, dataItem.image.Length - pos);

				www = UnityWebRequestTexture.GetTexture("file:///" + Application.persistentDataPath + "/images/" + imageName);

				yield return www.SendWebRequest();

				if (www.downloadHandler.data.Length > 0)
				{
					contentContainer.transform.GetChild(i).transform.Find("Image").GetComponent<Image>().sprite = Sprite.Create(((DownloadHandlerTexture)www.downloadHandler).texture,
						new Rect(0, 0, ((DownloadHandlerTexture)www.downloadHandler).texture.width, ((DownloadHandlerTexture)www.downloadHandler).texture.height), new Vector2(0, 0));
				}

				www.Dispose();
				Resources.UnloadUnusedAssets();
				Caching.ClearCache();
				www = null;
			}

		}
		else
		{
			// Online, the local copy is tried first, and a download is made only when it returns
			// no data.
			int i = (currentpage - 1) * 10;
			i++;
			foreach (var dataItem in response.data[0].items)
			{
				int pos = dataItem.image.LastIndexOf("/") + 1;
				string imageName = dataItem.image.Substring(pos, dataItem.image.Length - pos);

				www = UnityWebRequestTexture.GetTexture("file:///" + Application.persistentDataPath + "/images/" + imageName);

				yield return www.SendWebRequest();


				if (www.downloadHandler.data.Length > 0)
				{

					contentContainer.transform.GetChild(i).transform.Find("Image").GetComponent<Image>().sprite = Sprite.Create(((DownloadHandlerTexture)www.downloadHandler).texture, new Rect(0, 0, ((DownloadHandlerTexture)www.downloadHandler).texture.width, ((DownloadHandlerTexture)www.downloadHandler).texture.height), new Vector2(0, 0));

					www.Dispose();
					Resources.UnloadUnusedAssets();
					Caching.ClearCache();
					www = null;
				}
				else
				{
					www.Dispose();
					// The downloaded image is shown, and its bytes are written under images so
					// later loads, offline ones included, find it by the same name.
					www = UnityWebRequestTexture.GetTexture(dataItem.image);
					yield return www.SendWebRequest();
					contentContainer.transform.GetChild(i).transform.Find("Image").GetComponent<Image>().sprite = Sprite.Create(((DownloadHandlerTexture)www.downloadHandler).texture,
						new Rect(0, 0, ((DownloadHandlerTexture)www.downloadHandler).texture.width, ((DownloadHandlerTexture)www.downloadHandler).texture.height), new Vector2(0, 0));

					Directory.CreateDirectory(Application.persistentDataPath + "/images/");
					string imagePath = ResolveInFolder(Application.persistentDataPath + "/images/", imageName);
					if (imagePath != null)
					{
						System.IO.File.WriteAllBytes(imagePath, www.downloadHandler.data);
					}

					www.Dispose();
					Resources.UnloadUnusedAssets();
					Caching.ClearCache();
					www = null;
				}
				// Moves to the child for the next item.
				i++;
			}







		}
		// Re-enables paging only after every image of this page has been handled.
		getNews = true;



	}




	// Downloading the simulation scene and questions.
	public void downloadSimulation(string mode)
	{
		// Saves the mode, questions and simulation id for the scene that opens next, and keeps the
		// screen awake during the download.
		PlayerPrefs.SetString(PlayerPrefsKeys.VRMode, mode);
		PlayerPrefs.SetString(PlayerPrefsKeys.Questions, unityQuest);
		PlayerPrefs.SetString(PlayerPrefsKeys.SimulationID, simulation_id);
		string filePath = Application.persistentDataPath;
		DirectoryInfo dir = new DirectoryInfo(filePath);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Only files directly in persistentDataPath are compared, by exact name.
		FileInfo[] info = dir.GetFiles("*");

		fileFound = new bool[files.Length];
		totalFilestoDownload = files.Length;
		for (int i = 0; i < fileFound.Length; i++)
		{
			fileFound[i] = false;
		}

		for (int i = 0; i < files.Length; i++)
		{
			// Any file whose name contains "vr" is taken as the bundle; when several match, the
			// last one wins.
			if (files[i].name.Contains("vr"))
			{
				indexOfAssetBundle = i;
			}

			foreach (FileInfo f in info)
			{
				if (files[i].name == f.Name)
				{
					// File already exists
					fileFound[i] = true;
					totalFilestoDownload--;
					break;
				}
			}

		}

		// When every file is already present, the scene opens at once with no network access.
		if (totalFilestoDownload == 0)
		{
			openScene(mode);
		}

		else
		{
			StartCoroutine(DOWNLOAD(mode));
		}
	}

	// Coroutine to download the simulation scene and questions.
	IEnumerator DOWNLOAD(string mode)
	{
		bool failed = false;
		for (int i = 0; i < files.Length; i++)
		{
			// Files already present, and names that ResolveInFolder rejects, are skipped without
			// any request.
			string targetPath = fileFound[i] ? null : ResolveInFolder(Application.persistentDataPath, files[i].name);
			if (targetPath != null)
			{
				// A HEAD request reads the expected size before the GET fetches the body.
				wwwFileSize = UnityWebRequest.Head(files[i].path);
				yield return wwwFileSize.SendWebRequest();
				wwwFile = UnityWebRequest.Get(files[i].path);
				yield return wwwFile.SendWebRequest();
				string length = wwwFileSize.GetResponseHeader("Content-Length");
				// The body is written only when the GET has no error and its byte count equals
				// Content-Length, or when that header is missing.
				if (wwwFile.error == null && (length == null || wwwFile.downloadedBytes.ToString() == length))
				{
					File.WriteAllBytes(targetPath, wwwFile.downloadHandler.data);
				}
				else
				{
					// A failed download, or one whose size does not match the content length, ends here.
					failed = true;
				}
			}
			if (wwwFile != null)
			{
				wwwFile.Dispose();
				wwwFile = null;
			}
			if (wwwFileSize != null)
			{
				wwwFileSize.Dispose();
				wwwFileSize = null;
			}
			Resources.UnloadUnusedAssets();
			Caching.ClearCache();
			// The first failure shows an alert and stops the coroutine, so the later files are not
			// fetched and the scene does not open.
			if (failed)
			{
				controllersAccess.uIController.alert.GetComponent<updateAlert>().msg = "Check your internet connnection!";
				controllersAccess.uIController.alert.gameObject.SetActive(true);
				yield break;
			}
		}
		openScene(mode);
	}

	/// <summary>
	/// Returns the full path of name inside folder, or null for an empty name or one that resolves
	/// outside folder. With folder /data, a.bundle gives /data/a.bundle, while ../a.bundle resolves
	/// to /a.bundle, which does not start with /data/, so the result is null.
	/// </summary>
	string ResolveInFolder(string folder, string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		// The trailing separator keeps the prefix test exact, so /data2/x does not count as inside
		// /data.
		string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(Path.Combine(baseFull, name));
		return full.StartsWith(baseFull, System.StringComparison.Ordinal) ? full : null;
	}

	void openScene(string mode)
	{
		// Unloads all bundles while keeping objects already loaded from them, then loads the
		// bundle file. Mode "normal" passes false to LoadSceneWithDevice, and any other mode
		// passes true.
		if (indexOfAssetBundle != -1)
		{
			string bundlePath = ResolveInFolder(Application.persistentDataPath, files[indexOfAssetBundle].name);
			if (bundlePath == null)
			{
				return;
			}
			AssetBundle.UnloadAllAssetBundles(false);
			AssetBundle.LoadFromFile(bundlePath);
			if (mode == "normal")
			{
				StartCoroutine(SceneLoader.LoadSceneWithDevice(mainScene, false));
			}
			else
			{
				StartCoroutine(SceneLoader.LoadSceneWithDevice(mainScene, true));
			}
		}
	}
}

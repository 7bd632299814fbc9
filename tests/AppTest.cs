using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using LanbeVan.VR.SDK;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs the app's start on the engine stand-in with a data folder of its own, against the
/// API stand-in started once on a loopback port.
/// </summary>
public abstract class AppTest : IDisposable
{
    /// <summary>
    /// Initialised on first use of AppTest, so the server starts once for the whole run and every
    /// test shares it.
    /// </summary>
    static readonly string api = StartServer();
    protected UIController ui;

    protected AppTest()
    {
        Host.Clear();
        // Setting DataPath also drops the cached prefs, so each test starts with empty prefs in
        // its own folder.
        Host.DataPath = Directory.CreateTempSubdirectory().FullName;
        Server.domain = api;
        SceneLoader.loadedScene = null;
    }

    public void Dispose()
    {
        Host.Clear();
        Directory.Delete(Host.DataPath, true);
    }

    static string StartServer()
    {
        // Port 0 lets the system pick a free loopback port. The listener is stopped at once so the
        // server can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Runs the Server assembly's entry point with --urls on a background thread, so the thread
        // does not keep the test process alive.
        new Thread(() => Assembly.Load("Server").EntryPoint.Invoke(null, new object[] { new[] { "--urls", url } })) { IsBackground = true }.Start();
        // Polls up to 100 times, 100 ms apart, which is about 10 s. Any HTTP reply counts as up,
        // while a refused connection surfaces from Wait as AggregateException.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new HttpClient().PostAsync(url + "/api/school-types", null).Wait();
                break;
            }
            catch (AggregateException)
            {
                Thread.Sleep(100);
            }
        }
        return url + "/api";
    }

    /// <summary>
    /// Calls the API directly, as another device would.
    /// </summary>
    protected static JObject Post(string path, params string[] form)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        // Pairs the arguments as name, value. For ("email", "a", "password") only email is sent,
        // and a repeated name keeps its last value.
        for (int i = 0; i + 1 < form.Length; i += 2)
        {
            fields[form[i]] = form[i + 1];
        }
        using HttpClient client = new HttpClient();
        return JObject.Parse(client.PostAsync(api + path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result);
    }

    /// <summary>
    /// A registered student with a fresh email; returns the email.
    /// </summary>
    protected static string Register(string password = "secret1")
    {
        string email = Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        Post("/student/register", "fullname", "Sara Ali", "email", email, "password", password, "grade_id", "1");
        return email;
    }

    protected static string Token(string email, string password = "secret1")
    {
        // Takes the token from the first entry of the reply's data array.
        return (string)Post("/student/login", "email", email, "password", password)["data"][0]["token"];
    }

    protected void Start(float seconds = 0.1f)
    {
        // Loads the main scene and keeps its UIController. It then runs 0.1 s by default (5
        // frames), so Start, the first updates and any first coroutine steps have run.
        ui = MainScene.Load().GetComponent<UIController>();
        Host.Run(seconds);
    }

    protected static GameObject Find(string path) => Host.Find("Canvas/" + path);

    protected static bool Shown(string path) => Find(path).activeInHierarchy;

    protected static string TextOf(string path) => Find(path).GetComponent<Text>().text;

    protected static InputField Field(string path) => Find(path).GetComponent<InputField>();

    /// <summary>
    /// Gives null when no alert is shown, so an Assert.Equal against a message fails in that case
    /// too.
    /// </summary>
    protected static string Alert() => Shown("Alert") ? TextOf("Alert/Message") : null;

    protected static RectTransform View(string name) => (RectTransform)Find(name).transform;
}

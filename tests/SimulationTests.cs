/*
 * Tests of the What's New feed, the simulation details view and simulation downloads, run against
 * the host's simulated network and data folder. Host.Reachability switches between online and
 * offline, and Host.DataPath holds the cached images and downloads. Each card is a child of
 * WhatsNew/Content whose texts and image sit under its first child, which is what Card and
 * CardText read. The tests cover feed loading and image caching, paging on scroll, and offline
 * fallback to cached data. They also cover opening details and downloading before a scene loads in
 * normal or VR mode.
 */
using System;
using System.IO;
using LanbeVan.VR.SDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SimulationTests : AppTest
{
    public SimulationTests()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.Token, "session");
    }

    static Transform Card(int index) => Find("WhatsNew/Content").transform.GetChild(index);

    /// <summary>
    /// This reads the named Text under the card's first child.
    /// </summary>
    static string CardText(int index, string name) => Card(index).GetChild(0).Find(name).GetComponent<Text>().text;

    [Fact]
    public void WhatsNewShowsCardsWithCachedImagesAndLoadsThePageAfterOnScroll()
    {
        // Offline with nothing cached, the first start only shows the connection alert.
        Host.Reachability = NetworkReachability.NotReachable;
        Start(1.6f);
        Assert.Equal("Check your internet connnection!", Alert());

        Host.Clear();
        Start(1.6f);
        // After Host.Clear the second start loads the first page, which gives 11 children.
        Assert.Equal(11, Find("WhatsNew/Content").transform.childCount);
        Assert.Equal("Volcanoes", CardText(2, "Lesson name"));
        Assert.Equal(4, Card(2).Find("Image").GetComponent<Image>().sprite.rect.width);
        // The image of card 2, lesson 10, is written to the images folder under DataPath so later
        // offline starts can reuse it.
        Assert.True(File.Exists(Path.Combine(Host.DataPath, "images", "sim10.png")));
        // The date reads as weekday, full month name, then day of month.
        Assert.Equal(DateTime.Now.DayOfWeek + ", " + DateTime.Now.ToString("MMMM") + " " + DateTime.Now.Day, TextOf("WhatsNew/Date"));
        Text arabic = Card(1).GetChild(0).Find("description").GetComponent<Text>();
        Assert.Equal(TextAnchor.UpperRight, arabic.alignment);
        // The Arabic description is right-aligned and wrapped into two lines of 1 to 80 characters
        // each.
        Assert.All(arabic.text.Split('\n'), line => Assert.InRange(line.Length, 1, 80));
        Assert.Equal(2, arabic.text.Split('\n').Length);
        // The subject name begins with a character from the Unicode presentation-forms block,
        // which shows it was shaped.
        Assert.Equal('\uFEE1', CardText(1, "subject Name")[0]);

        // Waiting alone adds no cards; the next page loads only after scrolling near the bottom.
        Host.Run(0.5f);
        Assert.Equal(11, Find("WhatsNew/Content").transform.childCount);
        Find("WhatsNew").GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 0.2f);
        Host.Run(0.5f);
        Assert.Equal("Simple Circuits", CardText(11, "Lesson name"));

        ui.TransitTo(View("Profile"));
        ui.TransitTo(View("WhatsNew"));
        // Leaving and returning keeps the loaded second page and the card images.
        Host.Run(1.6f);
        Assert.Equal("Simple Circuits", CardText(11, "Lesson name"));
        Assert.NotNull(Card(2).Find("Image").GetComponent<Image>().sprite);

        Host.Clear();
        File.Delete(Path.Combine(Host.DataPath, "images", "sim10.png"));
        Host.Reachability = NetworkReachability.NotReachable;
        // Offline, with the image file deleted, the feed is still rebuilt with 11 cards from
        // cached data.
        Start(1.6f);
        Assert.Equal(11, Find("WhatsNew/Content").transform.childCount);
        Assert.Equal(4, Card(10).Find("Image").GetComponent<Image>().sprite.rect.height);
    }

    void OpenDetails(int card)
    {
        Card(card).GetComponent<DataFields>().MoveToSimulation();
        // The short run gives the details request time to complete.
        Host.Run(0.1f);
    }

    [Fact]
    public void DetailsShowTheSimulationAndComeFromTheCacheWhenOffline()
    {
        Start(1.6f);
        OpenDetails(2);
        Assert.Equal("LESSON 10", TextOf("Simulation/LESSON Number"));
        Assert.Equal("Volcanoes", TextOf("Simulation/Lesson Name"));
        Assert.Equal("Explain how a volcano erupts.", TextOf("Simulation/Goals"));
        Assert.Equal("Explain how a volcano erupts.", TextOf("Simulation/Lesson description"));
        Assert.Equal("Look inside an erupting volcano.", TextOf("Simulation/Summary Content"));
        Assert.NotNull(Find("Simulation/Lisson Image").GetComponent<Image>().sprite);

        ui.BackFromView();
        // An id absent from the data makes the details request fail with the not-found alert.
        Card(4).GetComponent<DataFields>().id = "99";
        OpenDetails(4);
        Assert.Equal("Simulation not found", Alert());

        // Three seconds pass so the alert clears before going back.
        Host.Run(3f);
        ui.BackFromView();
        Host.Reachability = NetworkReachability.NotReachable;
        // Card 2 was opened while online, so offline its details and 4-pixel image come from the
        // cache.
        OpenDetails(2);
        Assert.Equal("Volcanoes", TextOf("Simulation/Lesson Name"));
        Assert.Equal(4, Find("Simulation/Lisson Image").GetComponent<Image>().sprite.rect.width);

        ui.BackFromView();
        // Card 3 was never opened, so offline it has nothing cached and shows the connection
        // alert.
        OpenDetails(3);
        Assert.Equal("Check your internet connnection!", Alert());
    }

    [Fact]
    public void DownloadFetchesTheMissingFilesThenOpensTheSceneInEitherMode()
    {
        Start(1.6f);
        OpenDetails(1);
        SimulationController simulation = Find("Simulation").GetComponent<SimulationController>();
        simulation.downloadSimulation("normal");
        // The VR button stays disabled while a download runs.
        Assert.False(simulation.vr.interactable);
        Host.Run(0.2f);
        Assert.Equal("placeholder bundle for sim11\n", File.ReadAllText(Path.Combine(Host.DataPath, "sim11_vr.bundle")));
        Assert.True(File.Exists(Path.Combine(Host.DataPath, "sim11_questions.json")));
        Assert.Equal(1f, simulation.loader.fillAmount, 3);
        Assert.Equal("100", simulation.loaderPrecent.text);
        Assert.Equal("Sim11Main", SceneLoader.loadedScene);
        Assert.False(SceneLoader.vrMode);

        // The files are already on disk here, so the VR scene settings are applied within the
        // call, with no time advanced.
        simulation.downloadSimulation("vr");
        Assert.True(SceneLoader.vrMode);
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        Assert.Equal("quest11", PlayerPrefs.GetString(PlayerPrefsKeys.Questions));

        ui.BackFromView();
        OpenDetails(2);
        simulation.downloadSimulation("normal");
        // Leaving after one frame interrupts the download. Reopening must then log no
        // ObjectDisposedException to the captured error stream.
        Host.Step();
        ui.BackFromView();
        TextWriter console = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        OpenDetails(2);
        // The original error writer is restored at once, so later output is not captured.
        Console.SetError(console);
        Assert.DoesNotContain("ObjectDisposedException", log.ToString());

        // The recorded scene is cleared so the offline attempt below can be shown to load nothing.
        SceneLoader.loadedScene = null;
        Host.Reachability = NetworkReachability.NotReachable;
        simulation.downloadSimulation("normal");
        Host.Run(0.2f);
        Assert.Equal("Check your internet connnection!", Alert());
        // A failed download re-enables the VR button.
        Assert.True(simulation.vr.interactable);
        Assert.Null(SceneLoader.loadedScene);
    }
}

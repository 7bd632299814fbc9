/*
 * Tests that drive scene scripts directly on bare GameObjects, with no scene loaded. New makes
 * named objects in a chosen active state, and Fade builds a FadeManager over a transparent Image
 * so its alpha can be watched. Each test fills the scripts' public fields, calls their methods in
 * the order a scene would, and advances the host clock with Host.Step or Host.Run. It then checks
 * activity flags, transforms, image alpha, audio and fired events.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The scripts of a simulation scene, on the few objects such a scene holds for them.
/// </summary>
public class SceneScriptTests : AppTest
{
    static GameObject New(string name, bool active = true)
    {
        // Objects are created active and then set to the requested state, so tests can start parts
        // inactive and see a script switch them on.
        GameObject obj = new GameObject(name);
        obj.SetActive(active);
        return obj;
    }

    static FadeManager Fade()
    {
        GameObject fade = New("Fade");
        // Alpha starts at zero, so any darkening seen later comes from the fade itself.
        fade.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        FadeManager manager = fade.AddComponent<FadeManager>();
        // Timings in the hologram test are measured against this half second: 0.52 s is just past
        // one full fade.
        manager.fadeTime = 0.5f;
        return manager;
    }

    [Fact]
    public void TransportMovesTheCameraFacingAheadAndFadesOutThenIn()
    {
        Transport transport = New("Transport").AddComponent<Transport>();
        transport.Camera = New("Camera");
        // The quaternion (0, 1, 0, 0) is a half turn about Y, so the camera starts facing
        // backwards and CameraTransfere must reset it to identity.
        transport.Camera.transform.localRotation = new Quaternion(0, 1, 0, 0);
        // The Animator starts disabled so that CameraTransfere2 switching it on can be observed.
        transport.Camera.AddComponent<Animator>().enabled = false;
        transport.Fade = Fade();
        transport.VO1 = New("VO1");
        // The second voice-over and the later areas start inactive, so the swap from the first set
        // to the second is visible.
        transport.VO2 = New("VO2", false);
        transport.area1 = New("Area1");
        transport.area2 = New("Area2", false);
        transport.area3 = New("Area3", false);
        transport.CameraTransfere();
        Assert.Equal(Quaternion.identity, transport.Camera.transform.localRotation);
        Assert.Equal(new Vector3(-84.5f, 3.77f, -257.5f), transport.Camera.transform.localPosition);
        Assert.True(transport.VO2.activeSelf && transport.area2.activeSelf);
        Assert.False(transport.VO1.activeSelf || transport.area1.activeSelf);
        Image black = transport.Fade.GetComponent<Image>();
        float darkest = 0;
        // Sixty frames are stepped and the highest alpha is kept, so the test passes only if the
        // fade reaches full black and returns to clear within that span.
        for (int frame = 0; frame < 60; frame++)
        {
            Host.Step();
            darkest = System.Math.Max(darkest, black.color.a);
        }
        Assert.Equal(1f, darkest);
        Assert.Equal(0f, black.color.a);

        // The second transfer is called only after the fade has settled back to transparent.
        transport.CameraTransfere2();
        Assert.True(transport.Camera.GetComponent<Animator>().enabled && transport.area3.activeSelf);
        // Grass and the second animated object are assigned just before EnableGrass, the step that
        // is expected to turn both on.
        transport.Grass = New("Grass", false);
        transport.king2 = New("King");
        transport.king2.AddComponent<Animator>().enabled = false;
        transport.EnableGrass();
        Assert.True(transport.Grass.activeSelf && transport.king2.GetComponent<Animator>().enabled);
        transport.questions = New("Questions", false);
        transport.EnableQuestions();
        Assert.True(transport.questions.activeSelf);
    }

    [Fact]
    public void HologramIsEnteredOnArrivalAndLeftUnderBlack()
    {
        HistoryG1U2P1S8Controller controller = New("Controller").AddComponent<HistoryG1U2P1S8Controller>();
        controller.fadeManager = Fade();
        controller.playerTransform = New("Player").transform;
        controller.backgroundAudioSource = controller.gameObject.AddComponent<AudioSource>();
        controller.backgroundAudioSource.Play();
        // A speed of 100 lets the move to the target finish well within the one second run below.
        controller.speed = 100;
        HistoryG1U2P1S8Hologram[] holograms = new HistoryG1U2P1S8Hologram[2];
        for (int i = 0; i < 2; i++)
        {
            holograms[i] = New("Hologram" + i).AddComponent<HistoryG1U2P1S8Hologram>();
            holograms[i].objectInside = New("Inside", false);
            holograms[i].title = New("Title");
            holograms[i].holoOuter = New("Outer");
            holograms[i].hologramParent = New("Parent").transform;
            holograms[i].targetPlayerTransform = New("Target").transform;
            // The target has a height of 5, but the later assert expects the player at height 0,
            // so the arrival check ignores the target's y.
            holograms[i].targetPlayerTransform.position = new Vector3(30, 5, 40);
            holograms[i].playerInHologramScale = 0.1f;
            holograms[i].playerOutHologramScale = 1;
            holograms[i].nearObjects = new[] { New("Near") };
            holograms[i].playerInEvent = new UnityEngine.Events.UnityEvent();
            holograms[i].playerOutEvent = new UnityEngine.Events.UnityEvent();
        }
        controller.holograms = holograms;
        bool leftHologram = false;
        // The listener records whether exiting fires the hologram's out event.
        holograms[0].playerOutEvent.AddListener(() => leftHologram = true);

        controller.EntgerHologram(holograms[0]);
        // The other hologram is hidden as soon as entry starts, before any time passes.
        Assert.False(holograms[1].gameObject.activeSelf);
        Host.Run(1);
        Assert.Equal(new Vector3(30, 0, 40), controller.playerTransform.position);
        Assert.True(holograms[0].objectInside.activeSelf);
        Assert.False(holograms[0].title.activeSelf || holograms[0].nearObjects[0].activeSelf || controller.backgroundAudioSource.isPlaying);
        // The parent is scaled to playerInHologramScale, 0.1, on arrival.
        Assert.Equal(Vector3.one * 0.1f, holograms[0].hologramParent.localScale);

        controller.ExitHologram();
        // At 0.52 s the screen is fully black, and by then the exit work has already happened:
        // event fired, other hologram shown, audio resumed, player at the origin.
        Host.Run(0.52f);
        Image black = controller.fadeManager.GetComponent<Image>();
        Assert.Equal(1f, black.color.a);
        Assert.True(leftHologram && holograms[1].gameObject.activeSelf && controller.backgroundAudioSource.isPlaying);
        Assert.Equal(Vector3.zero, controller.playerTransform.position);
        Assert.False(holograms[0].objectInside.activeSelf);
        // A further 1.1 s lets the fade return to clear and brings back the outer shell.
        Host.Run(1.1f);
        Assert.Equal(0f, black.color.a);
        Assert.True(holograms[0].holoOuter.activeSelf);
    }

    [Fact]
    public void DisableActionsRunAfterTheirDelayAndTeleportShowsOrHides()
    {
        OnDisableActions actions = New("Door").AddComponent<OnDisableActions>();
        actions.delay = 1;
        actions.actions = new UnityEngine.Events.UnityEvent();
        int runs = 0;
        actions.actions.AddListener(() => runs++);
        // Deactivating the object is what starts the delayed actions.
        actions.gameObject.SetActive(false);
        // At 0.9 s the one-second delay has not elapsed; the extra 0.2 s crosses it, and the
        // listener runs exactly once.
        Host.Run(0.9f);
        Assert.Equal(0, runs);
        Host.Run(0.2f);
        Assert.Equal(1, runs);

        TeleportPosition teleport = New("Teleport").AddComponent<TeleportPosition>();
        teleport.transform.position = new Vector3(1, 2, 3);
        Assert.Equal(new Vector3(1, 2, 3), teleport.Position);
        teleport.Show(false);
        Assert.False(teleport.gameObject.activeSelf);
    }
}

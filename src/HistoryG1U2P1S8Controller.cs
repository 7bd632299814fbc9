/*
 * Moves the player into one of a set of holograms and back out. EntgerHologram records the target,
 * starts a coroutine that walks the player to the hologram's target point on the ground plane, and
 * hides the other holograms. On arrival, that hologram's PlayerIn runs and the background audio
 * pauses. ExitHologram stops any walk in progress. Under a fade to black, it then calls PlayerOut,
 * returns the player to the origin, resumes the audio and reactivates every hologram before fading
 * back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HistoryG1U2P1S8Controller : MonoBehaviour
{
    public FadeManager fadeManager;
    
    [Space]
    
    public Transform playerTransform; 
    
    public AudioSource backgroundAudioSource;

    public float speed;

    public HistoryG1U2P1S8Hologram[] holograms;

    HistoryG1U2P1S8Hologram currentHologram;

    public void EntgerHologram(HistoryG1U2P1S8Hologram targetHologram)
    {
        currentHologram = targetHologram;

        // Y is forced to 0, so the walk stays at ground height whatever the height of the target
        // transform.
        StartCoroutine(MovingTo(new Vector3(targetHologram.targetPlayerTransform.position.x, 0,targetHologram.targetPlayerTransform.position.z)));

        foreach (var item in holograms)
        {
            if (item != currentHologram)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    public void ExitHologram()
    {
        // Stopping all coroutines first cancels an unfinished MovingTo, so PlayerIn and the audio
        // pause cannot happen after the exit has begun.
        StopAllCoroutines();
        StartCoroutine(MovingOut());
    }

    IEnumerator MovingTo(Vector3 targetPos)
    {
        Vector3 direction = (targetPos - playerTransform.position).normalized;

        // The direction is fixed at the start; the loop ends within 1 unit or one step of the
        // target and snaps to it, so a large speed step cannot pass it and loop forever.
        while (Vector3.Distance(targetPos, playerTransform.position) >= Mathf.Max(1f, speed * Time.deltaTime))
        {
            playerTransform.position += direction * speed * Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        playerTransform.position = targetPos;

        yield return new WaitForEndOfFrame();
        currentHologram.PlayerIn();

        backgroundAudioSource.Pause();
    }

    IEnumerator MovingOut()
    {
        fadeManager.FadeToBlack();
        yield return new WaitForSeconds(fadeManager.fadeTime);

        // The null check covers ExitHologram being called before any hologram was entered.
        if (currentHologram != null)
        {
            currentHologram.PlayerOut();
        }

        currentHologram = null;

        // The player is placed at the world origin, not at the point where it entered.
        playerTransform.position = Vector3.zero;
        backgroundAudioSource.UnPause();

        foreach (var item in holograms)
        {
            item.gameObject.SetActive(true);
        }

        // Everything above changes while the screen is black, and it stays black for another
        // fadeTime before fading back.
        yield return new WaitForSeconds(fadeManager.fadeTime);

        fadeManager.FadeFromBlack();
    }
}

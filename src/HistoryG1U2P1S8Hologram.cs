/*
 * Switches a hologram between its outside view and the player-inside view. PlayerIn scales the
 * parent to the inside scale, shows the inner object, hides the title and nearby objects, and
 * fires playerInEvent. PlayerOut reverses each step and fires playerOutEvent. While the object is
 * active, PlayerOut also turns the outer shell off for two end-of-frame waits and then back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HistoryG1U2P1S8Hologram : MonoBehaviour
{
    public GameObject objectInside;

    public GameObject title;

    public GameObject holoOuter;

    [Space]

    public Transform hologramParent;

    public Transform targetPlayerTransform;

    public float playerInHologramScale;

    public float playerOutHologramScale;

    [Space]

    public GameObject[] nearObjects;

    [Space]

    public UnityEvent playerInEvent;

    public UnityEvent playerOutEvent;

    public void PlayerIn()
    {
        hologramParent.localScale = Vector3.one * playerInHologramScale;
        objectInside.SetActive(true);
        title.SetActive(false);

        for (int i = 0; i < nearObjects.Length; i++)
        {
            nearObjects[i].SetActive(false);
        }

        if (playerInEvent != null)
        {
            playerInEvent.Invoke();
        }
    }

    public void PlayerOut()
    {
        hologramParent.localScale = Vector3.one * playerOutHologramScale;
        objectInside.SetActive(false);
        title.SetActive(true);

        for (int i = 0; i < nearObjects.Length; i++)
        {
            nearObjects[i].SetActive(true);
        }
        // Unity cannot start a coroutine on an inactive GameObject, so the shell toggle is skipped
        // while this hologram is hidden.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(FixingHolo());
        }

        if (playerOutEvent != null)
        {
            playerOutEvent.Invoke();
        }
    }

    IEnumerator FixingHolo()
    {
        holoOuter.SetActive(false);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        holoOuter.SetActive(true);
    }
}

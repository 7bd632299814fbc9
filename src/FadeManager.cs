/*
 * Queues target alphas and plays them one at a time in a single coroutine. Each step moves the
 * black Image's alpha from its current value to the target over fadeTime. Fade starts the
 * coroutine only while none is marked running. OnDisable clears that flag but leaves queued
 * targets, which a later Fade then plays first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades this object's full-screen black Image in or out over fadeTime; fades run one after another
/// in the order asked.
/// </summary>
public class FadeManager : MonoBehaviour
{
    public float fadeTime = 1f;

    Queue<float> fades = new Queue<float>();
    bool fading;

    public void FadeToBlack()
    {
        Fade(1f);
    }

    public void FadeFromBlack()
    {
        Fade(0f);
    }

    void Fade(float alpha)
    {
        fades.Enqueue(alpha);
        if (!fading)
        {
            StartCoroutine(Fading());
        }
    }

    IEnumerator Fading()
    {
        fading = true;
        Image image = GetComponent<Image>();
        while (fades.Count > 0)
        {
            float from = image.color.a;
            float to = fades.Dequeue();
            // With from 0, to 1 and fadeTime 1, a frame at t = 0.5 sets alpha 0.5.
            for (float t = 0; t < fadeTime; t += Time.deltaTime)
            {
                image.color = new Color(0, 0, 0, from + (to - from) * t / fadeTime);
                yield return null;
            }
            // The loop stops before t reaches fadeTime, so this sets the exact target.
            image.color = new Color(0, 0, 0, to);
        }
        fading = false;
    }

    void OnDisable()
    {
        fading = false;
    }
}

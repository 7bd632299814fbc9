/*
 * Each time the object is enabled, clears every listed input field, text label and image sprite,
 * so a reopened screen starts blank.
 */
using UnityEngine;
using UnityEngine.UI;


public class resetData : MonoBehaviour
{


    

    public InputField[] fields;

    public Text[] texts;

    public Image[] images;

    private void OnEnable()
    {
        // An array left empty in the inspector just skips its loop.
        for (int i = 0; i < fields.Length; i++)
        {
            fields[i].text = string.Empty;
		}

        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].text = string.Empty;
        }

        for (int i = 0; i < images.Length; i++)
        {
            images[i].sprite = null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

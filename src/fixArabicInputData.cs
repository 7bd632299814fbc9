using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using ArabicSupportUI;


/// <summary>
/// Keeps its own record of typed characters and rebuilds the field from that record, because the
/// shown text is already reshaped.
/// </summary>
public class fixArabicInputData : MonoBehaviour
{
    [SerializeField]
    ControllersAccess controllersAccess;

    StringBuilder before;

    string buffer;


    private void OnEnable()
    {
        // Reset on every enable so characters typed in an earlier session are not carried over.
        before = new StringBuilder(string.Empty); 
    }


    public void Append(InputField input)
    {
        if (!controllersAccess.uIController.IsEnglish(input.text))
        {
            // An emptied field clears the record and a shorter one drops its last character; any
            // other change appends only the last character, so deletions in the middle are not
            // tracked.
            if (input.text == string.Empty)
            {
                before.Remove(0, before.Length);
            }
            else if (input.text.Length < before.Length)
            {
                before.Remove(before.Length - 1, 1);
            }
            else
            {
                buffer = input.text;
                // That one character is never appended to the record.
                if (buffer[buffer.Length-1] != 65251)
                {
                    before.Append(buffer[buffer.Length - 1].ToString());
                }
                

            }
        }


    }
    
    public void Fix(InputField input)
    {
        // Replaces the field text with the reshaped record; the 50 is the same length limit used
        // elsewhere.
        input.text = ArabicFixerUI.FixByLength(before.ToString(), true, true, 50);
    }


}

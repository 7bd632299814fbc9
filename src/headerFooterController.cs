/*
 * Holds three public flags and two public strings for a view; openSubject writes headerTitle
 * before transitioning.
 */
using UnityEngine;

public class headerFooterController : MonoBehaviour
{
    public bool header;
    public bool footer;
    public bool headerBack;
    public string headerTitle;
    public string headerBacName;

}

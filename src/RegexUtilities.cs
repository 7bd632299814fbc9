/*
 * Declares an empty MonoBehaviour, so adding it to an object adds nothing.
 */
using UnityEngine;

public class RegexUtilities : MonoBehaviour
{
}

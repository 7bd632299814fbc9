using UnityEngine;

/// <summary>
/// The subject view's component; openSubject hands it the chosen subject's id.
/// </summary>
public class SubjectController : MonoBehaviour
{
    public string subject_id;
}

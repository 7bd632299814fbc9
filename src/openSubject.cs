/*
 * A button handler: passes its subject id to the subject view's SubjectController, sets that
 * view's header title to the subject name, transitions to the view and plays the UI sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class openSubject : MonoBehaviour
{
    [HideInInspector]
    public string subject_id;

    public string subject_name;

    [SerializeField]
    ControllersAccess controllersAccess;
    public void MoveToSubject()
    {
        
        // Both values are written before TransitTo, so they are set when the view is shown.
        controllersAccess.uIController.subjectView.gameObject.GetComponent<SubjectController>().subject_id = subject_id;
        controllersAccess.uIController.subjectView.gameObject.GetComponent<headerFooterController>().headerTitle= subject_name;
        controllersAccess.uIController.TransitTo(controllersAccess.uIController.subjectView);
        controllersAccess.uIController.playSFX();

    }

}

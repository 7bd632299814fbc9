/*
 * A button component that carries an id, with three handlers that each pass it on and play the UI
 * sound. MoveToSimulation gives it to the simulation view's SimulationController, pushes that view
 * onto previousViews and activates it. MoveToGrade looks it up as a school type in the cached
 * school JSON and refills the grade list. MoveToPassword saves it as the chosen grade and moves to
 * password sign-up. Response is the JSON shape those payloads parse into.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataFields : MonoBehaviour
{
    public string id;
    [SerializeField]
    ControllersAccess controllersAccess;

    public void MoveToSimulation()
    {
        // The id is assigned before SetActive(true), so it is already set when the view becomes
        // active.
        controllersAccess.uIController.simulationView.gameObject.GetComponent<SimulationController>().simulation_id = id;
        controllersAccess.uIController.previousViews.Push(controllersAccess.uIController.simulationView);
        controllersAccess.uIController.simulationView.gameObject.SetActive(true);
        controllersAccess.uIController.playSFX();

    }

    public void MoveToGrade()
    {
        // Reads the school payload that gradeController stored after its last successful response.
        Response resp = JsonUtility.FromJson<Response>(PlayerPrefs.GetString(PlayerPrefsKeys.school));
        foreach (DataItem item in resp.data)
        {
            // ResetContent runs for each matching school type, so if ids repeat, only the last
            // match's grades remain.
            if (this.id == item.school_type_id)
            {
                controllersAccess.uIController.GradeSelection.gameObject.GetComponent<gradeController>().ResetContent();
                for (int i = 0; i < item.grades.Length; i++)
                {
                    controllersAccess.uIController.GradeSelection.gameObject.GetComponent<gradeController>().fillGrade(item.grades[i]);

                }


            }
        }
        controllersAccess.uIController.playSFX();
    }


    public void MoveToPassword()
    {
        PlayerPrefs.SetString(PlayerPrefsKeys.gradeID, this.id);
        controllersAccess.uIController.playSFX();

        controllersAccess.uIController.TransitTo(controllersAccess.uIController.PasswordSignUp);

    }
}
[System.Serializable]
public struct Server
{
    public static string domain= "http://learning-platform.example/api";
}

[System.Serializable]
public class Response
{
    public List<DataItem> data;
    public bool status;
    public string code;
    public string msg;

   

}

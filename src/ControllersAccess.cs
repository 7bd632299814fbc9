using UnityEngine;

/// <summary>
/// One shared asset through which screens and prefabs reach the UI controller and the API caller.
/// </summary>
public class ControllersAccess : ScriptableObject
{
    public UIController uIController;
    public ApiControler apiControler;
}

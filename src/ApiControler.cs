/*
 * Sends form posts to the server and hands each raw reply to a static event chosen by the call's
 * name. A caller subscribes to the event it wants, then calls CALLAPI with a path relative to
 * Server.domain. The request runs as a coroutine on this component, so the reply arrives on a
 * later frame, and the reply text is passed on unparsed. Awake stores the component in the shared
 * ControllersAccess, which must be assigned before the object wakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public enum ApiType
{
    Post
}

public enum ApiFunctionCAllName
{
    GetSimulationData, simulationReport, SignIn, SignUp, ChangePassword, whatsnew, getGrades
}

/// <summary>
/// Posts the parameters as a form to Server.domain + url and hands the response text to the event
/// named by the call.
/// </summary>
public class ApiControler : MonoBehaviour
{
    public static event Action<string> OnSignInResponse, OnSignUpResponse, OnChangePasswordResponse, OnChangeSimulationReport, OnChangewhatsNew, onChangeGrade, OnGetSimulationDataResponse;

    [SerializeField]
    ControllersAccess controllersAccess;

    void Awake()
    {
        // Other scripts reach this caller only through this field, so no call can be made before
        // this component has woken.
        controllersAccess.apiControler = this;
    }

    public void CALLAPI(string url, ApiType type, ApiFunctionCAllName name, Hashtable headers, Hashtable parameters)
    {
        StartCoroutine(Call(url, name, headers, parameters));
    }

    IEnumerator Call(string url, ApiFunctionCAllName name, Hashtable headers, Hashtable parameters)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        // A null table sends an empty form. Each key and value is sent as its ToString text.
        foreach (DictionaryEntry parameter in parameters ?? new Hashtable())
        {
            form.Add(parameter.Key.ToString(), parameter.Value.ToString());
        }
        UnityWebRequest www = UnityWebRequest.Post(Server.domain + url, form);
        foreach (DictionaryEntry header in headers ?? new Hashtable())
        {
            www.SetRequestHeader(header.Key.ToString(), header.Value.ToString());
        }
        yield return www.SendWebRequest();

        // The body text is read whatever the status, so a failed request still reaches the event,
        // possibly as empty text. It is copied out before Dispose frees the request.
        string resp = www.downloadHandler.text;
        www.Dispose();
        // Each of the seven names maps to one event. An event with no subscriber drops the reply.
        switch (name)
        {
            case ApiFunctionCAllName.SignIn: OnSignInResponse?.Invoke(resp); break;
            case ApiFunctionCAllName.SignUp: OnSignUpResponse?.Invoke(resp); break;
            case ApiFunctionCAllName.ChangePassword: OnChangePasswordResponse?.Invoke(resp); break;
            case ApiFunctionCAllName.simulationReport: OnChangeSimulationReport?.Invoke(resp); break;
            case ApiFunctionCAllName.whatsnew: OnChangewhatsNew?.Invoke(resp); break;
            case ApiFunctionCAllName.getGrades: onChangeGrade?.Invoke(resp); break;
            case ApiFunctionCAllName.GetSimulationData: OnGetSimulationDataResponse?.Invoke(resp); break;
        }
    }
}

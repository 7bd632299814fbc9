/*
 * Holds inspector references for a sign-in form: a UI controller, key-labelled input fields, and
 * email and password fields, plus a SignIn entry point.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
/// <summary>
/// Pairs a string key with an input field, for the ValidationData list.
/// </summary>
[System.Serializable]
public class Data
{
    public string Key;
    public InputField value;
}
public class FormData : MonoBehaviour
{

    [SerializeField]
    UIController uIController;
  
    public List<Data> ValidationData;

    public InputField email;
    public InputField password;



    public void SignIn()
    {

    }
}

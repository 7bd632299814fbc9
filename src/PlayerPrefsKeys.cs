/// <summary>
/// The keys under which the app keeps its settings, session and cached responses.
/// </summary>
public static class PlayerPrefsKeys
{
    /// <summary>
    /// Each value matches its constant's name. Renaming a value makes entries saved under the old
    /// key unreadable.
    /// </summary>
    public const string Token = "Token";
    public const string Language = "Language";
    public const string simualtion = "simualtion";
    public const string school = "school";
    public const string gradeID = "gradeID";
    public const string VRMode = "VRMode";
    public const string Questions = "Questions";
    public const string SimulationID = "SimulationID";
    public const string whatsNew = "whatsNew";
    public const string sound = "sound";
    public const string SFX = "SFX";
    public const string firstTime = "firstTime";
    public const string QuestionsReport = "QuestionsReport";
    public const string email = "email";
    public const string fullName = "fullName";
}

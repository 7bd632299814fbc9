/// <summary>
/// One item of an API response's data; each call fills the fields it answers with.
/// </summary>
[System.Serializable]
public class DataItem
{
    public string token;
    public string fullname;
    public string school_type_id;
    public string name;
    public gradeofSchool[] grades;
    public string simulation_id;
    public string sort;
    public string goals;
    public string description;
    public string image;
    public string mainScene;
    public string unityQuest;
    public filesOfSimualtion[] files;
    public int current_page;
    public int last_page;
    public Item[] items;
}

[System.Serializable]
public class gradeofSchool
{
    public string grade_id;
    public string grade_name;
}

/// <summary>
/// A simulation file; path is its download URL.
/// </summary>
[System.Serializable]
public class filesOfSimualtion
{
    public string name;
    public string path;
}

/// <summary>
/// A What's-new card.
/// </summary>
[System.Serializable]
public class Item
{
    public string simulation_id;
    public string name;
    public string description;
    public string subject_name;
    public string image;
}

using UnityEngine;

/// <summary>
/// Holds a scroll rect and a centred position; Update is empty, so neither is used here.
/// </summary>
public class scrollEditor : MonoBehaviour
{

    public UnityEngine.UI.ScrollRect myScrollRect;
    public Vector2 myPosition = new Vector2(0.5f, 0.5f);
  

    // Update is called once per frame
    public void Update()
    {
    }
}

/*
 * Exposes a world-space point and shows or hides its object.
 */
using UnityEngine;

public class TeleportPosition : MonoBehaviour
{
    public Vector3 Position => transform.position;
    
    public void Show(bool show)
    {
        // Deactivating also hides child objects and stops their updates.
        gameObject.SetActive(show);
    }
}

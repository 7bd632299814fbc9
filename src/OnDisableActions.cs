/*
 * Runs the configured UnityEvent actions a delay in seconds after this component is disabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnDisableActions : MonoBehaviour
{
    public float delay;
    public UnityEvent actions;

    private void OnDisable()
    {
        Invoke(nameof(InvokeActions), delay);
    }

    private void InvokeActions()
    {
        // Does nothing when no event is assigned.
        actions?.Invoke();
    }
}

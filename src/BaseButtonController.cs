/*
 * Base for the game's buttons: Unity's Start and OnMouseUpAsButton messages are routed to virtual
 * hooks. PreButtonClicked always runs first and can set Freeze to stop OnButtonClicked.
 */
using UnityEngine;

public class BaseButtonController : MonoBehaviour
{
    protected bool Freeze;

    private void Start()
    {
        OnStart();
    }

    private void OnMouseUpAsButton()
    {
        PreButtonClicked();
        if (!Freeze)
        {
            OnButtonClicked();
        }
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void PreButtonClicked()
    {
    }

    protected virtual void OnButtonClicked()
    {
    }
}

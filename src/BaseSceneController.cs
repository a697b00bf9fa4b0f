using UnityEngine;

public abstract class BaseSceneController : MonoBehaviour
{
    protected GlobalManager gm;

    // Each scene should implement this to remove its listeners
    protected abstract void RemoveSmartFoxListeners();

    // Each scene should implement this to hide any open modals/popups
    protected abstract void HideModals();

    /// <summary>
    /// Overrides must call base.Awake, or gm stays null.
    /// </summary>
    protected virtual void Awake()
    {
        gm = GlobalManager.Instance;
    }

    protected virtual void Update()
    {
        // Global ESC handling
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HideModals();
        }
    }

    /// <summary>
    /// Overrides must call base.OnDestroy, or the listeners stay registered after the screen
    /// closes.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Ensure that listeners are removed when the scene is destroyed
        RemoveSmartFoxListeners();
    }
}

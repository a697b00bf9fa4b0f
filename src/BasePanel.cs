/*
 * Shows or hides a UI panel by switching its GameObject on or off.
 */
using UnityEngine;

public class BasePanel : MonoBehaviour
{
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}

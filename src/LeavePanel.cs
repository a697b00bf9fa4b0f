using UnityEngine.Events;

public class LeavePanel : BasePanel
{
    // Define the UnityEvent to link in the Inspector
    public UnityEvent onLeaveGameConfirm;

    /// <summary>
    /// Runs the Inspector-linked listeners first, then hides this panel.
    /// </summary>
    public void OnLeaveGameConfirmClick()
    {
        // Trigger the linked UnityEvent
        onLeaveGameConfirm.Invoke();

        // Hide the leave panel
        Hide();
    }

}

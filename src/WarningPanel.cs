/*
 * Panel that sets its message text before showing itself.
 */
using UnityEngine.UI;

public class WarningPanel : BasePanel
{
    public Text warningText;

    public void Show(string warningMsg)
    {
        warningText.text = warningMsg;

        gameObject.SetActive(true);
    }
}

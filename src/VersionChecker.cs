/*
 * On start, fetches a version string over HTTP and compares it as a float with the locally stored
 * version. If the server's value is higher, it reveals the update text and saves the server
 * version to PlayerPrefs, so the notice appears only on the first run that detects that version.
 * Network and parse failures are only logged.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using TMPro;

public class VersionChecker : MonoBehaviour
{
    private string versionURL = "https://game-host.example/game/gameversion.txt";
    private string localVersionKey = "AppVersion";
    private string currentVersion = "0.33";

    public TextMeshProUGUI updateText;

    void Start()
    {
        StartCoroutine(CheckVersion());
    }

    IEnumerator CheckVersion()
    {
        using UnityWebRequest request = UnityWebRequest.Get(versionURL);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string serverVersion = request.downloadHandler.text.Trim(); // Clean up text
            // currentVersion is used only until a server version has been saved under the key;
            // after that, later runs compare against the saved value.
            string localVersion = PlayerPrefs.GetString(localVersionKey, currentVersion);

            Debug.Log($"Server Version: {serverVersion} | Local Version: {localVersion}");

            // Convert versions to float for comparison
            if (float.TryParse(serverVersion, out float serverVer) && float.TryParse(localVersion, out float localVer))
            {
                // Compared as floats, so "1.10" parses as 1.1 and counts as lower than "1.9".
                if (serverVer > localVer)
                {
                    Debug.Log("New version found!");

                    if (updateText != null)
                    {
                        updateText.gameObject.SetActive(true);
                    }

                    // Save new version
                    PlayerPrefs.SetString(localVersionKey, serverVersion);
                    PlayerPrefs.Save();

                }
                else
                {
                    Debug.Log("Version is up-to-date.");
                }
            }
            else
            {
                Debug.LogError("Failed to parse version numbers. Ensure they are formatted like '1.0' or '1.1'.");
            }
        }
        else
        {
            Debug.LogError($"Failed to fetch version: {request.error}");
        }
    }
}

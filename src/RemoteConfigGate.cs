using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

[Serializable]
public class RemoteConfigData
{
    /// <summary>
    /// JsonUtility keeps these initial values for any key the downloaded JSON leaves out, so a
    /// config without "minVersion" compares against 1.0.1.
    /// </summary>
    public string minVersion = "1.0.1";
    public string message = "";
    public string url = "";
}

public class RemoteConfigGate : MonoBehaviour
{
    [Header("Remote JSON URL")]
    [SerializeField] private string configUrl =
        "https://updates.example/public_json/fla.json";

    [Header("Behavior")]
    [SerializeField] private float timeoutSeconds = 6f;
    [Tooltip("If true, checks automatically on start (in background).")]
    [SerializeField] private bool checkOnStart = true;

    // Persisted locked state (works even if app closed & offline next time)
    private const string PREF_LOCKED = "RCG_LOCKED";
    /// <summary>
    /// The last config is kept even when unlocked, so that a later lock read from prefs while
    /// offline can show a message and link.
    /// </summary>
    private const string PREF_LAST_MINVER = "RCG_LAST_MINVER";
    private const string PREF_LAST_MESSAGE = "RCG_LAST_MESSAGE";
    private const string PREF_LAST_URL = "RCG_LAST_URL";

    [Header("UI (Force Update)")]
    [SerializeField] private GameObject updatePanel; // assign your UpdatePanel
    [SerializeField] private TMP_Text updateText;    // assign message text

    private string forcedUrl;

    /// <summary>
    /// Runs before Start, so a saved lock shows its panel before any check begins, with no network
    /// needed.
    /// </summary>
    private void Awake()
    {
        // If locked previously, show locked panel immediately (even offline)
        if (IsLocked())
        {
            ShowLockedPanelFromPrefs();
            return;
        }

        // Make sure panel is off until we know we need it
        if (updatePanel != null)
            updatePanel.SetActive(false);
    }

    private void Start()
    {
        if (checkOnStart)
            StartCoroutine(CheckConfigInBackground());
    }

    // Optional: call this from a button if you want "recheck" manually
    public void ManualRecheck()
    {
        StartCoroutine(CheckConfigInBackground());
    }

    private IEnumerator CheckConfigInBackground()
    {
        // The Unix-seconds query string gives each request a distinct URL, so caches between the
        // app and the server do not return an older config.
        string finalUrl = configUrl + "?t=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        using (UnityWebRequest req = UnityWebRequest.Get(finalUrl))
        {
            req.timeout = Mathf.CeilToInt(timeoutSeconds);
            yield return req.SendWebRequest();

            // If request failed, do NOT lock (offline-friendly)
            if (req.result != UnityWebRequest.Result.Success)
            {
                // A failed fetch returns without touching prefs. A lock saved earlier stays in
                // force, and an unlocked app stays unlocked.
                Debug.LogWarning("[RemoteConfigGate] Config fetch failed (offline ok): " + req.error);
                yield break;
            }

            // Parse JSON safely
            RemoteConfigData cfg = null;
            // Any parse exception is treated like a network failure: the lock state is left as it
            // was.
            try
            {
                cfg = JsonUtility.FromJson<RemoteConfigData>(req.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[RemoteConfigGate] Bad JSON (offline ok): " + e.Message);
                yield break;
            }

            if (cfg == null) yield break;

            // Defaults / cleanup
            string minV = string.IsNullOrWhiteSpace(cfg.minVersion) ? "1.0.0" : cfg.minVersion.Trim();
            string msg = string.IsNullOrWhiteSpace(cfg.message)
                ? "There is an update available. Delete this app and download the new version."
                : cfg.message.Trim();
            string url = string.IsNullOrWhiteSpace(cfg.url)
                ? "https://www.updates.example/FreeLiveAnalitic"
                : cfg.url.Trim();

            // Compare: if appVersion < minVersion => LOCK
            bool isLower = IsVersionLower(Application.version, minV);

            // Lock state is saved before the panel is shown, so the lock still holds on the next
            // launch even if the app is closed right away.
            if (isLower)
            {
                SaveLockedState(minV, msg, url);
                ShowLockedPanel(msg, url);
            }
            else
            {
                // If user is OK now (e.g. they updated and server switched back to optional update),
                // unlock and remove panel.
                ClearLockedState();

                // Optional: store last config anyway (useful for debugging)
                PlayerPrefs.SetString(PREF_LAST_MINVER, minV);
                // These keys hold the last config that was received, whichever branch ran.
                PlayerPrefs.SetString(PREF_LAST_MESSAGE, msg);
                PlayerPrefs.SetString(PREF_LAST_URL, url);
                PlayerPrefs.Save();

                if (updatePanel != null)
                    updatePanel.SetActive(false);

                // Safety: if you ever pause on lock, resume
                Time.timeScale = 1f;
            }
        }
    }

    private bool IsLocked()
    {
        return PlayerPrefs.GetInt(PREF_LOCKED, 0) == 1;
    }

    private void SaveLockedState(string minVersion, string msg, string url)
    {
        PlayerPrefs.SetInt(PREF_LOCKED, 1);
        PlayerPrefs.SetString(PREF_LAST_MINVER, minVersion);
        PlayerPrefs.SetString(PREF_LAST_MESSAGE, msg);
        PlayerPrefs.SetString(PREF_LAST_URL, url);
        PlayerPrefs.Save();
    }

    private void ClearLockedState()
    {
        PlayerPrefs.SetInt(PREF_LOCKED, 0);
        PlayerPrefs.Save();
    }

    private void ShowLockedPanelFromPrefs()
    {
        // The second argument is used only when no value was ever saved under the key.
        string msg = PlayerPrefs.GetString(PREF_LAST_MESSAGE,
            "There is an update available. Delete this app and download the new version.");
        string url = PlayerPrefs.GetString(PREF_LAST_URL,
            "https://www.updates.example/TacticFrame/");
        ShowLockedPanel(msg, url);
    }

    private void ShowLockedPanel(string msg, string url)
    {
        // OpenUpdateLink reads this field, so it stays empty until a lock panel has been shown.
        forcedUrl = url;

        // Lock the app by freezing time
        Time.timeScale = 0f;

        if (updatePanel != null)
            updatePanel.SetActive(true);

        if (updateText != null)
            updateText.text = msg;
    }

    // Called by your button ("Go to update link")
    public void OpenUpdateLink()
    {
        if (!string.IsNullOrWhiteSpace(forcedUrl))
            Application.OpenURL(forcedUrl);
    }

    // Called by your "QUIT APP" button
    public void QuitApp()
    {
        Application.Quit();
    }

    // Compare semantic versions: 1.2.3-beta -> 1.2.3
    private static bool IsVersionLower(string appVersion, string minVersion)
    {
        // Missing parts count as 0: app "1.2" against minimum "1.2.1" compares as 1.2.0 < 1.2.1,
        // which is lower.
        int[] a = ParseVersionParts(appVersion);
        int[] b = ParseVersionParts(minVersion);

        int max = Mathf.Max(a.Length, b.Length);
        for (int i = 0; i < max; i++)
        {
            int av = i < a.Length ? a[i] : 0;
            int bv = i < b.Length ? b[i] : 0;

            if (av < bv) return true;
            if (av > bv) return false;
        }

        // An app exactly at the minimum version is not locked.
        return false; // equal
    }

    private static int[] ParseVersionParts(string v)
    {
        // An empty version parses as 0.0.0, which is lower than any minimum that has a non-zero
        // part.
        if (string.IsNullOrWhiteSpace(v)) return new int[] { 0, 0, 0 };

        // Remove prerelease suffix like "-beta"
        int cut = v.IndexOf('-');
        // Everything from the first '-' is dropped: "1.2.3-beta" compares as 1.2.3.
        if (cut >= 0) v = v.Substring(0, cut);

        string[] split = v.Split('.', StringSplitOptions.None);
        int[] parts = new int[split.Length];

        for (int i = 0; i < split.Length; i++)
        {
            string s = split[i].Trim();
            int num = 0;

            // Parse leading digits only (handles "12abc")
            int j = 0;
            while (j < s.Length && char.IsDigit(s[j])) j++;

            // "12abc" gives 12, and "abc" or "" gives 0. A digit run too long for int fails
            // TryParse and also gives 0.
            if (!int.TryParse(j > 0 ? s.Substring(0, j) : "0", out num))
                num = 0;

            parts[i] = num;
        }

        return parts;
    }
}

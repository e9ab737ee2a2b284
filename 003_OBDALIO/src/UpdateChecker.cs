/*
 * Checks a blob listing for a newer installer, offers it in a dialog, then downloads and runs it.
 * InstallerVersionInfo turns the listing XML into the highest matching version and its URL,
 * compares it with Application.version and keeps a skipped version in PlayerPrefs. UpdateChecker
 * starts the check from Start and shows the dialog. On install it runs a coroutine that reuses or
 * downloads the installer into the temp folder, reporting progress on the panel. The success
 * callback either launches the file at once and quits, or defers the launch to
 * Application.quitting.
 */
using OBDALIO;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static OBDALIO.MocapStudio.MessageBox;
using Extensions = OBDALIO.Unity.SDK.Extensions;

/// <summary>
/// Holds one candidate installer; PlayerPrefsKey is shared with UpdateChecker.ClearPlayerPrefsKey.
/// </summary>
public class InstallerVersionInfo
{
    public Version Version { get; set; }
    public string Url { get; set; }

    public const string PlayerPrefsKey = "SkipUpdateVersion";

    /// <summary>
    /// Parse xml file list and get the latest version
    /// </summary>
    public static InstallerVersionInfo ExtractLatestVersion(string xmlData, string listingUrl)
    {
        // Returns null on blank input, and also when no Blob name yields a version.
        if (string.IsNullOrWhiteSpace(xmlData))
        {
            typeof(InstallerVersionInfo).LogError("XML data is empty or null.");
            return null;
        }

        InstallerVersionInfo latestBlob = null;
        // Starting at the lowest version means any parsed version wins the first comparison; among
        // equal versions the first blob seen is kept.
        Version latestVersion = new Version("0.0.0.0"); // Initialize with the lowest possible version

        // if xml data has bom, remove it
        if (xmlData.StartsWith("\uFEFF", StringComparison.Ordinal))
            xmlData = xmlData.Substring(1);

        // With no resolver, LoadXml does not fetch external DTDs or entities; malformed XML throws
        // to the caller.
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xmlData);

        var blobNodes = doc.GetElementsByTagName("Blob");
        // Parse the "Name" tags and find the Version
        foreach (XmlNode blobNode in blobNodes)
        {
            // Only a direct Name child is examined; blobs without one are skipped.
            var nameNode = blobNode["Name"];
            if (nameNode != null && nameNode.InnerText.Contains("Mocap Studio"))
            {
                string fileName = nameNode.InnerText; // File name is contained in inner text
                string versionString = ExtractVersionFromFileName(fileName);
                // Drops the query string from the listing URL and appends the file name unescaped,
                // so 'base?x=1' with 'a.exe' gives 'base/a.exe'.
                string url = $"{listingUrl.Split('?')[0]}/{fileName}";

                if (string.IsNullOrEmpty(versionString))
                    continue;

                // The string passed here always has four dot-separated digit groups.
                Version currentVersion = new Version(versionString);

                // Compare to keep track of the latest version
                if (currentVersion > latestVersion)
                {
                    latestVersion = currentVersion;
                    latestBlob = new InstallerVersionInfo
                    {
                        Version = latestVersion,
                        Url = url,
                    };
                }
            }
        }

        return latestBlob;
    }

    private static string ExtractVersionFromFileName(string fileName)
    {
        // Using RegEx to parse the version of the fileName.
        var versionMatch = System.Text.RegularExpressions.Regex.Match(fileName, @"Mocap Studio Windows (\d+\.\d+\.\d+\.\d+[R]?)");
        string versionString = null;

        // Check if match is successful and the version is in the correct group
        if (versionMatch.Success && versionMatch.Groups.Count > 1)
        {
            versionString = versionMatch.Groups[1].Value;
            versionString = System.Text.RegularExpressions.Regex.Replace(versionString, @"[^0-9.]", "");
            return versionString;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// An Application.version that Version cannot parse is logged and treated as not newer.
    /// </summary>
    public bool IsNewerVersion()
    {
        try
        {
            return Version > new Version(Application.version);
        }
        catch (Exception ex)
        {
            this.LogError($"Error comparing versions: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Saves this exact version, so only that version is suppressed and any different one is
    /// offered again.
    /// </summary>
    public void DontShowAgain()
    {
        PlayerPrefs.SetString(PlayerPrefsKey, Version.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A stored value that is not a valid version makes the Version constructor throw to the
    /// caller.
    /// </summary>
    public bool IsDontShowAgain()
    {
        return PlayerPrefs.HasKey(PlayerPrefsKey) && new Version(PlayerPrefs.GetString(PlayerPrefsKey)) == Version;
    }
}

/// <summary>
/// Start does nothing when AreAllFieldsAssigned reports false.
/// </summary>
public class UpdateChecker : MonoBehaviour
{
    /// <summary>
    /// Set by CancelDownload, read every frame by the download loop, and reset at the start of each
    /// download.
    /// </summary>
    bool isDownloadCancelled = false;

    public RectTransform DownloadPanel;
    public Text DownloadStatusText;
    public ProgressBarView DownloadProgressBar;
    public Button CancelDownloadButton;
    /// <summary>
    /// When true, the dialog is offered even if the listed version is not newer than the running
    /// one.
    /// </summary>
    public bool IsDownloadAnyVersion = false;
    /// <summary>
    /// When true, each check first deletes the saved skipped version.
    /// </summary>
    public bool IsClearPlayerPrefs;

    // version page
    public string DownloadPageUrl = "https://downloads.example/filearchive?restype=container&comp=list";
    /// <summary>
    /// Delay before the download panel hides after a download ends, fails or is cancelled.
    /// </summary>
    public float PopupTimeoutSeconds = 2;

    /// <summary>
    /// Errors inside CheckForUpdates are caught and logged there, so they do not escape this async
    /// void method.
    /// </summary>
    private async void Start()
    {
        if (!this.AreAllFieldsAssigned())
            return;

#pragma warning disable CS4014
        CancelDownloadButton.onClick.AddListener(CancelDownload);
        DownloadPanel.gameObject.SetActive(false);
        await CheckForUpdates();
#pragma warning restore CS4014
    }

    private async Task CheckForUpdates()
    {
        try
        {
            if (IsClearPlayerPrefs)
                ClearPlayerPrefsKey();

            this.Log($"Checking for latest version at: {DownloadPageUrl}");
            // Polls the request with Task.Yield instead of blocking, so frames keep running while
            // the listing loads.
            using (UnityWebRequest request = UnityWebRequest.Get(DownloadPageUrl))
            {
                var operation = request.SendWebRequest();
                this.Log($"Waiting for latest version at: {DownloadPageUrl}");
                while (!operation.isDone)
                    await Task.Yield();
                this.Log($"Download complete from: {DownloadPageUrl}");

                if (request.result == UnityWebRequest.Result.Success)
                {
                    var installerVersionInfo = InstallerVersionInfo.ExtractLatestVersion(request.downloadHandler.text, DownloadPageUrl);

                    if (installerVersionInfo == null)
                    {
                        this.LogError($"Could not parse html content or no valid versions found. HTML: {request.downloadHandler.text}");
                    }
                    else if (IsDownloadAnyVersion || installerVersionInfo.IsNewerVersion())
                    {
                        // The skip check runs only for a version already chosen to be offered.
                        if (installerVersionInfo.IsDontShowAgain())
                            return;
                        ShowUpdateDialog(installerVersionInfo);
                    }
                }
                else
                {
                    this.LogError($"Failed getting latest version from {DownloadPageUrl}. Error: {request.error}");
                }
            }
        }
        catch (Exception ex)
        {
            this.LogError($"Error checking for updates: {ex.Message}");
        }
    }

    private void ShowUpdateDialog(InstallerVersionInfo installerVersionInfo)
    {
        string title = "New Version Available!";
        string message = $"A new version of Mocap Studio is available for download.\n\n" +
                         $"Version: {installerVersionInfo.Version}\n" +
                         $"Would you like to install the new version now?";

        // The first callback starts an immediate install. The second saves the version only when
        // its event reports the trigger checked. The last starts an install deferred to exit.
        MessageBox.Show(
            title,
            message,
            (e) => OnInstallNow(installerVersionInfo),
            (e) => {
                if (e.IsTriggerChecked)
                {
                    installerVersionInfo.DontShowAgain();
                }
            },
            string.Empty,
            false,
            "<b>I</b>nstall Now",
            "<b>S</b>kip Version",
            "Install on E<b>x</b>it",
            (e) => OnInstallOnExit(installerVersionInfo),
            "Don't Show Again",
            Icons.AR51Logo);
    }

    /// <summary>
    /// The download runs as a coroutine, and the installer starts from its success callback.
    /// </summary>
    void OnInstallNow(InstallerVersionInfo installerVersionInfo)
    {
        StartCoroutine(DownloadInstallerCoroutine(installerVersionInfo, (string filePath) => 
        {
            InstallDownloadedFile(filePath);
        }));
    }

    void OnInstallOnExit(InstallerVersionInfo installerVersionInfo)
    {
        StartCoroutine(DownloadInstallerCoroutine(installerVersionInfo, (string filePath) => 
        {
            // The app is already quitting here, so exit is false to avoid a second Quit call.
            Application.quitting += () => InstallDownloadedFile(filePath, exit: false);
        }));
    }

	/// <summary>
	/// Either widget may be unassigned, and each is updated only if present.
	/// </summary>
	void UpdateProgressUI(string statusMessage, float progress)
	{
        if (DownloadProgressBar)
        {
            DownloadProgressBar.Progress = progress;
        }

        if (DownloadStatusText)
        {
            DownloadStatusText.text = statusMessage;
        }
    }

    /// <summary>
    /// Command to open executable file. The app closes itself.
    /// </summary>
    private void InstallDownloadedFile(string filePath, bool exit = true)
    {
        try
        {
            // Open the file with the default program associated with the file association. In this case it's an executable.
            Process.Start(filePath);
            // Quits only when asked and outside the Editor, so play mode is not stopped.
            if (exit && !Application.isEditor)
                Application.Quit();
        }
        catch (Exception ex)
        {
            this.LogError($"Failed to start installer: {ex.Message}");
        }
    }

    void ShowDownloadProgressBar()
    {
        DownloadPanel.gameObject.SetActive(true);
    }

    void HideDownloadProgressBar()
    {
        DownloadPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Download installer to temp file
    /// </summary>
    /// <param name="installerVersionInfo">Version and download url</param>
    /// <param name="onDownloadSuccess">Action called with the installer path once it is downloaded</param>
    /// <returns></returns>
    IEnumerator DownloadInstallerCoroutine(InstallerVersionInfo installerVersionInfo, Action<string> onDownloadSuccess)
	{
        // Cleared here so that a cancel left over from an earlier download does not stop this one.
        isDownloadCancelled = false;

        // The temp file name includes the version, so each version gets its own file, and an
        // earlier download of the same version can be reused below.
        var url = installerVersionInfo.Url;

        // Use the InnoSetup installer name
        string exeName = $"Mocap Studio {installerVersionInfo.Version} Installer.exe";

        // Construct the full path
        string tempAppInstallerPath = Path.Combine(Path.GetTempPath(), exeName);
		
        ShowDownloadProgressBar();

        this.Log($"Downloading installer to: {tempAppInstallerPath}");

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Get the file size from the headers (if available)
            UnityWebRequest headRequest = UnityWebRequest.Head(url);
            // The HEAD request only supplies Content-Length for the size check and the ETA; the
            // body is fetched with request.
            yield return headRequest.SendWebRequest();

            ulong fileSize = 0;
            // Falls back to 104857600 bytes (100 × 1024 × 1024) when the HEAD fails or the header
            // is missing or not a number.
            if (headRequest.result != UnityWebRequest.Result.Success || !ulong.TryParse(headRequest.GetResponseHeader("Content-Length"), out fileSize))
            {
                // Estimate download size is 100 MB
                fileSize = 104857600;
                this.LogWarning($"Cannot get file size from site, estimating size is: {fileSize / 1024 / 1024:F2}MB");
            }

            // Check if the file already exists and is the same size
            if (File.Exists(tempAppInstallerPath) && new FileInfo(tempAppInstallerPath).Length != (long)fileSize)
            {
                // An existing file of another size counts as stale and is removed, while a
                // same-size file is taken as complete; with the fallback size, a file is kept only
                // if it is exactly 104857600 bytes.
                File.Delete(tempAppInstallerPath);
            }

            bool isAlreadyDownloaded = File.Exists(tempAppInstallerPath);
            if (!isAlreadyDownloaded)
            {
                // Start the download if the file does not exist or is a different size
                request.downloadHandler = new DownloadHandlerFile(tempAppInstallerPath);
                var operation = request.SendWebRequest();

                // calculate speed and ETA
                float startTime = Time.time;
                ulong lastDownloadedBytes = 0;

                // Each iteration is one frame. Speed is the bytes received since the last frame
                // over that frame's time: 2,097,152 bytes in 0.5 s is 4,194,304 B/s, shown as 4.00
                // MB/s. With 8,388,608 bytes left, that gives an ETA of 2 s, shown as 00:02.
                while (!operation.isDone)
                {
                    if (isDownloadCancelled)
                    {
                        // The loop breaks after aborting, so the cancel branch below reports the
                        // result.
                        request.Abort();
                        break;
                    }

                    double timeElapsed = (Time.time - startTime);
                    // On the first iteration startTime was set in the same frame, so the elapsed
                    // time is 0 and speed and ETA show 0.
                    double speed = timeElapsed <= 0 ? 0 : ((request.downloadedBytes - lastDownloadedBytes) / timeElapsed);
                    double speedMbPerSec = speed / 1048576;
                    // Clamped at 0 once more bytes arrive than the size, which can happen with the
                    // estimated size.
                    double remainingBytes = fileSize > request.downloadedBytes ? (fileSize - request.downloadedBytes) : 0;
                    double etaSeconds = speed <= 0 ? 0 : remainingBytes / speed;
                    TimeSpan etaTimeSpan = TimeSpan.FromSeconds(etaSeconds);

                    string timeDisplay = $"Downloading version {installerVersionInfo.Version} - {speedMbPerSec:F2} MB/s - ETA: {etaTimeSpan:mm\\:ss}";
                    UpdateProgressUI(timeDisplay, request.downloadProgress);
                    lastDownloadedBytes = request.downloadedBytes;
                    startTime = Time.time;
                    yield return null;
                }
            }

            // Scheduled on every outcome, so the final status stays visible for
            // PopupTimeoutSeconds.
            Invoke(nameof(HideDownloadProgressBar), PopupTimeoutSeconds);
            
            if (isDownloadCancelled)
            {
                UpdateProgressUI("Download Cancelled.", 0);
            }
            else if (request.result == UnityWebRequest.Result.Success || isAlreadyDownloaded)
            {
                UpdateProgressUI("Download Complete. Installing...", 1);
                // A reused file goes straight to the callback without any download.
                onDownloadSuccess?.Invoke(tempAppInstallerPath);
            }
            else
            {
                this.LogError($"Download failed: {request.error}");
            }

            // The HEAD request sits outside the using block, so it is disposed here.
            headRequest.Dispose();
        }

        yield break;
    }

    /// <summary>
    /// Only sets the flag; the download loop acts on it in its next frame, and the next download
    /// start clears it.
    /// </summary>
    public void CancelDownload()
    {
        isDownloadCancelled = true;
	}

	/// <summary>
	/// Can also be run from the component's context menu in the Editor.
	/// </summary>
	[ContextMenu("Clear PlayerPrefs Key")]
	public void ClearPlayerPrefsKey()
    {
        PlayerPrefs.DeleteKey(InstallerVersionInfo.PlayerPrefsKey);
        PlayerPrefs.Save();
    }
}

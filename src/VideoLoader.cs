/*
 * Lets the user pick a local video file through a native file dialog, loads it into a VideoPlayer
 * by URL, and leaves it paused on its first frame. LoadVideo resets the player, subscribes to the
 * prepare and error events, then starts Prepare alongside a timeout coroutine. OnVideoPrepared
 * then starts a coroutine that plays until a frame exists and then pauses. Each load increments
 * loadId, and each coroutine captures that value, so work from an older load quits once a newer
 * load begins. ButtonBlock is active while a load is in flight and is turned off on success, error
 * or timeout, and failures are shown in the messenger box.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using SFB;

public class VideoLoader : MonoBehaviour
{
    [Header("References")]
    public VideoPlayer videoPlayer;
    public RenderTexture renderTexture;
    /// <summary>
    /// Activated when a load starts and deactivated when it finishes or fails; every use checks for
    /// null.
    /// </summary>
    [SerializeField] private GameObject ButtonBlock;

    [Header("Messenger")]
    [SerializeField] private TextMeshProUGUI messenger;
    [SerializeField] private Image messengerBox;

    [Header("Error / Timeout Settings")]
    [SerializeField] private float timeoutSeconds = 8f;

    /// <summary>
    /// Used only to show the file path in the failure message.
    /// </summary>
    private string lastVideoPath = "";
    private bool isPreparing = false;
    private bool waitingFirstFrame = false;

    private Coroutine timeoutRoutine;
    private Coroutine firstFrameRoutine;
    /// <summary>
    /// Generation counter for loads: after two loads it is 2, so a coroutine started with 1 exits
    /// at its next check.
    /// </summary>
    private int loadId = 0;

    public void LoadVideo()
    {
        if (videoPlayer == null)
        {
            Debug.LogError("[VideoLoader] VideoPlayer is null, cannot load video.");
            return;
        }

        ExtensionFilter[] extensions = new[]
        {
            new ExtensionFilter("Video Files", "mp4", "mov", "avi", "mkv")
        };

        // A cancelled dialog gives null or an empty array, and the method returns with no log,
        // leaving the current video as it was.
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Choose a Video", "", extensions, false);
        if (paths == null || paths.Length == 0)
        {
            return;
        }

        string path = paths[0];

        if (string.IsNullOrEmpty(path))
        {
            Debug.LogError("[VideoLoader] Empty video path.");
            return;
        }

        if (!File.Exists(path))
        {
            Debug.LogError("[VideoLoader] File does not exist: " + path);
            return;
        }

        // Incremented before any other state changes, so coroutines from the previous load see a
        // stale id and exit.
        loadId++;
        lastVideoPath = path;
        HideMessenger();

        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
            timeoutRoutine = null;
        }

        if (firstFrameRoutine != null)
        {
            StopCoroutine(firstFrameRoutine);
            firstFrameRoutine = null;
        }

        Debug.Log("[VideoLoader] Selected video (path): " + path);

        // Turns a local path into a file URI, with characters such as spaces percent-encoded,
        // which the Url source expects.
        string fileUrl = new System.Uri(path).AbsoluteUri;
        Debug.Log("[VideoLoader] Using URL: " + fileUrl);

        // Removing before adding keeps at most one subscription per handler across repeated loads;
        // removing a handler that is not attached does nothing.
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.errorReceived -= OnVideoError;
        videoPlayer.frameReady -= OnFirstFrameReady;

        videoPlayer.Stop();
        videoPlayer.playOnAwake = false;
        videoPlayer.waitForFirstFrame = true;
        videoPlayer.playbackSpeed = 1f;
        videoPlayer.skipOnDrop = false;
        videoPlayer.isLooping = false;
        videoPlayer.sendFrameReadyEvents = false;

        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = fileUrl;

        // Frees the render texture's GPU contents from the previous video; Unity recreates it when
        // it is next used.
        if (renderTexture != null)
            renderTexture.Release();

        videoPlayer.prepareCompleted += OnVideoPrepared;
        videoPlayer.errorReceived += OnVideoError;

        if (ButtonBlock != null)
            ButtonBlock.SetActive(true);

        isPreparing = true;
        waitingFirstFrame = false;

        // Prepare is asynchronous: success arrives in OnVideoPrepared and failure in OnVideoError.
        // If neither arrives, the timeout coroutine started below ends the attempt.
        videoPlayer.Prepare();

        timeoutRoutine = StartCoroutine(PrepareTimeout(loadId));
    }

    private void OnVideoPrepared(VideoPlayer vp)
    {
        // Ignores events from any player other than the configured one.
        if (vp == null || vp != videoPlayer)
            return;

        isPreparing = false;
        // Unsubscribes so this handler does not run again until LoadVideo subscribes it for the
        // next load.
        videoPlayer.prepareCompleted -= OnVideoPrepared;

        if (!videoPlayer.isPrepared)
        {
            if (ButtonBlock != null)
                ButtonBlock.SetActive(false);

            ShowLoadProblemMessage("Video reported prepareCompleted but isPrepared is false.");
            return;
        }

        Debug.Log("[VideoLoader] Video prepared successfully.");

        if (firstFrameRoutine != null)
        {
            StopCoroutine(firstFrameRoutine);
            firstFrameRoutine = null;
        }

        // Passes the current loadId, so this routine stops if another load starts while it is
        // waiting.
        firstFrameRoutine = StartCoroutine(WaitForFirstFrameRoutine(loadId));
    }

    /// <summary>
    /// Plays until the player has a texture or a frame index of zero or more. It then pauses,
    /// rewinds to time 0 where seeking is allowed, and steps one frame where stepping is allowed.
    /// If neither condition appears within timeoutSeconds, it stops the player and shows the
    /// failure message.
    /// </summary>
    private System.Collections.IEnumerator WaitForFirstFrameRoutine(int myLoadId)
    {
        if (videoPlayer == null)
            yield break;

        waitingFirstFrame = true;

        videoPlayer.Play();

        float t = 0f;
        while (t < timeoutSeconds)
        {
            if (myLoadId != loadId) yield break;
            if (videoPlayer == null) yield break;

            bool hasTexture = (videoPlayer.texture != null);
            bool frameValid = (videoPlayer.frame >= 0);

            if (hasTexture || frameValid)
            {
                waitingFirstFrame = false;

                videoPlayer.Pause();

                // Both steps are guarded by canSetTime and canStep; when they are skipped, the
                // player stays paused on whichever frame it reached while playing.
                if (videoPlayer.canSetTime)
                    videoPlayer.time = 0.0;

                if (videoPlayer.canStep)
                    videoPlayer.StepForward();

                if (ButtonBlock != null)
                    ButtonBlock.SetActive(false);

                HideMessenger();

                Debug.Log("[VideoLoader] First frame displayed successfully. Frame: " + videoPlayer.frame);
                yield break;
            }

            // Unscaled time keeps the countdown running even when Time.timeScale is 0. At 60 fps,
            // the default 8 seconds is about 480 iterations.
            t += Time.unscaledDeltaTime;
            yield return null;
        }

        // A newer load may have begun during the last frame of waiting.
        if (myLoadId != loadId) yield break;

        waitingFirstFrame = false;

        if (videoPlayer != null)
            videoPlayer.Stop();

        if (ButtonBlock != null)
            ButtonBlock.SetActive(false);

        ShowLoadProblemMessage("First frame did not appear within timeout.");
    }

    /// <summary>
    /// Waits up to timeoutSeconds for isPreparing to clear. OnVideoPrepared, OnVideoError and
    /// Cleanup all clear it, which ends this routine early. If the player is still preparing at the
    /// end, it detaches the handlers, stops the player and reports the problem.
    /// </summary>
    private System.Collections.IEnumerator PrepareTimeout(int myLoadId)
    {
        float t = 0f;
        while (t < timeoutSeconds)
        {
            if (myLoadId != loadId) yield break;
            if (!isPreparing) yield break;

            t += Time.unscaledDeltaTime;
            yield return null;
        }

        if (myLoadId != loadId) yield break;

        if (isPreparing)
        {
            isPreparing = false;
            waitingFirstFrame = false;

            if (videoPlayer != null)
            {
                videoPlayer.prepareCompleted -= OnVideoPrepared;
                videoPlayer.frameReady -= OnFirstFrameReady;
                videoPlayer.sendFrameReadyEvents = false;
                videoPlayer.Stop();
            }

            if (ButtonBlock != null)
                ButtonBlock.SetActive(false);

            ShowLoadProblemMessage("Prepare took too long.");
        }
    }

    /// <summary>
    /// On a frameReady event, pauses the source, unsubscribes this handler and turns off frame
    /// events so it runs at most once per subscription.
    /// </summary>
    private void OnFirstFrameReady(VideoPlayer source, long frameIdx)
    {
        if (source == null)
            return;

        waitingFirstFrame = false;

        source.frameReady -= OnFirstFrameReady;
        source.sendFrameReadyEvents = false;
        source.Pause();

        if (ButtonBlock != null)
            ButtonBlock.SetActive(false);

        HideMessenger();

        Debug.Log("[VideoLoader] First frame displayed via frameReady at frame " + frameIdx);
    }

    /// <summary>
    /// Ends any load in progress: it clears both flags, stops both coroutines and detaches every
    /// handler, including itself, so LoadVideo must subscribe again on the next attempt.
    /// </summary>
    private void OnVideoError(VideoPlayer vp, string msg)
    {
        isPreparing = false;
        waitingFirstFrame = false;

        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
            timeoutRoutine = null;
        }

        if (firstFrameRoutine != null)
        {
            StopCoroutine(firstFrameRoutine);
            firstFrameRoutine = null;
        }

        if (vp != null)
        {
            vp.prepareCompleted -= OnVideoPrepared;
            vp.errorReceived -= OnVideoError;
            vp.frameReady -= OnFirstFrameReady;
            vp.sendFrameReadyEvents = false;
        }

        if (ButtonBlock != null)
            ButtonBlock.SetActive(false);

        // Each player field is read only when vp is not null, so a null sender still produces a
        // complete message with "null" in place of each value.
        string details =
            "VideoPlayer error: " + msg +
            "\nURL: " + (vp != null ? vp.url : "null") +
            "\nTime: " + (vp != null ? vp.time.ToString() : "null") +
            ", Frame: " + (vp != null ? vp.frame.ToString() : "null") +
            ", IsPrepared: " + (vp != null ? vp.isPrepared.ToString() : "null") +
            ", IsPlaying: " + (vp != null ? vp.isPlaying.ToString() : "null");

        Debug.LogError("[VideoLoader] " + details);

        ShowLoadProblemMessage(details);
    }

    /// <summary>
    /// Adds the file path and re-encoding advice around the details; the whole text replaces what
    /// the messenger showed before.
    /// </summary>
    private void ShowLoadProblemMessage(string details)
    {
        string msg =
            "[VideoLoader] The video could not be fully initialized in time.\n" +
            "File: " + lastVideoPath + "\n" +
            "Details: " + details + "\n\n" +
            "This does not always mean the video is unsupported.\n" +
            "Try loading the video again.\n" +
            "If the issue persists, re-encode using HandBrake.\n" +
            "Recommended: MP4 container, H.264 (x264), AAC audio.";

        ShowMessenger(msg);
    }

    private void ShowMessenger(string msg)
    {
        if (messengerBox != null)
            messengerBox.gameObject.SetActive(true);

        if (messenger != null)
            messenger.text = msg;
    }

    private void HideMessenger()
    {
        if (messenger != null)
            messenger.text = "";

        if (messengerBox != null)
            messengerBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs on disable as well as on destroy, so disabling the component during a load cancels it.
    /// Calling Cleanup twice is harmless because every step checks for null or only unsubscribes.
    /// </summary>
    private void OnDisable()
    {
        Cleanup();
    }

    private void OnDestroy()
    {
        Cleanup();
    }

    /// <summary>
    /// Cancels the coroutines and detaches the handlers, but leaves the player's playback state and
    /// ButtonBlock unchanged.
    /// </summary>
    private void Cleanup()
    {
        isPreparing = false;
        waitingFirstFrame = false;

        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
            timeoutRoutine = null;
        }

        if (firstFrameRoutine != null)
        {
            StopCoroutine(firstFrameRoutine);
            firstFrameRoutine = null;
        }

        if (videoPlayer != null)
        {
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            videoPlayer.errorReceived -= OnVideoError;
            videoPlayer.frameReady -= OnFirstFrameReady;
            videoPlayer.sendFrameReadyEvents = false;
        }
    }
}

/*
 * Drives a VideoPlayer from UI buttons and a timeline slider whose units are seconds. Start
 * prepares the player if needed, and once prepareCompleted fires (or the player was already
 * prepared) isPrepared is set and the slider range becomes the clip length. From then on Update
 * copies playback time into the slider and label each frame. Between OnTimelinePointerDown and
 * OnTimelinePointerUp, which must be wired to the slider's pointer events, the value-changed
 * listener seeks the video live. Play, loop and speed methods change the player and then recolor
 * the buttons through UpdateUI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

public class VideoControls : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    [Header("Buttons")]
    [SerializeField] private Button playButton;
    [SerializeField] private Button pauseButton;
    [SerializeField] private Button loopButton;
    [SerializeField] private Button speedHalf;
    [SerializeField] private Button speedDouble;

    [Header("Timeline")]
    [SerializeField] private Slider timelineSlider;   // Min 0, Max = video length (seconds)
    [SerializeField] private TMP_Text timeLabel;      // eg. "01:23 / 03:10"

    private Color activeColor = new Color(0, 1, 0, 0.6f); // green-ish
    private Color normalColor = Color.white;

    // playback limits
    private float minSpeed = 0.2f;
    private float maxSpeed = 3f;
    private float speedStep = 0.2f;

    // For slider dragging
    private bool isDraggingTimeline = false;
    /// <summary>
    /// Update, seeking, skipping and the time label all do nothing until Start (for a player
    /// already prepared) or OnPrepared sets this.
    /// </summary>
    private bool isPrepared = false;

    /// <summary>
    /// Each subscription here is undone in OnDisable, so a disabled component gets no prepare or
    /// slider callbacks and re-enabling does not subscribe twice.
    /// </summary>
    private void OnEnable()
    {
        if (videoPlayer != null)
        {
            videoPlayer.prepareCompleted += OnPrepared;
        }

        if (timelineSlider != null)
        {
            timelineSlider.onValueChanged.AddListener(OnTimelineValueChanged);
        }
    }

    private void OnDisable()
    {
        if (videoPlayer != null)
        {
            videoPlayer.prepareCompleted -= OnPrepared;
        }

        if (timelineSlider != null)
        {
            timelineSlider.onValueChanged.RemoveListener(OnTimelineValueChanged);
        }
    }

    private void Start()
    {
        if (videoPlayer == null) return;

        // When Prepare is called here, isPrepared stays false until OnPrepared runs, so Update,
        // seeking and skipping do nothing in the meantime.
        if (!videoPlayer.isPrepared)
        {
            videoPlayer.Prepare();
        }
        else
        {
            isPrepared = true;
            InitTimeline();
        }

        // Colors the buttons for the current play, loop and speed state even before preparation
        // finishes.
        UpdateUI();
    }

    private void Update()
    {
        if (videoPlayer == null || !isPrepared) return;

        // Uppdatera slider om du INTE drar i den
        if (timelineSlider != null && !isDraggingTimeline)
        {
            double t = videoPlayer.time; // i sekunder
            // SetValueWithoutNotify keeps this per-frame write from invoking
            // OnTimelineValueChanged, so following playback never causes a seek.
            timelineSlider.SetValueWithoutNotify((float)t);
        }

        // Uppdatera label
        UpdateTimeLabel();
    }
    //================= Timeline-funktioner ===============

    private void OnPrepared(VideoPlayer vp)
    {
        isPrepared = true;
        InitTimeline();
        UpdateTimeLabel();
    }

    private void InitTimeline()
    {
        if (timelineSlider == null) return;

        double length = videoPlayer.length; // hela filmen i sekunder

        // A length of 0.01 seconds or less is treated as unknown and gets a placeholder 0 to 1
        // range.
        if (length <= 0.01)
        {
            // Streaming/ej prepared ännu
            timelineSlider.minValue = 0;
            timelineSlider.maxValue = 1;
            return;
        }

        timelineSlider.minValue = 0f;
        // Because the slider is in seconds, its value can be assigned straight to
        // videoPlayer.time.
        timelineSlider.maxValue = (float)length;
        timelineSlider.SetValueWithoutNotify((float)videoPlayer.time);
    }

    // PointerDown i Slider
    public void OnTimelinePointerDown()
    {
        // While this is set, Update stops overwriting the slider, so the drag position is not
        // snapped back to the playback time.
        isDraggingTimeline = true;
    }

    // PointerUp i Slider
    public void OnTimelinePointerUp()
    {
        isDraggingTimeline = false;
        // The flag is cleared before seeking so Update resumes following playback from the new
        // position.
        SeekToSlider();
    }

    // Anropas när slidern ändras (även programmässigt)
    private void OnTimelineValueChanged(float value)
    {
        if (!isPrepared) return;

        // Om du drar → Uppdatera label direkt (så 00:03 / 10:00 syns live)
        if (isDraggingTimeline)
        {
            // Flytta videon i realtid medan du drar (Canvas Preview!)
            videoPlayer.time = value;

            // Passes the dragged value so the label shows the slider position rather than the
            // player's reported time.
            UpdateTimeLabel(value);
        }
    }

    // Flytta frame/sekunder i videon utifrån slider-värdet
    private void SeekToSlider()
    {
        if (videoPlayer == null || timelineSlider == null || !isPrepared)
            return;

        double target = timelineSlider.value;

        // Safety clamp
        target = System.Math.Max(0, System.Math.Min(target, videoPlayer.length));

        // target was clamped to 0 through length just above; for example a slider value of 130 on
        // a 120-second clip seeks to 120.
        videoPlayer.time = target;
        UpdateTimeLabel();
    }

    private void UpdateTimeLabel(float? previewTime = null)
    {
        if (timeLabel == null || videoPlayer == null || !isPrepared)
            return;

        double current = previewTime.HasValue ? previewTime.Value : videoPlayer.time;
        double total = videoPlayer.length;

        string currentStr = FormatTime(current);
        string totalStr = FormatTime(total);

        timeLabel.text = $"{currentStr} / {totalStr}";
    }

    private static string FormatTime(double seconds)
    {
        if (seconds < 0) seconds = 0;
        // Fractions are truncated: 3725.9 seconds becomes 3725, giving 1 hour, 2 minutes, 5
        // seconds and "01:02:05"; 83 seconds has no hours and gives "01:23".
        int totalSeconds = (int)seconds;
        int hours = totalSeconds / 3600;
        int minutes = (totalSeconds % 3600) / 60;
        int secs = totalSeconds % 60;

        if (hours > 0)
            return $"{hours:00}:{minutes:00}:{secs:00}";
        else
            return $"{minutes:00}:{secs:00}";
    }
    // =================== Play/Pause ======================

    public void PlayPause()
    {
        if (videoPlayer == null) return;

        if (videoPlayer.isPlaying)
            videoPlayer.Pause();
        else
            videoPlayer.Play();

        UpdateUI();
    }

    // =================== Framåt/Bakåt ===================

    public void Forward5()
    {
        if (videoPlayer == null || !isPrepared) return;
        // Capped at the clip length; at 118 seconds of a 120-second clip this lands on 120.
        videoPlayer.time = System.Math.Min(videoPlayer.time + 5, videoPlayer.length);
    }

    public void Backward5()
    {
        if (videoPlayer == null || !isPrepared) return;
        // Floored at zero; at 3 seconds this lands on 0.
        videoPlayer.time = System.Math.Max(videoPlayer.time - 5, 0);
    }

    // ==================== Loop ==========================
    public void ToggleLoop()
    {
        if (videoPlayer == null) return;
        videoPlayer.isLooping = !videoPlayer.isLooping;
        UpdateUI();
    }

    // =================== Hastighet ======================

    public void Slower()
    {
        if (videoPlayer == null) return;

        // Speed moves in 0.2 steps within 0.2 to 3; from 1.0, four presses reach 0.2 and further
        // presses stay there.
        videoPlayer.playbackSpeed = Mathf.Clamp(
            videoPlayer.playbackSpeed - speedStep,
            minSpeed,
            maxSpeed
        );

        UpdateUI();
    }

    public void Faster()
    {
        if (videoPlayer == null) return;

        // From 2.8 one press reaches the 3.0 ceiling, and further presses stay there.
        videoPlayer.playbackSpeed = Mathf.Clamp(
            videoPlayer.playbackSpeed + speedStep,
            minSpeed,
            maxSpeed
        );

        UpdateUI();
    }

    // Knapp "1X" – normalhastighet
    public void SetSpeedNormal()
    {
        if (videoPlayer == null) return;
        videoPlayer.playbackSpeed = 1f;
        UpdateUI();
    }

    // ========== Markera aktiva knappar =========

    private void UpdateUI()
    {
        if (videoPlayer == null) return;

        // Play / Pause
        playButton.image.color = videoPlayer.isPlaying ? activeColor : normalColor;
        // Pause is highlighted whenever the player is not playing, including before the first
        // play.
        pauseButton.image.color = !videoPlayer.isPlaying ? activeColor : normalColor;

        // Loop
        loopButton.image.color = videoPlayer.isLooping ? activeColor : normalColor;

        // Hastighet – t.ex. grön halo bara om den inte är 1.0
        float s = videoPlayer.playbackSpeed;
        // A 0.01 tolerance is used instead of equality because repeated 0.2 steps are float sums
        // that need not land exactly on 1.
        bool isNormal = Mathf.Abs(s - 1f) < 0.01f;

        // speedHalf lights for any speed below 1 and speedDouble for any above, not only for 0.5
        // or 2.
        speedHalf.image.color = (!isNormal && s < 1f) ? activeColor : normalColor;
        speedDouble.image.color = (!isNormal && s > 1f) ? activeColor : normalColor;
    }
}

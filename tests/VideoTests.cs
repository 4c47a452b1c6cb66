/*
 * Loads a short test clip through the open dialog and checks the video controls against this
 * VideoPlayer. The first frame shows paused, play and pause light their state and move the
 * timeline, and skips and speeds stop at their limits. Looping restarts the clip, while a clip
 * that doesn't loop stops at its end. A file that isn't a video brings up the messenger.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class VideoTests : SceneTest
{
    [Fact]
    public void AClipChosenInTheDialogShowsItsFirstFramePaused()
    {
        Launch();
        // A cancelled dialog leaves the player without a url.
        AnswerDialog(null);
        Run("click VideoLoader.LoadVideo");
        Assert.Null(scene.player.url);

        AnswerDialog(Data("clip.mp4"));
        Run("click VideoLoader.LoadVideo");
        // The block stays up while the player prepares, and this VideoPlayer answers Prepare only
        // on the next frame.
        Assert.True(scene.buttonBlock.activeSelf);
        Frames(2);
        Assert.False(scene.buttonBlock.activeSelf);
        Assert.False(scene.messengerBox.activeSelf);
        Assert.True(scene.player.isPrepared);
        Assert.False(scene.player.isPlaying);
        Assert.Equal(1, scene.player.frame);
        // The test clip lasts about 7 seconds.
        Assert.Equal("00:00 / 00:07", scene.timeLabel.text);
        Assert.Equal(7, scene.slider.maxValue, 2);
        Assert.Equal("lit: Pause", Shown("lit:"));
    }

    [Fact]
    public void AFileThatIsNoVideoShowsTheMessenger()
    {
        Launch();
        LoadVideo("not-a-video.mp4");
        Assert.False(scene.buttonBlock.activeSelf);
        Assert.False(scene.player.isPrepared);
        Assert.True(scene.messengerBox.activeSelf);
        Assert.Contains("VideoPlayer error: ", scene.messenger.text);
        Assert.Contains("File: " + Data("not-a-video.mp4"), scene.messenger.text);
    }

    [Fact]
    public void PlayPauseLightsTheStateAndTheTimelineFollowsPlayback()
    {
        Launch();
        LoadVideo("clip.mp4");
        Run("click VideoControls.PlayPause");
        Assert.True(scene.player.isPlaying);
        Assert.Equal("lit: Play", Shown("lit:"));
        Frames(45);
        Assert.Equal("00:01 / 00:07", scene.timeLabel.text);
        // The slider follows in Update, which runs before the player moves on in the frame.
        Assert.InRange(scene.player.time - scene.slider.value, 0, Example.FrameSeconds);

        Run("click VideoControls.PlayPause");
        Assert.False(scene.player.isPlaying);
        Assert.Equal("lit: Pause", Shown("lit:"));

        // Pointer down, a slider value and pointer up make one seek to 3.5 s.
        Run("click VideoControls.OnTimelinePointerDown", "slider 3.5", "click VideoControls.OnTimelinePointerUp");
        Assert.Equal(3.5, scene.player.time, 3);
        Assert.Equal("00:03 / 00:07", scene.timeLabel.text);
    }

    [Fact]
    public void ControlsThatStartAfterTheClipIsPreparedStillSkip()
    {
        Launch();
        LoadVideo("clip.mp4");
        // A second set of controls, on an object first shown now, wired as the scene's are.
        GameObject shownLater = new GameObject();
        shownLater.SetActive(false);
        VideoControls later = shownLater.AddComponent<VideoControls>();
        // Copies the public and SerializeField fields, so the new controls get the same player and
        // UI as the scene's.
        foreach (FieldInfo field in typeof(VideoControls).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                field.SetValue(later, field.GetValue(scene.controls));
        shownLater.SetActive(true);
        // One frame lets the new controls start while the clip is already prepared.
        Frames(1);
        later.Forward5();
        // The first frame shown is frame 1, about 1/30 s in at 30 frames a second, so a 5 s skip
        // lands near 5.033.
        Assert.Equal(5.03, scene.player.time, 2);
    }

    [Fact]
    public void SkipsAndSpeedsAreHeldToTheirLimits()
    {
        Launch();
        LoadVideo("clip.mp4");
        Run("click VideoControls.Forward5");
        Assert.Equal(5.03, scene.player.time, 2);
        Run("click VideoControls.Forward5");
        // A second skip would pass the roughly 7 s end, so time is held at length, and two skips
        // back from there stop at 0.
        Assert.Equal(scene.player.length, scene.player.time);
        Run("click VideoControls.Backward5", "click VideoControls.Backward5");
        Assert.Equal(0, scene.player.time);

        // Faster stops at 3 and Slower at 0.2, and the lit line names the last speed change until
        // SetSpeedNormal returns to 1.
        for (int i = 0; i < 15; i++)
            Run("click VideoControls.Faster");
        Assert.Equal(3, scene.player.playbackSpeed, 3);
        Assert.Equal("lit: Pause Faster", Shown("lit:"));
        for (int i = 0; i < 20; i++)
            Run("click VideoControls.Slower");
        Assert.Equal(0.2, scene.player.playbackSpeed, 3);
        Assert.Equal("lit: Pause Slower", Shown("lit:"));
        Run("click VideoControls.SetSpeedNormal");
        Assert.Equal(1, scene.player.playbackSpeed);
        Assert.Equal("lit: Pause", Shown("lit:"));
    }

    [Fact]
    public void LoopStartsAgainAtTheEndAndWithoutItPlaybackStops()
    {
        Launch();
        LoadVideo("clip.mp4");
        Run("click VideoControls.ToggleLoop", "click VideoControls.Forward5", "click VideoControls.PlayPause");
        Assert.Equal("lit: Play Loop", Shown("lit:"));
        // From about 5 s, 60 frames are expected to run past the end; with looping on, the clock
        // goes back to 0 and playback carries on.
        Frames(60);
        Assert.True(scene.player.isPlaying);
        Assert.InRange(scene.player.time, 0, 1);

        Run("click VideoControls.ToggleLoop", "click VideoControls.Forward5", "click VideoControls.Forward5");
        // Two skips hold time at the end, and the next frame sees the clock at length and, with
        // looping off, stops playback there.
        Frames(10);
        Assert.False(scene.player.isPlaying);
        Assert.Equal(scene.player.length, scene.player.time);
        Assert.Equal("00:07 / 00:07", scene.timeLabel.text);
    }
}

/*
 * Checks that both quit buttons end the run and that quitting leaves no handlers on the video
 * player.
 */
using System.Reflection;
using UnityEngine.Video;
using Xunit;

public class QuitTests : SceneTest
{
    /// <summary>
    /// Reads the event's private delegate field by reflection; null means no handler is subscribed.
    /// </summary>
    private object Handlers(string videoEvent) =>
        typeof(VideoPlayer).GetField(videoEvent, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene.player);

    [Fact]
    public void QuitButtonsEndTheProgramAndTheBehavioursCleanUp()
    {
        Launch();
        LoadVideo("clip.mp4");
        Assert.NotNull(Handlers("errorReceived"));
        Assert.NotNull(Handlers("prepareCompleted"));

        // Command is expected to return false once a quit has ended the scene.
        Assert.False(scene.Command("click DrawingManager.QuitTheApp"));
        // VideoLoader's cleanup and VideoControls' OnDisable leave no handler on the player.
        Assert.Null(Handlers("errorReceived"));
        Assert.Null(Handlers("prepareCompleted"));

        Launch();
        Assert.False(scene.Command("click RemoteConfigGate.QuitApp"));
    }
}

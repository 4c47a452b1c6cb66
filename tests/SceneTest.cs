using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The engine stand-in is static state and the dialogs are modal: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene for a test, as a fresh install (no saved prefs), and quits it after.
/// </summary>
public abstract class SceneTest : IDisposable
{
    private readonly TextWriter original = Console.Out;
    protected readonly StringWriter console = new StringWriter();
    protected Example scene;

    protected SceneTest()
    {
        File.Delete(UnityEngine.PlayerPrefs.FileName);
        Console.SetOut(console);
    }

    protected static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

    /// <summary>A new launch; with no URL the scene's own, which can't be reached here.</summary>
    protected void Launch(string configUrl = null)
    {
        Quit();
        scene = Example.Build(configUrl);
    }

    protected void Run(params string[] commands)
    {
        foreach (string command in commands)
            Assert.True(scene.Command(command), command);
    }

    protected void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            UnityEngine.PlayerLoop.RunFrame(Example.FrameSeconds);
    }

    /// <summary>Runs frames in real time until the condition holds, for work on other threads.</summary>
    protected void Until(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Thread.Sleep(10);
            Frames(1);
        }
        Assert.True(condition());
    }

    /// <summary>The line of show that starts with label.</summary>
    protected string Shown(string label) => scene.Show().Split('\n').First(line => line.StartsWith(label));

    /// <summary>Answers the next modal dialog with path, or cancels it when path is null.</summary>
    protected static void AnswerDialog(string path)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (dialog == null)
                return;
            timer.Dispose();
            if (path == null)
                dialog.CancelButton.PerformClick();
            else
            {
                dialog.ActiveControl.Text = path;
                dialog.AcceptButton.PerformClick();
            }
        };
        timer.Start();
    }

    /// <summary>Picks a file of the test data in VideoLoader's open dialog and lets it load.</summary>
    protected void LoadVideo(string name)
    {
        AnswerDialog(Data(name));
        Run("click VideoLoader.LoadVideo");
        Frames(2);
    }

    private void Quit()
    {
        if (scene == null)
            return;
        UnityEngine.Application.Quit();
        Frames(1);
    }

    public virtual void Dispose()
    {
        Quit();
        Console.SetOut(original);
    }
}

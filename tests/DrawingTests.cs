/*
 * Drives the drawing scene through text commands and checks the lines it builds: presses and drags
 * inside the area make a line whose colour follows the pen, the delete and clear buttons remove
 * lines, and the screenshot button writes a PNG of the area through a save dialog or logs a
 * cancel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using UnityEngine;
using Xunit;
using Color = UnityEngine.Color;

public class DrawingTests : SceneTest
{
    // The scene's drawing area spans screen pixels 100..500 by 100..400.
    private LineRenderer Line(int index) => scene.linesParent.GetChild(index).gameObject.GetComponent<LineRenderer>();

    [Fact]
    public void APressInsideTheAreaDrawsALineInThePenColour()
    {
        Launch();
        // A stroke that starts outside the area, at 10,10, makes no line at all.
        Run("press 10 10", "drag 20 20", "release");
        Assert.Equal(0, scene.linesParent.childCount);

        // The steps include a move of 0.005 pixels and a drag off the area to 600,600, and the
        // line is expected to hold two positions after them.
        Run("press 150 150", "drag 160 160", "drag 160.005 160", "drag 600 600", "drag 170 170");
        Assert.Equal(2, Line(0).positionCount);
        Assert.Equal(Color.black, Line(0).startColor);
        // Picking a pen mid-stroke recolours the line being drawn at both ends, and the drag after
        // the release adds no point.
        Run("click DrawingManager.SetPenRed", "drag 180 180", "release", "drag 190 190");
        Assert.Equal(3, Line(0).positionCount);
        Assert.Equal(Color.red, Line(0).startColor);
        Assert.Equal(Color.red, Line(0).endColor);

        Run("click DrawingManager.SetPenBlue", "press 300 300", "drag 310 310", "release");
        Assert.Equal(2, scene.linesParent.childCount);
        Assert.Equal(Color.blue, Line(1).startColor);
        Assert.Contains("line 2: RGBA(0.000, 0.000, 1.000, 1.000), 1 points", scene.Show());
    }

    [Fact]
    public void UndoRemovesTheNewestLineAndClearRemovesAll()
    {
        Launch();
        Run("press 150 150", "drag 160 160", "release",
            "click DrawingManager.SetPenRed", "press 200 200", "drag 210 210", "release");
        Run("click DrawingManager.DeleteLastLine");
        Assert.Equal(1, scene.linesParent.childCount);
        Assert.Equal(Color.black, Line(0).startColor);

        Run("press 250 250", "drag 260 260", "release", "click DrawingManager.ClearAllLines");
        Assert.Equal(0, scene.linesParent.childCount);
        // With no lines left, the delete command is still accepted and removes nothing.
        Run("click DrawingManager.DeleteLastLine");
        Assert.Equal(0, scene.linesParent.childCount);
    }

    [Fact]
    public void TheScreenshotIsSavedAsAPngOfTheAreaOrCancelled()
    {
        Launch();
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        AnswerDialog(path);
        Run("click DrawingManager.CaptureScreenshot");
        using (Image png = Image.FromFile(path))
        {
            Assert.Equal(ImageFormat.Png, png.RawFormat);
            // The area is 500 - 100 = 400 by 400 - 100 = 300 pixels, so the PNG has that size.
            Assert.Equal(new Size(400, 300), png.Size);
        }
        File.Delete(path);

        AnswerDialog(null);
        Run("click DrawingManager.CaptureScreenshot");
        Assert.Contains("Screenshot save canceled.", console.ToString());
    }
}

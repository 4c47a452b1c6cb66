using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SFB; // För att spara bilder

public class DrawingManager : MonoBehaviour
{
    [Header("References")]
    public Camera uiCamera;           
    public GameObject linePrefab;     
    public RectTransform drawArea;    
    public Transform linesParent;     

    private LineRenderer currentLine;
    private bool isDrawing;
    private List<Vector3> points = new List<Vector3>();
    private Color currentPenColor = Color.black;

    // Alla linjer som ritats ska ligga i denna lista
    private List<GameObject> allLines = new List<GameObject>();

    void Update()
    {
        // Om man trycker ner musknappen (vänsterknappen)
        if (Input.GetMouseButtonDown(0))
        {
            StartLine();
        }
        // Om man håller musknappen nedtryckt och rör musen
        else if (Input.GetMouseButton(0) && isDrawing)
        {
            AddPoint();
        }
        // När man släpper musknappen => avsluta
        else if (Input.GetMouseButtonUp(0) && isDrawing)
        {
            EndLine();
        }
    }

    void StartLine()
    {
        // Kolla att klicket skedde inom ritområdet
        if (!IsMouseInDrawArea())
            return;

        isDrawing = true;
        points.Clear();

        // Instansiera en ny linje (prefab med LineRenderer)
        GameObject go = Instantiate(linePrefab, linesParent);
        currentLine = go.GetComponent<LineRenderer>();

        // Nollställ alla punkter
        currentLine.positionCount = 0;

        // Bestäm linjens färg
        currentLine.startColor = currentPenColor;
        currentLine.endColor   = currentPenColor;

        // Spara linjen i vår lista
        allLines.Add(go);
    }

    void AddPoint()
    {
        // Om musen har lämnat ritområdet => avbryt
        if (!IsMouseInDrawArea())
            return;

        // Omvandla muspositionen till 3D-världskoordinater
        Vector3 mousePos = Input.mousePosition;
        mousePos.z = Mathf.Abs(uiCamera.transform.position.z);

        Vector3 worldPos = uiCamera.ScreenToWorldPoint(mousePos);

        // Lägg bara till ny punkt om den är tillräckligt olik senaste
        if (points.Count == 0 || Vector3.Distance(points[points.Count - 1], worldPos) > 0.01f)
        {
            points.Add(worldPos);

            // Uppdatera LineRenderer
            currentLine.positionCount = points.Count;
            currentLine.SetPositions(points.ToArray());
        }
    }

    void EndLine()
    {
        isDrawing   = false;
        currentLine = null;
        points.Clear();
    }

    // Kolla om musen är inom den RectTransform som utgör "ritytan"
    bool IsMouseInDrawArea()
    {
        if (drawArea == null) 
            return true;

        // Convert screen position to local position in drawArea
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            drawArea, 
            Input.mousePosition, 
            uiCamera, 
            out localPoint
        );

        // Om localPoint är innanför drawArea.rect => return true
        return drawArea.rect.Contains(localPoint);
    }

    public void DeleteLastLine()
    {
        if (allLines.Count > 0)
        {
            GameObject lastLine = allLines[allLines.Count - 1];
            allLines.RemoveAt(allLines.Count - 1);
            if (lastLine != null)
                Destroy(lastLine);
        }
    }

    public void ClearAllLines()
    {
        foreach (var line in allLines)
        {
            if (line != null)
                Destroy(line);
        }
        allLines.Clear();
    }

    public void SetPenBlack()
    {
        currentPenColor = Color.black;

        // Om man just nu ritar en linje, ändra direkt
        if (currentLine != null)
        {
            currentLine.startColor = currentPenColor;
            currentLine.endColor   = currentPenColor;
        }
    }

    public void SetPenRed()
    {
        currentPenColor = Color.red;

        if (currentLine != null)
        {
            currentLine.startColor = currentPenColor;
            currentLine.endColor   = currentPenColor;
        }
    }

    public void SetPenBlue()
    {
        currentPenColor = Color.blue;

        if (currentLine != null)
        {
            currentLine.startColor = currentPenColor;
            currentLine.endColor   = currentPenColor;
        }
    }

    public void CaptureScreenshot()
    {
        StartCoroutine(CaptureScreenshotRoutine());
    }

    private IEnumerator CaptureScreenshotRoutine()
    {
        if (uiCamera == null)
        {
            Debug.LogError("[DrawingManager] uiCamera is null, cannot capture screenshot.");
            yield break;
        }
        if (drawArea == null)
        {
            Debug.LogError("[DrawingManager] drawArea is null, cannot capture screenshot.");
            yield break;
        }

        // Vänta till slutet av frame så att allt hunnit renderas
        yield return new WaitForEndOfFrame();

        // Hämta drawAreas position i skärmkoordinater 
        Rect rectOnScreen = GetScreenRectFromRectTransform(drawArea);

        int width  = Mathf.RoundToInt(rectOnScreen.width);
        int height = Mathf.RoundToInt(rectOnScreen.height);

        if (width <= 0 || height <= 0)
        {
            Debug.LogError("[DrawingManager] Invalid screenshot size: " + width + "x" + height);
            yield break;
        }

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(rectOnScreen, 0, 0);
        tex.Apply();

        string path = StandaloneFileBrowser.SaveFilePanel(
            "Save Screenshot",
            "",
            "analysis",
            "png"
        );

        if (!string.IsNullOrEmpty(path))
        {
            byte[] bytes = tex.EncodeToPNG();
            System.IO.File.WriteAllBytes(path, bytes);
            Debug.Log("[DrawingManager] Screenshot saved to: " + path);
        }
        else
        {
            Debug.Log("[DrawingManager] Screenshot save canceled.");
        }

        Destroy(tex);
    }

    private Rect GetScreenRectFromRectTransform(RectTransform rt)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        Vector3 bottomLeftScreen = uiCamera.WorldToScreenPoint(corners[0]);
        Vector3 topRightScreen   = uiCamera.WorldToScreenPoint(corners[2]);

        float x      = bottomLeftScreen.x;
        float y      = bottomLeftScreen.y;
        float width  = topRightScreen.x - bottomLeftScreen.x;
        float height = topRightScreen.y - bottomLeftScreen.y;

        return new Rect(x, y, width, height);
    }

    public void QuitTheApp()
    {
        #if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
        #else
        Application.Quit();
        #endif
    }
}

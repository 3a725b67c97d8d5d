/*
 * Renders a camera's target texture into a PNG and writes a JSON text file next to it that holds
 * the captured area's world corners and the positions of tagged objects, for use as a minimap.
 * Capture runs the whole sequence: it loads the sign list from the MinimapData resource, gathers
 * matching objects through ProcessSigns, reads the pixels, then writes the text file before the
 * image. Progress callbacks fire at 10, 30 and 50, and a failed write ends the run without
 * OnFinish. GetRenderTexture shares the cached camera and texture fields with Capture.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class MapCapturer : MonoBehaviour
{
    /// <summary>
    /// The Camera on this same GameObject; Capture or GetRenderTexture sets it, and SaveJSONFile
    /// reads its size and aspect.
    /// </summary>
    private Camera _CaptureCam;
    private RenderTexture _RenderTexture;

    public delegate void _OnStart();
    public _OnStart OnStart;

    public delegate void _OnProgress(float value);
    public _OnProgress OnProgress;

    public delegate void _OnFinish();
    public _OnFinish OnFinish;
    
    public string TargetPath;
    public string FileName;

    /// <summary>
    /// Taken from MinimapData at the start of each Capture; ProcessSigns iterates only this list.
    /// </summary>
    private List<SignModel> _SignData = new List<SignModel>();
    
    [System.Serializable]
    public class SignInstanceModel
    {
        public string Tag;
        public Vector2 Position;
    }

    /// <summary>
    /// ProcessSigns fills this list and SaveJSONFile serializes it as Signs; it is cleared on each
    /// pass, so repeated captures don't accumulate entries.
    /// </summary>
    private List<SignInstanceModel> signInstancesData = new List<SignInstanceModel>();
    
    public void Capture(string targetPath, string fileName)
    {
        // Needs a MinimapData asset at Minimap/MinimapData inside a Resources folder; otherwise
        // the as cast yields null.
        MinimapData data = Resources.Load("Minimap/MinimapData") as MinimapData;
        _SignData = data.signs;
        
        if (OnStart != null)
            OnStart();

        _CaptureCam = GetComponent <Camera>();
        _RenderTexture = _CaptureCam.targetTexture;

        // Must run before SaveJSONFile, which serializes the list this fills.
        ProcessSigns();

        Progress(10);

        // ReadPixels copies from whichever RenderTexture is active, so the camera's target is made
        // active first and reset to null afterwards.
        RenderTexture.active = _CaptureCam.targetTexture;
        Texture2D virtualPhoto = new Texture2D(_CaptureCam.targetTexture.width, _CaptureCam.targetTexture.height);
        virtualPhoto.ReadPixels(new Rect(0, 0, _CaptureCam.targetTexture.width, _CaptureCam.targetTexture.height), 0, 0);
        virtualPhoto.Apply(false);

        RenderTexture.active = null;

        virtualPhoto.Apply();
        
        Progress(30);

        // The text file is written before the image; if that write fails, no PNG is written and
        // OnFinish is not raised.
        if (!SaveJSONFile(targetPath, fileName))
        {
            Progress(1000);
            return;
        }

        Progress(50);

        if (!SaveImageFile(targetPath, fileName, virtualPhoto))
        {
            Progress(1000);
            return;
        }
        
        if (OnFinish != null)
            OnFinish();
    }

    /// <summary>
    /// For each sign definition, records every GameObject carrying that tag as a 2D point built
    /// from its world x and z. An exception for one tag, such as a tag not defined in the project,
    /// is logged, and the loop moves on to the next sign.
    /// </summary>
    private void ProcessSigns()
    {
        signInstancesData.Clear();
        
        for (int i = 0; i < _SignData.Count; i++)
        {
            SignModel model = _SignData[i];
            try
            {
                var objects = GameObject.FindGameObjectsWithTag(model.Tag);
                foreach (var obj in objects)
                {
                    var position = new Vector2(obj.transform.position.x, obj.transform.position.z);
                    var data = new SignInstanceModel();
                    data.Tag = model.Tag;
                    data.Position = position;
                    signInstancesData.Add(data);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
        }
    }

    private void Progress(float value)
    {
        if (OnProgress != null)
            OnProgress(value);
    }

    /// <summary>
    /// Returns the camera's target texture, filling the cached fields from the attached Camera when
    /// Capture has not set them yet.
    /// </summary>
    public RenderTexture GetRenderTexture()
    {
        if (_RenderTexture == null)
        {
            _CaptureCam = GetComponent <Camera>();
            _RenderTexture = _CaptureCam.targetTexture;
        }

        return _RenderTexture;
    }

    /// <summary>
    /// Writes targetPath/fileName.png; if the write throws, it logs the error and returns false,
    /// which makes Capture stop before OnFinish.
    /// </summary>
    private bool SaveImageFile(string targetPath, string fileName, Texture2D screenTexture)
    {
        byte[] byteArray = screenTexture.EncodeToPNG();
        try
        {
            File.WriteAllBytes(targetPath + "/" + fileName + ".png", byteArray);

            Debug.Log("captured to " + targetPath + "/" + fileName + ".png");
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Root object of the JSON file: the captured area's corners together with the sign positions.
    /// </summary>
    [System.Serializable]
    public class MinimapAtlas
    {
        public CornerData Corner;
        public List<SignInstanceModel> Signs;
    }
    
    [System.Serializable]
    public class CornerData
    {
        public string ID;
        
        public Vector2 TopLeft;
        public Vector2 BottomLeft;
        public Vector2 TopRight;
        public Vector2 BottomRight;
    }

    /// <summary>
    /// An orthographic camera spans 2 × orthographicSize world units vertically and that height ×
    /// aspect horizontally, centred on this transform. Example: size 50, aspect 2, position x 10, z
    /// 20 gives height 100, width 200, TopLeft (-90, 70) and BottomRight (110, -30).
    /// </summary>
    private bool SaveJSONFile(string targetPath, string fileName)
    {
        float orthographicSize = _CaptureCam.orthographicSize;
        float mapHeight = 2f * orthographicSize;
        float mapWidth = mapHeight * _CaptureCam.aspect;

        CornerData corner = new CornerData();
        corner.TopLeft = new Vector2(this.transform.position.x - mapWidth / 2, this.transform.position.z + mapHeight / 2);
        corner.BottomLeft = new Vector2(this.transform.position.x - mapWidth / 2, this.transform.position.z - mapHeight / 2);
        corner.TopRight = new Vector2(this.transform.position.x + mapWidth / 2, this.transform.position.z + mapHeight / 2);
        corner.BottomRight = new Vector2(this.transform.position.x + mapWidth / 2, this.transform.position.z - mapHeight / 2);
        corner.ID = fileName;

        MinimapAtlas atlasData = new MinimapAtlas();
        atlasData.Corner = corner;
        atlasData.Signs = signInstancesData;
        
        string json = JsonUtility.ToJson(atlasData);
        
        try
        {
            // Uses the same base name as the PNG with a .txt extension, so the two files pair up
            // by fileName.
            File.WriteAllText(targetPath + "/" + fileName + ".txt", json);
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex);
            return false;
        }
        return true;
    }

}

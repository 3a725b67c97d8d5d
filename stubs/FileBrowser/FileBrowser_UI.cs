// Stand-in for the FileBrowser_UI in-game file browser: lists a folder through its filters; the player's pick comes from the caller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class FileBrowser_UI : MonoBehaviour
{
    public enum ToDisplay
    {
        Both
    }

    public enum FetchMode
    {
        SelectFile
    }

    /// <summary>A file type the browser shows: a name and its extensions ("png", ".png" or "*.png").</summary>
    [Serializable]
    public class Filter
    {
        public string[] extensions;
    }

    static FileBrowser_UI instance;

    public Filter[] _tFilters;
    public bool _bIsOpen;
    public string _sResult;

    List<string> extensions = new List<string>();

    /// <summary>Stand-in only: the folder shown and its entries (folders, then the files the filters let through).</summary>
    public string CurrentPath { get; private set; }
    public string[] Entries { get; private set; } = new string[0];

    /// <summary>The browser in the scene, or one made on first use.</summary>
    public static FileBrowser_UI Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<FileBrowser_UI>() ?? new GameObject("FileBrowser").AddComponent<FileBrowser_UI>();
            return instance;
        }
    }

    /// <summary>Takes the extensions of _tFilters as the ones listed; with none, every file is listed.</summary>
    public void AddFilterList()
    {
        extensions = (_tFilters ?? new Filter[0]).Where(f => f != null && f.extensions != null)
            .SelectMany(f => f.extensions).Select(e => "." + e.TrimStart('*', '.').ToLowerInvariant()).ToList();
    }

    /// <summary>Opens the window on path; it stays open until a pick or HideWindow.</summary>
    public void ShowWindow(string path, ToDisplay display, FetchMode mode, string fileName)
    {
        _sResult = string.Empty;
        _bIsOpen = true;
        CurrentPath = null;
        OpenFolder(path);
    }

    public void HideWindow()
    {
        _bIsOpen = false;
    }

    /// <summary>Stand-in only: the player opens a folder (absolute, or an entry of the current one).</summary>
    public void OpenFolder(string path)
    {
        CurrentPath = Path.Combine(CurrentPath ?? string.Empty, path);
        if (!Directory.Exists(CurrentPath))
        {
            Entries = new string[0];
            return;
        }
        var folders = Directory.GetDirectories(CurrentPath).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
        var files = Directory.GetFiles(CurrentPath).Where(f => extensions.Count == 0 || extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
        Entries = folders.Concat(files).ToArray();
    }
}

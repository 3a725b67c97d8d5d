/*
 * Serves as the base for garage tab menus; subclasses override the empty hooks for showing,
 * hiding, native picking and handling a picked file. ShowFilePickerOptions offers a popup choosing
 * between the device gallery and the in-game file browser. The in-game route configures the shared
 * FileBrowser_UI with this menu's filters, special folders and folders for installed apps, then
 * opens it at "/storage". A coroutine then waits for the browser to close, undoes those changes
 * and hands the result to OnFilePicked.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using BusSimulator.Menu;
using System.Collections;
using DeadMosquito.AndroidGoodies;
using System.IO;

public class GarageSubMenu : MenuController
{
    public FileBrowser_UI.Filter[] fileBrowserFilters;
    public GameObject[] specialFolders;
    public AppBasedFolder[] appBasedFolder;

    public GarageTabs tabHandler;
    public GameObject tabIndicator;

    public Cart cart;

    public virtual void ShowNativeApp()
    {
    }

    public virtual void OnFilePicked(string filePath)
    {
    }

    public virtual void ShowTab()
    {
    }

    public virtual void HideTab()
    {
    }

    public override void Show()
    {
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }
    
    public virtual void HideTab(int targetTab)
    {
    }

    public virtual void ShowFilePickerOptions()
    {
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Notification,
            title = "popuptitle_alternatebrowse",
            message = "warning_alternatebrowse",
            showCloseButton = true,
            actions = new System.Collections.Generic.List<PopupAction>
            {
                new PopupAction("popup_devicegallery", PickWithNativeApp),
                new PopupAction("popup_bussidfilemanager", PickWithBUSSIDFileManager)
            }
        }));
    }

    public virtual void PickWithNativeApp()
    {
        ShowNativeApp();
    }

    public virtual void PickWithBUSSIDFileManager()
    {
        // Registers a back action that hides the browser window; the coroutine removes it again
        // after the browser closes.
        Holder.AddLastMenu("FileBrowser", () =>
        {
            FileBrowser_UI.Instance.HideWindow();
        });

        EventManager.TriggerEvent(new UIEvent.ShowDisplayHeader(false, false));

        // Copies the filters into a new array, so the browser's filter list is not the same array
        // object as this menu's.
        FileBrowser_UI.Instance._tFilters = new FileBrowser_UI.Filter[fileBrowserFilters.Length];
        fileBrowserFilters.CopyTo(FileBrowser_UI.Instance._tFilters, 0);
        FileBrowser_UI.Instance.AddFilterList();

        foreach (GameObject special in specialFolders)
        {
            special.SetActive(true);
        }

        foreach (AppBasedFolder app in appBasedFolder)
        {
            // Each entry's name serves both as the external-link key and as the folder name under
            // external storage. The folder appears only when the package with the link's bundle id
            // is installed.
            ExternalLink link = Database.GetExternalLink(app.name);
            Debug.Log("picker - bundle id " + link.BundleId);
            if (AGDeviceInfo.IsPackageInstalled(link.BundleId))
            {
                BUSSID_SpecialFolderButton folder = app.folder.GetComponent<BUSSID_SpecialFolderButton>();
                if (folder != null)
                {
                    // For an entry named X, the button's path becomes <external storage
                    // directory>/X.
                    folder.customPath = Path.Combine(AGEnvironment.ExternalStorageDirectoryPath, app.name);
                    Debug.Log("picker - custom path " + folder.customPath);
                }
                app.folder.SetActive(true);
            }
        }

        FileBrowser_UI.Instance.ShowWindow("/storage", FileBrowser_UI.ToDisplay.Both, FileBrowser_UI.FetchMode.SelectFile, "");

        TitleScreenController.Instance.LoadBus.gameObject.SetActive(false);

        // The coroutine runs on this object, so the cleanup below needs the object to stay active
        // until the browser closes.
        StartCoroutine(WaitForFileManagerResult());
    }

    IEnumerator WaitForFileManagerResult()
    {
        // Polls once per frame until the browser reports it is closed.
        while (FileBrowser_UI.Instance._bIsOpen)
        {
            yield return null;
        }

        foreach (GameObject special in specialFolders)
        {
            special.SetActive(false);
        }

        foreach (AppBasedFolder app in appBasedFolder)
        {
            app.folder.SetActive(false);
        }

        TitleScreenController.Instance.LoadBus.gameObject.SetActive(true);
        EventManager.TriggerEvent(new UIEvent.ShowDisplayHeader(true, false));

        Holder.RemoveFromLastMenu("FileBrowser");
        // Passes the browser's result string as it stands once the window has closed.
        OnFilePicked(FileBrowser_UI.Instance._sResult);
    }
}

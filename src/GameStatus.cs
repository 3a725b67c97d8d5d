/*
 * Holds a game version number with a maintenance flag and notice.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class GameStatus
{
    public int Version;
    public bool MaintenanceMode;
    public string MaintenanceNotice;

    /// <summary>
    /// Defaults to version 0 with maintenance mode on and an empty notice.
    /// </summary>
    public GameStatus()
    {
        Version = 0;
        MaintenanceMode = true;
        MaintenanceNotice = string.Empty;
    }

    public GameStatus(int version, bool maintenancemode, string maintenancenotice)
    {
        Version = version;
        MaintenanceMode = maintenancemode;
        MaintenanceNotice = maintenancenotice;
    }
}

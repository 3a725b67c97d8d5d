/*
 * Stores the current Photon room name in PlayerPrefs and writes it to disk at once, so it can be
 * read back or cleared later; saving is skipped when not in a room.
 */
using UnityEngine;

public class BOContinue
{
    const string RoomKey = "PHOTON_ROOM_NAME";

    public static void SaveCurrentJoinedRoom()
    {
        Room currentRoom = PhotonNetwork.room;
        if(currentRoom != null)
        {
            PlayerPrefs.SetString(RoomKey, currentRoom.Name);
            PlayerPrefs.Save();
        }
    }

    public static string GetLastJoinedRoom()
    {
        string roomName = PlayerPrefs.GetString(RoomKey);
        return roomName;
    }

    public static void ClearLastJoinedRoom()
    {
        PlayerPrefs.DeleteKey(RoomKey);
    }
}

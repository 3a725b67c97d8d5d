using UnityEngine;

/// <summary>
/// The player's teleport point for a gameplay session. GameController holds it and destroys it
/// with the rest of the session's objects.
/// </summary>
public class PlayerTeleport : MonoBehaviour
{
}

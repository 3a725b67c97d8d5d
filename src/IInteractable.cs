/// <summary>
/// Something in the scene the player can tap, found by PinObjectRaycaster on the collider hit.
/// </summary>
public interface IInteractable
{
    void OnInteracted();
}

/*
 * Turns trigger contacts on a Player-tagged collider into gameplay reactions. A restore point
 * raises an event and saves this object's transform. Entering or leaving a traffic car adds or
 * removes that collider from the machine's visual-effects list. Pickup and drop zones raise events
 * that carry the zone object. The public Entered and Exited methods take both colliders as
 * arguments, so they can be called with any pair.
 */
using UnityEngine;

public class TriggerMonitor : MonoBehaviour
{
	private Collider _collider;
	private BusSimulator.Vehicle.MachineController _machine;

	private void OnEnable()
	{
		// Cached on enable; if no collider is found, both handlers return early.
		_collider = gameObject.GetComponent<Collider>();
		_machine = GetComponent<BusSimulator.Vehicle.MachineController>();
	}

	void OnTriggerEnter(Collider other)
	{
		TriggerEntered(_collider, other);
	}

	void OnTriggerExit(Collider other)
	{
		TriggerExited(_collider, other);
	}

	public void TriggerEntered (Collider triggeredCollider, Collider triggeringCollider)
	{
		if (triggeredCollider == null)
			return;
		
		if (triggeredCollider.tag == TagManager.Player) {
			if (triggeringCollider.tag == TagManager.RestorePoint) {

                EventManager.TriggerEvent (new GameplayEvent.HitRestorePoint ());
                // Saves this object's transform, not the other collider's, as the restore point.
                GameController.Instance.sceneController.restorePoint.Set(transform);
            }
            if (triggeringCollider.tag == TagManager.TrafficCar)
            {
                _machine.vVisualEffects.AddColliderList(triggeringCollider);
			}
            if (triggeringCollider.tag == TagManager.PickupPoint)
            {
                EventManager.TriggerEvent(new GameplayEvent.PickupArea(triggeringCollider.gameObject));
			}
            if (triggeringCollider.tag == TagManager.DropPoint)
            {
                EventManager.TriggerEvent(new GameplayEvent.DropArea(GameController.Instance.sceneController.TrackIndex, triggeringCollider.gameObject));
            }
        }
	}

	public void TriggerExited (Collider triggeredCollider, Collider triggeringCollider)
	{
		if (triggeredCollider == null)
			return; 
		
		if (triggeredCollider.tag == TagManager.Player) {
            if (triggeringCollider.tag == TagManager.TrafficCar)
            {
                _machine.vVisualEffects.RemoveColliderList(triggeringCollider);
            }        
		}
	}
}

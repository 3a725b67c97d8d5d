/*
 * Spawns riders at random points inside this object's BoxCollider, resampling to keep them apart.
 * It tracks them in passengerList, which boarding then shrinks. PassengerSpawnerInfo is the saved
 * name and count pair that PassengerController matches to a spawner by its GameObject name.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PassengerSpawnerInfo
{
	public string name;
	public int passengerAmount;

	public PassengerSpawnerInfo()
	{
		name = string.Empty;
		passengerAmount = 0;
	}
}

public class PassengerSpawner : MonoBehaviour
{
	public enum Type{Station, Street}

	[SerializeField]
	protected GameObject[] passengerPrefabs;
	[SerializeField]
	protected float minDistPassengers;
	[SerializeField]
	protected LayerMask detectLayers;

	public string[] gates;

	public Type spawnLocation = new Type();

	public List<PassengerAI> passengerList;

	private const int MaxSpawnAttempts = 30;
	private int spawnAttempts;

	/// <summary>
	/// On Street spawners only the last rider spawned gets isRightLocation set; on Station spawners
	/// every rider gets false.
	/// </summary>
	public void Spawn(int amount, PassengerController pc)
	{
		Vector3 pos = Vector3.zero;
		bool isRightLocation = false;

		for (int i = 0; i < amount; i++)
		{
			int randomIndex = Random.Range(0, passengerPrefabs.Length);
			pos = GetSpawnPosition(pos);

			GameObject passengerClone = Instantiate(this.passengerPrefabs[randomIndex], pos, this.transform.rotation);
			passengerClone.name = this.passengerPrefabs[randomIndex].name;
			passengerClone.transform.SetParent(this.transform);
			if (this.spawnLocation == Type.Street && i == amount - 1) {
				isRightLocation = true;
			}
			passengerClone.GetComponent<PassengerAI>().Initialize(pc, this, isRightLocation);
			this.passengerList.Add(passengerClone.GetComponent<PassengerAI>());
		}
	}

	private Vector3 GetSpawnPosition(Vector3 prevPos)
	{
		BoxCollider box = this.GetComponent<BoxCollider>();
		// center*2 plus a random offset, later halved, gives center ± size/2 on each axis.
		// Example: center x 1 and size 4 give a local x from -1 to 3.
		Vector3 result = new Vector3(
			box.center.x * 2f + Random.Range(-1f, 1f) * box.size.x,
			0,
			box.center.z * 2f + Random.Range(-1f, 1f) * box.size.z
		);
		float x = this.transform.TransformPoint(result * .5f).x;
		// The height is the box's bottom in world space, so riders stand on its floor.
		float y = box.bounds.min.y;
		float z = this.transform.TransformPoint(result * .5f).z;

		Vector3 finalRes = new Vector3(x, y, z);

		Collider[] res = Physics.OverlapSphere(finalRes, this.minDistPassengers, this.detectLayers);

		// Samples again, up to MaxSpawnAttempts tries, until no collider on detectLayers is within
		// minDistPassengers, so riders don't overlap.
		if (res.Length > 0 && ++this.spawnAttempts < MaxSpawnAttempts) {
			return GetSpawnPosition(prevPos);
		}

		// Reached after a free spot is found or the limit is hit. In the second case the last
		// sample is returned even if it overlaps.
		this.spawnAttempts = 0;
		return finalRes;
	}

	/// <summary>
	/// Removes the rider and returns how many are left.
	/// </summary>
	public int CountPassengerAfterBoarded(PassengerAI passenger)
	{
		this.passengerList.Remove(passenger);

		return this.passengerList.Count;
	}

	public void RemovePassengerFromList(PassengerAI passenger)
	{
		if (this.passengerList.Count > 0) {
			this.passengerList.Remove(passenger);
		}
	}

	public bool Contains(string gateID)
	{
		// gates must be non-null. An empty array always returns false.
		foreach (string gate in this.gates) {
			if (gate == gateID) {
				return true;
			}
		}
		return false;
	}
}

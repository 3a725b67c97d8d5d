/*
 * Moves this object to a given point, disables traffic cars found within the radius on the target
 * layer, then calls the callback.
 */
using System;
using UnityEngine;

public class TSTrafficUnspawner : MonoBehaviour
{
	public float radius;

	public LayerMask targetLayer;

	private void Start()
	{
	}

	public void UnspawnCarInPerimeter(Vector3 position, Action onFinish)
	{
		base.transform.position = position;
		Collider[] array = Physics.OverlapSphere(base.transform.position, this.radius, this.targetLayer);
		for (int i = 0; i < array.Length; i++)
		{
			// The TSTrafficAI component is looked up on the collider's parent, so colliders
			// without a parent are skipped.
			Transform parent = array[i].transform.parent;
			if (parent != null)
			{
				TSTrafficAI component = parent.GetComponent<TSTrafficAI>();
				if (component != null)
				{
					component.gameObject.SetActive(false);
				}
			}
		}
		onFinish();
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(base.transform.position, this.radius);
	}
}

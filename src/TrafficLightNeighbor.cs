/*
 * Every frame, copies each group's sample object's active-in-hierarchy state onto all of its
 * neighbor objects, so the neighbors switch on and off with the sample.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrafficLightNeighbor : MonoBehaviour 
{
	[Serializable]
	public class NeighborhoodModel
	{
		public GameObject Sample;
		public List<GameObject> NeighborList = new List<GameObject> ();
	}

	public List<NeighborhoodModel> NeighborhoodList = new List<NeighborhoodModel> ();

	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		for (int i = 0; i < NeighborhoodList.Count; i++) {
			
			NeighborhoodModel neighbor = NeighborhoodList [i]; 
			for (int j = 0; j < neighbor.NeighborList.Count; j++) {
				var go = neighbor.NeighborList [j];
				// activeInHierarchy also reflects the sample's parents, so disabling a parent
				// turns the neighbors off too.
				go.SetActive (neighbor.Sample.activeInHierarchy); 
			}
		}
	}
}

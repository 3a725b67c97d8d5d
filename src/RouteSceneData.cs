/*
 * Holds a route scene's gates and their portal objects, and answers lookups over them. Initialize
 * must run before GetGate: it copies each portal's pose into its gate, gives the portal a
 * RouteScenePortal whose hits are relayed through OnHit, applies hiding that depends on the game
 * mode, and builds the id lookup. The other lookups scan the gates array directly.
 */
using System.Collections.Generic;
using UnityEngine;
using BusSimulator;
using BusSimulator.Core;
using BusSimulator.Modules;

public class RouteSceneData : MonoBehaviour
{
    public enum Type
    {
        County,
        City
    }

    public Type sceneType;
    public Gate[] gates;
    public Transform[] multiplayerSpawnPos;
    private Dictionary<string, Gate> gateLookup = new Dictionary<string, Gate>();
    private float tolerance = 5;

    private Vector3 areaMax;
    private Vector3 areaMin;

    /// <summary>
    /// The bounds are widened by tolerance on each side. Example: an areaMax.x of 100 gives xMax
    /// 105, and an areaMin.x of 0 gives xMin -5.
    /// </summary>
    public float xMax { get{ return areaMax.x + tolerance; } }
    public float zMax { get{ return areaMax.z + tolerance; } }

    public float xMin { get{ return areaMin.x - tolerance; } }
    public float zMin { get{ return areaMin.z - tolerance; } }

	// Use this for initialization
	public void Initialize ()
	{
        for(int x=0; x<gates.Length; x++)
        {
            Gate gate = gates[x];
            GameObject gob = gate.portal;

            if(gob != null)
            {
                // The pose is copied once, so moving the portal afterwards does not change the
                // gate's position.
                gate.position = gate.portal.transform.position;
                gate.eulerAngles = gate.portal.transform.eulerAngles;

                // For backward compatibility, enable the objects for those with existing data
                gob.SetActive(true);

                RouteScenePortal portal = gob.GetComponent<RouteScenePortal>();

                if(portal == null)
                {
                    portal = gob.AddComponent<RouteScenePortal>();
                }

                portal.OnHit += RouteScenePortal_OnHit;

                for (int y = 0; y < gates.Length; y++)
                {
                    gates[y].activeEulerAngles = gates[y].eulerAngles;
                }

                if (gate.id == "S-01" && GameController.Instance.gameMode == GameMode.CAREER_MODE)
                {
                    gob.SetActive(false);
                }

                if (GameController.Instance.gameMode == GameMode.FREE_MODE)
                {
                    GameObject dropPoint = GameObject.FindGameObjectWithTag("DropPoint");
                    if (dropPoint != null)
                        dropPoint.SetActive(false);
                }

                // Rebuilds the whole lookup from all gates, including those without a portal. A
                // duplicate gate id makes Dictionary.Add throw ArgumentException.
                SetDictionary();
            }
            else
            {
                Debug.Log("Gate:" + gate.id + " has no portal gameobject");
            }
        }

        if(BOGameObjectHandler.Instance != null)
        {
            BOGameObjectHandler.Instance.routeData = this;
        }
	}

    public delegate void _OnHit();
    public _OnHit OnHit;

    /// <summary>
    /// Every portal's hit is forwarded here, so listeners subscribe to this object once instead of
    /// to each portal.
    /// </summary>
    void RouteScenePortal_OnHit()
    {
        if(OnHit != null)
        {
            OnHit();
        }
    }

    private void Awake()
    {
     
    }

    private void SetDictionary()
    {
        gateLookup.Clear();

        foreach(Gate gate in gates)
        {
            gateLookup.Add(gate.id, gate);
        }
    }

    public Gate GetGate(string id)
    {
        // Throws KeyNotFoundException for an unknown id. If Initialize found no gate with a
        // portal, the lookup is empty and it throws for every id.
        return gateLookup[id];
    }

    /// <summary>
    /// The result keeps the array order. A null exceptId throws at the first Contains call.
    /// </summary>
    public List<Gate> GetGateExcept(List<string> exceptId)
    {
        List<Gate> gateExcept = new List<Gate>();
        
        foreach(Gate gate in gates)
        {
            if(!exceptId.Contains(gate.id))
            {
                gateExcept.Add(gate);
            }
        }
        
        return gateExcept;
    }

    public Gate GetNearestGate(Transform player)
    {
        // Gates 99999 units or more away are never chosen, and the result is null if no gate is
        // closer. On a tie the earlier gate is kept.
        float minDist = 99999;
        Gate _nearestGate = null;
        foreach (Gate gate in gates)
        {
            if (gate != null)
            {
                float dist = Vector3.Distance(gate.position, player.position);
                if (dist < minDist)
                {
                    minDist = dist;
                    _nearestGate = gate;
                }
            }

        }
        return _nearestGate;
    }
    
    public Gate GetEntryGate()
    {
        foreach(Gate gate in gates)
        {
            if(gate.isEntry)
            {
                return gate;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses exact string equality; the first match wins, and the result is null when nothing
    /// matches.
    /// </summary>
    public Gate GetEntryGate(string destScene)
    {
        foreach(Gate gate in gates)
        {
            if(gate.isEntryDestScene == destScene)
            {
                return gate;
            }
        }

        return null;
    }

    public Vector3 Turn180(Vector3 oldEuler, Vector3 basedOn)
    {
        // Adds 180 on each axis where basedOn is 1, then wraps once. Example: a y of 270 with
        // basedOn (0,1,0) gives 450, which wraps to 90.
        Vector3 newEuler = oldEuler + (180 * basedOn);
        newEuler.x = (newEuler.x >= 360) ? newEuler.x - 360 : newEuler.x;
        newEuler.y = (newEuler.y >= 360) ? newEuler.y - 360 : newEuler.y;
        newEuler.z = (newEuler.z >= 360) ? newEuler.z - 360 : newEuler.z;

        return newEuler;
    }
}

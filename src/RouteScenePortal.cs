/*
 * Turns a portal object into a trigger for the player bus. On a destination point it waits for the
 * bus to stop and then raises ArrivedAtStation, and deactivates itself on success. On any other
 * portal it either moves the bus forward during the first scene load or raises OnHit, which
 * RouteSceneData relays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BusSimulator.Modules;

public class RouteScenePortal : MonoBehaviour
{
    private BoxCollider coll;

    public delegate void _OnHit();
    public _OnHit OnHit;

	// Use this for initialization
	void Awake ()
	{
        // An added collider gets unit size, and every collider becomes a trigger so the bus passes
        // through and the trigger callbacks fire.
        coll = GetComponent<BoxCollider>();
        if(coll == null)
        {
            coll = gameObject.AddComponent<BoxCollider>();
            coll.size = new Vector3(1,1,1);
        }
        coll.isTrigger = true;


    }

    private EVP.VehicleController v_controller;
    private Coroutine waitCoroutine;
    private GameController _gc;

	// Use this for initialization
	void Start ()
	{
        _gc = GameController.Instance;
        v_controller = _gc.playerBus.GetComponent<EVP.VehicleController>();
    }
	
	// Update is called once per frame
	void Update ()
	{

    }

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			Debug.Log(other.gameObject, other.gameObject);

			if (gameObject.tag == "DestinationPoint")
			{
					RouteSceneController sceneController = _gc.sceneController;
					string sceneName = sceneController.CurrentScene.Name;

					// There is no wait in the source city, and isEnd is true only in the
					// destination city.
					if (sceneName != sceneController.SourceCity.Name)
					{
						waitCoroutine = StartCoroutine(WaitForParking(sceneName == sceneController.DestinationCity.Name));
					}
			}
			else
			{
				if (_gc.sceneController.IsLoading && _gc.sceneController.isFirstLoading)
				{
                    // During the first load the bus is placed 15 units along the portal's forward
                    // axis instead of raising OnHit.
                    _gc.playerBus.transform.position = gameObject.transform.position + (gameObject.transform.forward * 15);
				}
				else if(OnHit != null)
				{
					OnHit();
				}
			}
		}
	}
    
    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player" && gameObject.tag == "DestinationPoint")
        {
            // Each restart of WaitForParking stores its new coroutine in waitCoroutine, so leaving
            // the zone stops the latest one.
            if (waitCoroutine != null)
            {
                StopCoroutine(waitCoroutine);
            }
        }
    }

    IEnumerator WaitForParking(bool isEnd)
    {
        // Speed is rounded, so a speed of 0.4 counts as stopped. The bus must then stay stopped
        // for one more second, or the wait starts again.
        while (Mathf.RoundToInt(v_controller.speed) != 0)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1);

        if (Mathf.RoundToInt(v_controller.speed) != 0)
        {
            waitCoroutine = StartCoroutine(WaitForParking(isEnd));
        }
        else
        {
                EventManager.TriggerEvent(new GameplayEvent.ArrivedAtStation(isEnd, result =>
                {
                    if (result == TransactionResult.Success)
                    {
                        gameObject.SetActive(false);
                    }
                }));
        }
    }

    private void OnDrawGizmos()
	{
		// Draws 20 arrowheads stacked one unit apart in height, pointing 10 units along the
		// portal's yaw. At yaw 0 the tip is at +10 on z and the side lines start 10 units to
		// either side on x.
		for(int i = 0; i < 20; i++)
		{
			float heightInAir = 10;
			float rotation = transform.rotation.eulerAngles.y;
			float x = Mathf.Sin(rotation * Mathf.Deg2Rad);
			float z = Mathf.Cos(rotation * Mathf.Deg2Rad);
			Vector3 endPosition = new Vector3(transform.position.x + (x * heightInAir), transform.position.y + i, transform.position.z + (z * heightInAir));

			if (i % 2 == 0)
			{
				Gizmos.color = Color.blue;
			} else
			{
				Gizmos.color = Color.yellow;
			}

			Gizmos.DrawLine(transform.position, endPosition);

			Gizmos.DrawLine(new Vector3(transform.position.x + (z * 10), transform.position.y + i, transform.position.z - (x * 10)), endPosition);

			Gizmos.DrawLine(new Vector3(transform.position.x - (z * 10), transform.position.y + i, transform.position.z + (x * 10)), endPosition);
		}
	}
}

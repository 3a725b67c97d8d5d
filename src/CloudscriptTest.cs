/*
 * A debug helper that sends backend fuel and time-token calls from Inspector checkboxes. Each
 * frame, any flag that is set is cleared before its call runs, so one tick of a box sends one
 * request. Results and errors are only written to the Unity log. The fuel requests go through
 * EventManager events, while the time-token query calls TimeTokenBackend directly with
 * timeTokenId.
 */
using UnityEngine;
using PlayFab;

public class CloudscriptTest : MonoBehaviour
{
    public bool DoGetUserFuel;
    public bool DoBuyFuel;
    public bool DoResetFuel;
    public bool DoGetTimeToken;

    public string timeTokenId;
	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		if(DoGetUserFuel)
        {
            // Cleared first so that the request is not sent again next frame while the call is
            // still pending.
            DoGetUserFuel = false;
            GetUserFuel();
        }
        if(DoBuyFuel)
        {
            DoBuyFuel = false;
            BuyFuel();
        }
        if(DoResetFuel)
        {
            DoResetFuel = false;
            ResetFuel();
        }

        if(DoGetTimeToken)
        {
            DoGetTimeToken = false;
            GetTimeToken();
        }
	}

    private void GetUserFuel()
    {
        EventManager.TriggerEvent(new BackendEvent.GetUserFuel(value =>
        {
            Debug.Log("Fuel value:" + value);

        }, () =>
        {
            Debug.LogError("Error get user fuel");
        }));
    }

    private void BuyFuel()
    {
        // Fixed sample inputs for the "solar" purchase; the callback logs them beside the returned
        // money and fuel for comparison.
        float startVal = 15;
        float plusVal = 1;
        EventManager.TriggerEvent(new GameplayEvent.BuyFuel("solar", startVal, plusVal, true, result =>
        {
            Debug.Log("startVal:" + startVal);
            Debug.Log("plusVal:" + plusVal);
            Debug.Log("is success:" + result.success);
            Debug.Log("current money:" + result.currentMoney);
            Debug.Log("endVal:" + result.currentFuel);
        }, () =>
        {
            Debug.LogError("Error buy fuel");
        }));
    }

    private void ResetFuel()
    {
        EventManager.TriggerEvent(new BackendEvent.ResetUserFuel(currentFuel =>
        {
            Debug.Log("Setelah direset, bensin sekarang jadi:" + currentFuel);
        }, () =>
        {
            Debug.LogError("Error reset fuel");
        }));
    }

    private void GetTimeToken()
    {
        TimeTokenBackend.GetTimeTokenInfo(timeTokenId, data =>
        {
            Debug.Log("current value:" + data.CurrentValue);
            Debug.Log("recharge time:" + data.RechargeTime);
            Debug.Log("recharge max:" + data.RechargeMax);
            Debug.Log("seconds to recharge:" + data.SecondsToRecharge);
            Debug.Log("error:" + data.Error);
        }, error =>
        {
            // The error argument is ignored, and only a generic message is logged.
            Debug.LogError("Error");
        });
    }
}

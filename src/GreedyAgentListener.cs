using UnityEngine;
using GreedyGame.Commons;
using GreedyGame.Runtime;


/// <summary>
/// Receives SDK callbacks. Only onAvailable changes game state.
/// </summary>
public class GreedyAgentListener : IAgentListener {
    //This method is called when GreedyGameAgent is initialized, loaded and ready for use
    //You can use this callback to give your use a meaningful visual feedback that the ads are available
    public void onAvailable (string campaignId)
    {
        Debug.Log("Greedy - on available callback");


        // SetupGreedyOnMain reads this flag together with isNativeUnitApplied.
        GameController.Instance.greedyManager.isGreedyAdsAvailable = true;
    }
    public void onError (string message)
    {

    } 
    //This method will be called when the 5 units are already loaded for native ads (or similiarly for only floating units). 
    //You needn't use this callback, Greedy SDK takes care of this internally. Should you need to modify the container's dimensions or position, 
    //this is the callback which you must use exclusively for that purpose.
    public void onFound()
    {
        // Only logs; the container is not resized or moved here.
        Debug.Log("greedy game Found!");
    }

    public void onProceed()
    {

    }
    public void onProgress(int progress)
    {

    }
    //This method is called when there are no campaigns available for your campaign 
    //(should you have submitted one). You needn't use this callback.
    public void onUnavailable()
    {
        Debug.Log("Greedy - on UnAvailable callback");
    }
}

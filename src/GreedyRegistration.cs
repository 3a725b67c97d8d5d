/*
 * Registers a billboard's admob board with the GreedyGame SDK and reports the result as a gameplay
 * event keyed by unit id. Awake takes the board and its renderer, Start registers, and OnDestroy
 * unregisters.
 */
using UnityEngine;
using GreedyGame.Runtime;

public class GreedyRegistration : MonoBehaviour
{
    public string unitId;
    public Texture defaultTexture;
    public int materialIndex;

    Renderer render;
    GameObject target;
    void Awake()
    {
        target = GetComponent<GreedyObject>().admobBoard;
        render = target.GetComponent<MeshRenderer>();

    }
    void Start()
    {
        GreedyGameAgent.Instance.registerGameObject(target, (Texture2D)defaultTexture, unitId, (unitID, brandedTexture) => {
            if (brandedTexture != null && brandedTexture != defaultTexture)
            {
                // Writes to the shared material, so every renderer using that material shows the
                // same texture. The event is raised after the texture is set, so listeners read
                // the new texture.
                render.sharedMaterials[materialIndex].SetTexture("_MainTex", brandedTexture);
                EventManager.TriggerEvent<GameplayEvent.AdsObjectAvailable>(new GameplayEvent.AdsObjectAvailable(unitId));
            }
            else
            {
                //Use the Dummy Placeholder Creative instead
                render.sharedMaterials[materialIndex].SetTexture("_MainTex", defaultTexture);
                EventManager.TriggerEvent<GameplayEvent.AdsObjectUnavailable>(new GameplayEvent.AdsObjectUnavailable(unitId));
            }
        });
    }

    private void OnDestroy()
    {
        GreedyGameAgent.Instance.unregisterGameObject(target); //unregister the gameobject from greedygame sdk
    }
}

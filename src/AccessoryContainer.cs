/*
 * Keeps at most one spawned accessory prefab as a child of this object, remembers the one removed
 * before it, and caches its TextMeshPro and its renderers tagged "AccessoryObject" so callers can
 * change text and colour. SpawnAccessory does nothing when the id is already shown; otherwise it
 * destroys the current accessory, spawns the new one and fires onAccessorySpawned. SetColor stores
 * the colour it applies, and the colour window reads that stored value as the current colour.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AccessoryContainer : MonoBehaviour
{
    public enum Tier{
        Root,
        Level
    }

    private Accessory spawnedAccessory;
    private Accessory previousAccessory;

    public Tier tier;
    public string parentType;
    public string typeIndex;
    public int instance;
    public string ID;
    public string parentAccID;
    public AccessoryContainer parentContainer;

    public GameObject spawnedAccessoryObject;
    public TextMeshPro spawnedAccessoryTextMesh;
    public List<Renderer> spawnedAccessoryRenderers;
    public System.Action onAccessorySpawned = null;

    public Color spawnAccessoryMaterialColor = new Color(1f,1f,1f);
    
    public Accessory SpawnedAccessory
    {
        get
        {
            return spawnedAccessory;
        }
    }

    public Accessory PreviousAccessory
    {
        get
        {
            return previousAccessory;
        }
    }

    public void SpawnAccessory(Accessory accessory)
    {
        if(spawnedAccessory != null)
        {
            // A matching id means this accessory is already shown, so nothing is rebuilt and the
            // callback does not fire.
            if (accessory.id == spawnedAccessory.id)
            {
                return;
            }
            else
            {
                // DestroyAccessory sets spawnedAccessory to null, so the recursive call goes
                // straight to the spawn path below.
                DestroyAccessory(spawnedAccessory);
                SpawnAccessory(accessory);
                return;
            }
        }

        spawnedAccessory = accessory;

        spawnedAccessoryObject = Instantiate(accessory.prefab, transform, false);

        spawnedAccessoryTextMesh = spawnedAccessoryObject.GetComponentInChildren<TextMeshPro>();

        RegisterRenderers();

        if(onAccessorySpawned != null)
        {
            onAccessorySpawned.Invoke();
        }
    }

    private void RegisterRenderers()
    {
        // A non-empty list is cleared and reused; a null or empty list is replaced with a new one.
        if(spawnedAccessoryRenderers != null && spawnedAccessoryRenderers.Count > 0)
        {
            spawnedAccessoryRenderers.Clear();
        }
        else
        {
            spawnedAccessoryRenderers = new List<Renderer>();
        }


        var transforms = spawnedAccessoryObject.GetComponentsInChildren<Transform>();

        foreach(var t in transforms)
        {
            if(t.tag == "AccessoryObject")
            {
                var renderer = t.GetComponent<Renderer>();
                spawnedAccessoryRenderers.Add(renderer);
            }
        }
    }

    public void DestroyAccessory(Accessory accessory)
    {
        // Only the accessory currently spawned here can be destroyed; any other argument is
        // ignored.
        if (accessory != spawnedAccessory || spawnedAccessory == null) return;

        Destroy(spawnedAccessoryObject);
        previousAccessory = spawnedAccessory;
        spawnedAccessory = null;
        spawnedAccessoryObject = null;
        // With the list null, SetColor returns early until the next spawn registers renderers
        // again.
        spawnedAccessoryRenderers = null;
    }

    public void GenerateID()
    {
        string result = string.Empty;

        // The conditional picks either "R" or "L" + parentType, so Root IDs omit parentType: Root
        // with typeIndex "2" and instance 1 gives "RT2I1"; Level with parentType "A" gives
        // "LAT2I1".
        result = tier == Tier.Root ? "R" : "L" + parentType;
        result += "T" + typeIndex;

        result += "I" + instance;

        ID = result;
    }

    public void SetText(string text, Color color)
    {
        // Needs a spawned accessory whose prefab has a TextMeshPro child.
        spawnedAccessoryTextMesh.text = text; 
        spawnedAccessoryTextMesh.color = color; 
    }

    public void SetColor(Color color)
    {
        if(spawnedAccessoryRenderers == null) return;
        spawnAccessoryMaterialColor = color;
        for (int i = 0; i < spawnedAccessoryRenderers.Count; i++)
        {
            spawnedAccessoryRenderers[i].material.SetColor("_Color", color);
        }
    }
}

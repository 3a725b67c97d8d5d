/*
 * Turns the sprite renderer on one frame after Start through a coroutine, falling back to the
 * renderer on this object. It never turns the renderer off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PinRenderDelay : MonoBehaviour
{
    [SerializeField]private SpriteRenderer spriteRenderer;

    void Start()
    {
        if(spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        StartCoroutine(EnableRenderer());
    }

    IEnumerator EnableRenderer()
    {
        yield return null;

        spriteRenderer.enabled = true;
    }
}

/*
 * Shows a toast that counts its timer down each frame from the moment it is enabled and destroys
 * its own GameObject once the timer falls below zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToastBar : MonoBehaviour
{
    public Image background { get; set; }
    public Text message;
    public float timer;
    private bool startTimer;

    private void Awake()
    {
        background = GetComponent<Image>();
    }

    private void OnEnable()
    {
        startTimer = true;
    }

    private void Update()
    {
        if (startTimer)
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                startTimer = false;
                Destroy(gameObject);
            }
        }
    }
}

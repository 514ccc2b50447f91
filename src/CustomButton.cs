using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button that raises Clicked when tapped, and can wobble its rotation for attention.
/// </summary>
public class CustomButton : MonoBehaviour, IPointerClickHandler
{
    public event Action Clicked;

    const float WobbleTime = 0.5f;
    const float WobbleDegrees = 20f;
    const float WobbleSpeed = 40f;

    float wobbleAmount;
    float wobbleTimer;

    public Image Image
    {
        get { return GetComponent<Image>(); }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Clicked != null)
        {
            Clicked();
        }
    }

    /// <summary>
    /// A short rotation wobble of the given size that dies away.
    /// </summary>
    public void RotWobble(float amount)
    {
        wobbleAmount = amount;
        wobbleTimer = 0f;
    }

    void Update()
    {
        if (wobbleAmount <= 0f) return;

        wobbleTimer += Time.deltaTime;
        float fade = 1f - wobbleTimer / WobbleTime;
        Vector3 rot = transform.localEulerAngles;
        if (fade <= 0f)
        {
            wobbleAmount = 0f;
            rot.z = 0f;
        }
        else
        {
            rot.z = Mathf.Sin(wobbleTimer * WobbleSpeed) * WobbleDegrees * wobbleAmount * fade;
        }
        transform.localEulerAngles = rot;
    }
}

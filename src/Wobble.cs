using UnityEngine;

/// <summary>
/// While enabled, the object's scale pulses gently; turning it off puts the scale back.
/// </summary>
public class Wobble : MonoBehaviour
{
    public bool WobbleEnabled = true;
    const float Amount = 0.08f;
    const float Speed = 5f;

    Vector3 originalScale;
    float timer;

    void Awake()
    {
        originalScale = transform.localScale;
    }

    void Update()
    {
        if (WobbleEnabled)
        {
            timer += Time.deltaTime;
            transform.localScale = originalScale * (1f + Mathf.Sin(timer * Speed) * Amount);
        }
        else
        {
            timer = 0f;
            transform.localScale = originalScale;
        }
    }
}

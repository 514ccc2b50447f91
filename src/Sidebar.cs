using UnityEngine;

/// <summary>
/// The side panel; its object is active while it is open.
/// </summary>
public class Sidebar : MonoBehaviour
{
    public bool IsOpen
    {
        get { return gameObject.activeSelf; }
    }

    public void ToggleOpen()
    {
        gameObject.SetActive(!IsOpen);
    }
}

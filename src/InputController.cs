using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The touches still down, or the mouse where there are none. ClearInputs makes the inputs that are down now
/// count as none until they are lifted, so the touch that pressed a button does not act on the
/// canvas.
/// </summary>
public class InputController : MonoBehaviour
{
    public static InputController instance;

    HashSet<int> clearedFingers = new HashSet<int>();
    bool mouseCleared;

    void Awake()
    {
        instance = this;
    }

    public void ClearInputs()
    {
        foreach (Touch touch in Input.touches)
        {
            clearedFingers.Add(touch.fingerId);
        }
        mouseCleared = Input.GetMouseButton(0);
    }

    static bool IsDown(Touch touch)
    {
        return touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
    }

    List<Touch> GetTouches()
    {
        var result = new List<Touch>();
        foreach (Touch touch in Input.touches)
        {
            if (IsDown(touch) && !clearedFingers.Contains(touch.fingerId))
            {
                result.Add(touch);
            }
        }
        return result;
    }

    void Update()
    {
        // A cleared finger counts again once it has been lifted.
        clearedFingers.RemoveWhere(id => !System.Array.Exists(Input.touches, t => t.fingerId == id && IsDown(t)));
        if (!Input.GetMouseButton(0))
        {
            mouseCleared = false;
        }
    }

    public int GetInputCount()
    {
        if (Input.touchCount > 0)
        {
            return GetTouches().Count;
        }
        return Input.GetMouseButton(0) && !mouseCleared ? 1 : 0;
    }

    public bool GetInputBegan(int index)
    {
        if (Input.touchCount > 0)
        {
            return GetTouches()[index].phase == TouchPhase.Began;
        }
        return Input.GetMouseButtonDown(0) && !mouseCleared;
    }

    public Vector2 GetPosition(int index)
    {
        if (Input.touchCount > 0)
        {
            return GetTouches()[index].position;
        }
        return Input.mousePosition;
    }

    public Vector2 GetDeltaPosition(int index)
    {
        if (Input.touchCount > 0)
        {
            return GetTouches()[index].deltaPosition;
        }
        return Vector2.zero;
    }
}

/*
 * Coroutine that waits the given seconds of scaled game time, then invokes the callback.
 */
using System;
using System.Collections;
using UnityEngine;

public static class UnityHelper
{
    public static IEnumerator CallbackAfter(Action callback, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        callback();
    }
}

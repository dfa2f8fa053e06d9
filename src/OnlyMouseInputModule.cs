/*
 * Handles mouse events only, with no touch, focus check or navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnlyMouseInputModule : StandaloneInputModule
{
    public override void Process()
    {
        ProcessMouseEvent();
    }
}

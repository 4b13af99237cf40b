/*
 * Declares a serializable, parameterless UnityEvent type that the Inspector can show and wire up.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    [Serializable]
    public class OnTabChanged : UnityEvent {}
}

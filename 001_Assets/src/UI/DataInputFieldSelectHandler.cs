/*
 * Forwards the UI select event to SelectionCallback with this object's Selectable, which
 * RequireComponent keeps present.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class DataInputFieldSelectHandler : MonoBehaviour, ISelectHandler
{
    public Action<Selectable> SelectionCallback;

    public void OnSelect(BaseEventData eventData)
    {
        this.SelectionCallback?.Invoke(GetComponent<Selectable>());
    }


}

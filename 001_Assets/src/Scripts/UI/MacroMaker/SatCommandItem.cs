/*
 * Declares SatCommandItem as an empty plain C# class, not a MonoBehaviour.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using EVRAFEN;

public class SatCommandItem
{
}

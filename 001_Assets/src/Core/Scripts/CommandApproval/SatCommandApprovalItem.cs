/*
 * Declares an empty component type that adds no behaviour of its own.
 */
using UnityEngine;

public class SatCommandApprovalItem : MonoBehaviour
{
}

/*
 * Declares only inspector-assigned references for a satellite macro icon and defines no behaviour.
 * They cover UI parts such as the ring images, marker, badge, info panel and search list, a prefab
 * for info entries, and sprites for issued and provisional states.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SatMacroIcon : MonoBehaviour
{
    [Header("Internal Objects")]
    [SerializeField] private GameObject uiHolder;
    [SerializeField] private Transform ListMover;
    [SerializeField] private GameObject RingIcon;
    [SerializeField] private List<Image> ringImages;
    [SerializeField] private GameObject MarkerActive;
    [SerializeField] private Button SatMacroButton;
    [SerializeField] private GameObject InfoPanel;
    [SerializeField] private Transform InfoPanelContent;
    [SerializeField] private GameObject Badge;
    [SerializeField] private Text MacrosContainedWithinCount;
    [SerializeField] private SatMacroSearchList SearchList;

    [Header("Prefab")]
    [SerializeField] private GameObject SatMacroIconInfoPrefab;

    [Header("Sprites")]
    [SerializeField] private Sprite IssuedSprite;
    [SerializeField] private Sprite ProvisionalSprite;
}

/*
 * Fills the satellite details tab from a Satellite. Awake initialises one CollapsibleHeader per
 * child of HeaderContainer. UpdateTab shows either the situational or the ephemeris section
 * depending on the propagation type, then refreshes the Keplerian section. Headers are addressed
 * by the InfoCategories constants, so the container's children must be ordered situational,
 * ephemeris, Keplerian.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SatInfo
{
    /// <summary>
    /// This class shows situational or ephemeris details depending on the propagation mode, along with the keplerian elements.
    /// </summary>
    public class SatelliteParametersTab : MonoBehaviour
    {
        /// <summary>
        /// Indices into headers, matching the child order in HeaderContainer.
        /// </summary>
        public struct InfoCategories
        {
            public const int SituationalDetails = 0;
            public const int EphemerisDetails = 1;
            public const int KeplerianElements = 2;
        }

        [SerializeField]
        private RectTransform HeaderContainer;
        private readonly List<CollapsibleHeader> headers = new List<CollapsibleHeader>();

        private void Awake()
        {
            for (int i = 0; i < HeaderContainer.childCount; i++)
            {
                headers.Add(HeaderContainer.GetChild(i).GetComponent<CollapsibleHeader>());
                headers[i].Initialize();
            }
        }

        public void SetButtons(Satellite focusedSat)
        {
        }

        /// <summary>
        /// Opens the listed headers only; the others keep their current state. For example,
        /// SetView(0, 2) opens the situational and Keplerian sections.
        /// </summary>
        public void SetView(params int[] headersToOpen)
        {
            for (int i = 0; i < headersToOpen.Length; i++)
            {
                headers[headersToOpen[i]].ToggleDropDown(true);
            }
        }

        public void UpdateTab(Satellite focusedSat)
        {
            // TLE propagation uses the situational section and any other type uses the ephemeris
            // section; the section not in use is hidden.
            if (focusedSat.PropagationType == Satellite.Propagation.TLE)
            {
                headers[InfoCategories.SituationalDetails].gameObject.SetActive(true);
                headers[InfoCategories.EphemerisDetails].gameObject.SetActive(false);
                headers[InfoCategories.SituationalDetails].UpdateContent(focusedSat.GetSituationalDetails());
            }
            else
            {
                headers[InfoCategories.SituationalDetails].gameObject.SetActive(false);
                headers[InfoCategories.EphemerisDetails].gameObject.SetActive(true);
                headers[InfoCategories.EphemerisDetails].UpdateContent(focusedSat.GetEphemerisDetails());
            }

            headers[InfoCategories.KeplerianElements].UpdateContent(focusedSat.GetKeplerianElements());
        }
    }
}

/*
 * Tracks one selected satellite against every other satellite in the scene, using physics casts to
 * decide line of sight, Sun occlusion and which satellites are heading toward which. ToggleScan
 * stores the camera's target and the list of all other satellites in static fields that SetIcons
 * and CalculateCommLinks then read, so it has to run before either of them. CalculateCommLinks
 * keeps the comms scroll entries, the selected satellite's CommLink list and the drawn lines in
 * step. It also fills the LOS scroll from the bogie id lists that the static findBogeys writes
 * onto each satellite. Turning the scan off, or calling stopTargetting, recolours the icons white
 * and removes every comm link.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class SatTargetting : MonoBehaviour
{
    public GameObject commsLinkScroll;
    public GameObject LOSScroll;
    public GameObject conjunctionScroll;
    public SatelliteManager satManager;
    public GameObject scrollText;
    /// <summary>
    /// Scroll entries in the comms window, keyed by the target satellite's instance id, so each
    /// target has at most one entry.
    /// </summary>
    readonly Dictionary<int, GameObject> satsInCommsWindow = new();
    /// <summary>
    /// LOS scroll entries keyed by the instance id of the satellite being approached, not the one
    /// approaching it.
    /// </summary>
    readonly Dictionary<int, GameObject> satsInLOSWindow = new();

    static Satellite selectedSat;

    /// <summary>
    /// Rebuilt on each ToggleScan call. Satellites are left out by Name, so any satellite sharing
    /// the selected one's name is dropped too.
    /// </summary>
    static List<Satellite> listOfUnselectedSats = new List<Satellite>();

    private bool runCalcs = false;

    private void Start()
    {
        Alert.clearLogFile();
    }






    // Update is called once per frame
    void Update()
    {
        if (runCalcs)
        {
            if (selectedSat != null)
            {
            }

        }

    }

    /// <summary>
    /// Toggles the scan state. When the scan turns off, links are removed from the end of the list
    /// backward because DisableComLink removes each link from selectedSat.commLinks while the loop
    /// is running.
    /// </summary>
    public void ToggleScan()
    {
        selectedSat = CameraControl.SatTarget;
        listOfUnselectedSats = satManager.Satellites.Where(satProp => !satProp.Name.Equals(selectedSat.Name)).ToList();



        runCalcs = !runCalcs;
        if (runCalcs)
        {


            selectedSat.targettingEnabled = true;
        }
        else
        {

            selectedSat.targettingEnabled = false;
            ResetIcons();

            for (int i = selectedSat.commLinks.Count - 1; i >= 0; i--)
            {
                CommLink disable = selectedSat.commLinks[i];
                DisableComLink(disable);
            }
        }


    }
    /// <summary>
    /// Does nothing until ToggleScan has picked a satellite. Unlike ToggleScan, it leaves
    /// targettingEnabled unchanged.
    /// </summary>
    public void stopTargetting()
    {
        if (selectedSat == null)
        {
            return;
        }
        

        ResetIcons();

        for (int i = selectedSat.commLinks.Count - 1; i >= 0; i--)
        {
            CommLink disable = selectedSat.commLinks[i];
            DisableComLink(disable);
        }

        
        runCalcs = false;
    }


    void ResetIcons()
    {
        for(int i = 0; i < listOfUnselectedSats.Count; i++)
        {
           
            listOfUnselectedSats[i].UpdateIconColor(Color.white);

        }
    }
    /// <summary>
    /// Recolours each other satellite's icon: grey when the Sun is in the way, otherwise by
    /// category relative to the selected satellite.
    /// </summary>
    void SetIcons()
    {
        for(int j = 0; j < listOfUnselectedSats.Count; j++)
        {
            Color target = new Color(1f, 1f, 1f);
            Satellite targetSat = listOfUnselectedSats[j];
            if (solarEclipse(selectedSat.transform.position, targetSat.transform.position)){
                // The Occlusion flag makes the alert fire only when the state changes. Code 4 is
                // raised on entering occlusion and code 5 on leaving it, so there is no repeat on
                // every call.
                if (!targetSat.Sensors[Sensor.Defaults.SpaceComms].Occlusion)
                {
                    targetSat.Sensors[Sensor.Defaults.SpaceComms].Occlusion = true;
                    
                    new Alert(0, 4, new Alert.Payload(selectedSat.name, targetSat.name, targetSat.name + " is occluding " + selectedSat.name, selectedSat.Orbit.EpochTime), 1);
                }
                target = Color.grey;
            } else
            {
                if (targetSat.Sensors[Sensor.Defaults.SpaceComms].Occlusion)
                {
                    targetSat.Sensors[Sensor.Defaults.SpaceComms].Occlusion = false;
                    new Alert(0, 5, new Alert.Payload(selectedSat.name, targetSat.name, targetSat.name + " no longer occludes " + selectedSat.name, selectedSat.Orbit.EpochTime), 1);
                }
                // Same-category is checked first, so a NEUTRAL target beside a NEUTRAL selection
                // gets the FRIEND colour.
                if (selectedSat.Category == targetSat.Category)
                {
                    target = Category.getColor(Categories.FRIEND);
                }
                else if (targetSat.Category == Categories.NEUTRAL)
                {
                    target = Category.getColor(Categories.NEUTRAL);
                }
                else if (targetSat.Category == Categories.UNKNOWN)
                {
                    target = Category.getColor(Categories.UNKNOWN);
                }

                else
                {
                    target = Category.getColor(Categories.FOE);
                }
            }
            targetSat.UpdateIconColor(target);


            
        }
    }
    /// <summary>
    /// Line of sight is taken as true when the first collider hit on the ray from the selected
    /// satellite is the target's own GameObject, matched by name.
    /// </summary>
    void CalculateCommLinks()
    {
        
        for (int i = 0; i < listOfUnselectedSats.Count; i++)
        {
            Satellite targetSat = listOfUnselectedSats[i];
            Vector3 origin = selectedSat.transform.position;
            Vector3 target = targetSat.transform.position;
            Vector3 direction = Vector3.zero;
            direction = target - origin;
            Ray ray = new Ray(origin, direction);
            RaycastHit hit;
            // If the ray hits nothing, the entry and the link for this target are left as they
            // were.
            if (Physics.Raycast(origin, direction, out hit))
            {
                
                if (hit.collider.gameObject.name == targetSat.name)
                {
                    // Example: a magnitude of 1234567.4 rounds to 1234567, then becomes 1234.567
                    // km and is shown as "1,234.57Km" under the n2 format, with separators set by
                    // the current culture.
                    double distanceInKm = GetDistanceM(selectedSat, targetSat) / 1000;

                    if (!satsInCommsWindow.ContainsKey(targetSat.GetInstanceID()))
                    {
                        GameObject comms = ManipulateWindows.AddToScroll(commsLinkScroll, scrollText, targetSat.name + " (" + string.Format("{0:n2}", distanceInKm) + "Km)");
                        satsInCommsWindow.Add(targetSat.GetInstanceID(), comms);
                    }
                    else
                    {
                        satsInCommsWindow[targetSat.GetInstanceID()].GetComponent<Toggle>().GetComponentInChildren<Text>().text = targetSat.name + " (" + string.Format("{0:n2}", distanceInKm) + "Km)";
                    }
                    // Need to create new comm link if one doesn't already exist
                    if (selectedSat.commLinks.Find(x => x.getTarget().Equals(targetSat)) == null)
                    {
                        
                        selectedSat.commLinks.Add(new CommLink(selectedSat, targetSat));
                    }


                    

                    // The entry's Toggle decides whether the line is drawn. When it is off, the
                    // link and its line go away but the scroll entry stays.
                    if (satsInCommsWindow[targetSat.GetInstanceID()].GetComponent<Toggle>().isOn)
                    {
                        CommLink update = selectedSat.commLinks.Find(x => x.getTarget().Equals(targetSat));
                      
                        if (update != null)
                        {
                            update.updateLinePosition(selectedSat.transform.position, targetSat.transform.position);
                        }


                    }
                    else
                        {
                        CommLink disable = selectedSat.commLinks.Find(x => x.getTarget().Equals(targetSat));
                        if (disable != null)
                        {
                            Destroy(disable.getLine());
                            selectedSat.commLinks.Remove(disable);
                        }
                     }
                }
                else
                {
                    // Something else blocks the view. DisableComLink returns at once when no link
                    // exists, and otherwise removes the scroll entry as well.
                    CommLink disable = selectedSat.commLinks.Find(x => x.getTarget().Equals(targetSat));
                    DisableComLink(disable);

                }
            }




        }

        // Void checking with los


        for (int i = 0; i < satManager.Satellites.Count; i++)
        {
            Satellite sat = satManager.Satellites[i];

            // Only satellites on the selected planet get LOS entries.
            if (sat.IsOnSelectedPlanet)
            {
                for (int j = 0; j < sat.listOfBogieIds.Count; j++)
                {
                    print("Should not be using object.find, need an alternative");
                    Satellite bogey = satManager.Satellites.Find(x=>x.GetInstanceID() == sat.listOfBogieIds[j]);
                    // The entry is created once per approached satellite, so its text names only
                    // the first bogey seen while no entry existed.
                    if (!satsInLOSWindow.ContainsKey(sat.GetInstanceID()))
                    {
                        GameObject los = ManipulateWindows.AddToScroll(LOSScroll, scrollText, bogey.name + " --> (" + sat.name + ")");
                        satsInLOSWindow.Add(sat.GetInstanceID(), los);
                    }



                }
                // The entry is removed only after findBogeys has cleared every bogie id for this
                // satellite.
                if (satsInLOSWindow.ContainsKey(sat.GetInstanceID()) && sat.listOfBogieIds.Count == 0) 
                { 
                    Destroy(satsInLOSWindow[sat.GetInstanceID()]);
                    satsInLOSWindow.Remove(sat.GetInstanceID());
                }
               
            }
        }
    }

    /// <summary>
    /// The Sun is assumed to sit at the world origin. Returns true when a sphere of radius 20,
    /// swept from the selected satellite toward the target, touches a collider named "Sun". The
    /// sweep has no length limit, so a Sun beyond the target also counts.
    /// </summary>
    public static bool solarEclipse(Vector3 selectedSatPos, Vector3 targetSatPos)
    {
        
        Vector3 sunPos = Vector3.zero;
        Ray ray = new Ray(selectedSatPos, targetSatPos - selectedSatPos);
        // The sweep toward the target runs only if a ray toward the origin hits the "Sun"
        // collider.
        RaycastHit[] sunHits = Physics.RaycastAll(selectedSatPos, sunPos - selectedSatPos);
       
        for(int s = 0; s <  sunHits.Length; s++)
        {
            
            if (sunHits[s].collider.gameObject.name == "Sun")
            {
                
                RaycastHit[] hits = Physics.SphereCastAll(ray, 20f);
                
                for(int i = 0; i < hits.Length; i++)
                {
                    
                    if (hits[i].collider.gameObject.name == "Sun")
                    {

                        return true;
                    }
                }
            }
        }
        
            

        return false;


    }

    /// <summary>
    /// Casts along aSat's velocity. The first other satellite found among the hits gets aSat's id
    /// added to its bogie list, and the method returns early. If no other satellite is hit, aSat's
    /// id is cleared from every list.
    /// </summary>
    public static void findBogeys(List<Satellite> _listOfAllSats, Satellite aSat)
    {
       if ( _listOfAllSats.Count == 0)
        {
            return;
        }

        // Because sunPos is the negated velocity, the ray direction -sunPos is simply
        // UnityVelocity / 15.
        Vector3 nextFuturePos = aSat.UnityVelocity / 15f;
        Vector3 sunPos = Vector3.zero - nextFuturePos;
        Ray ray = new Ray(aSat.transform.position, -sunPos);
        List<int> notInLOSVictims = new List<int>();
        for(int i = 0; i < _listOfAllSats.Count; i++)
        {
            notInLOSVictims.Add(_listOfAllSats[i].GetInstanceID());
        }
       
        RaycastHit[] listOfHits = Physics.SphereCastAll(ray, 0.005f);
        
        for (int i = 0; i < listOfHits.Length; i++)
        {
            // Hits are matched to satellites by transform name, and aSat's own collider is
            // skipped.
            Satellite hitSat = _listOfAllSats.Find(x => x.name == listOfHits[i].transform.name);
            if (hitSat != null && aSat.name != hitSat.name)
            {
              
                    notInLOSVictims.Remove(aSat.GetInstanceID());
                    // Alert code 2 is raised only when the id is newly added, so an approach that
                    // persists does not repeat the alert.
                    if (!hitSat.listOfBogieIds.Contains(aSat.GetInstanceID()))
                    {
                    
                        
                        hitSat.listOfBogieIds.Add(aSat.GetInstanceID());
                    
                    new Alert(0, 2, new Alert.Payload(aSat.name, hitSat.name, aSat.name + " is targetting " + hitSat.name, aSat.Orbit.EpochTime), 1);

                }
                return;
            }
               
            
        }
       
        // Reached only when no other satellite was hit. Alert code 3 is raised once for each list
        // that held aSat's id.
        for(int k = 0; k < _listOfAllSats.Count; k++)
        {
            Satellite checkForVictims = _listOfAllSats[k];
            if (checkForVictims != aSat)
            {
               
                if (checkForVictims.listOfBogieIds.Contains(aSat.GetInstanceID()))
                {
                   
                    checkForVictims.listOfBogieIds.Remove(aSat.GetInstanceID());
                    new Alert(0, 3, new Alert.Payload(aSat.name, checkForVictims.name, aSat.name + " is no longer targetting " + checkForVictims.name, aSat.Orbit.EpochTime), 1);
                }
            }
        }

       
      

    }

    /// <summary>
    /// A null link is ignored. Otherwise the indexer requires that a comms scroll entry already
    /// exists for the link's target.
    /// </summary>
    void DisableComLink(CommLink theLink)
    {
       
       if (theLink == null)
        {
            return;
        }
        
        Destroy(satsInCommsWindow[theLink.getTarget().GetInstanceID()]);
        satsInCommsWindow.Remove(theLink.getTarget().GetInstanceID());
        Destroy(theLink.getLine());
        selectedSat.commLinks.Remove(theLink);
    }

    /// <summary>
    /// Rounds the ECI separation to whole units. CalculateCommLinks divides the result by 1000 to
    /// show kilometres.
    /// </summary>
    public double GetDistanceM(Satellite sat1, Satellite sat2)
    {
       return System.Math.Round((sat1.EciPosition - sat2.EciPosition).magnitude, 0);
    }

}

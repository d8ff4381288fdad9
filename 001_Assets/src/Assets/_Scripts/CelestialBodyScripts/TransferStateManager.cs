/*
 * Keeps a time-sorted list of transfer states for one satellite, each pairing a TLE's two lines
 * with a start timestamp and Hohmann transfer data. Insert methods keep the list ordered by
 * timestamp, and GetState picks the latest state starting at or before a given time.
 * CheckStateChange looks up the state active at the current Julian time and calls the satellite's
 * OnTransferStateChange only when that state differs from the one last reported.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Zeptomoby.OrbitTools;

public class TransferStateManager
{
    public TransferStateManager(Satellite Sat)
    {
        this.Sat = Sat;
    }



    /// <summary>
    /// Last state reported to Sat; null until CheckStateChange first finds an active state.
    /// </summary>
    private TransferState currentState = null;

    private Satellite Sat;
    private List<TransferState> states = new List<TransferState>();



    public class TransferState
    {
        public string tle_line1, tle_line2;
        public DateTime timestamp;
        public Hohmann.TransferData transfer;

        public TransferState(Tle tle, DateTime timestamp, Hohmann.TransferData transfer)
        {
            tle_line1 = tle.Line1;
            tle_line2 = tle.Line2;
            this.timestamp = timestamp;
            this.transfer = transfer;
        }
        /// <summary>
        /// Json.NET uses this constructor when deserializing, matching parameters to the field
        /// names.
        /// </summary>
        [Newtonsoft.Json.JsonConstructorAttribute]
        public TransferState(string tle_line1, string tle_line2, DateTime timestamp, Hohmann.TransferData transfer)
        {
            this.tle_line1 = tle_line1;
            this.tle_line2 = tle_line2;
            this.timestamp = timestamp;
            this.transfer = transfer;
        }

        /// <summary>
        /// This is an overload, not an override of object.Equals, so List.Remove in DeleteState
        /// still matches by reference.
        /// </summary>
        public bool Equals(TransferState y)
        {
            if (y == null)
            {
                return false;
            }
            if (this == y)
            {
                return true;
            }
            if (GetType() != y.GetType())
            {
                return false;
            }

            return (Equals(tle_line1, y.tle_line1) &&
                    Equals(tle_line2, y.tle_line2) &&
                    timestamp.Equals(y.timestamp) &&
                    Equals(transfer, y.transfer));
        }
    }



    public TransferState GetState( DateTime time )
    {
        //Retrieves the orbital state that is active for this time
        //Returns null if there are no transfers (shouldnt happen for Sats)

        TransferState chosenState = null;
        // Because the list is sorted, the last match wins: with timestamps 10, 20, 30 and time 25
        // the result is 20, and with time 5 it is null.
        for ( int i = 0; i < states.Count; i++ )
        {
            if (states[i].timestamp <= time) {
                chosenState = states[i];
            }
        }
        return chosenState;
    }


    public void InsertState( TransferState state, bool checkStateChange = false )
    {
        for ( int i = 0; i < states.Count; i ++ )
        {
            // A new state goes before the first one with an equal or later timestamp, so for equal
            // timestamps GetState keeps returning the earlier-inserted state.
            if (states[i].timestamp >= state.timestamp) {
                states.Insert(i, state);
                if (checkStateChange) {
                    CheckStateChange();
                }
                return;
            }
        }
        states.Add(state);

        if (checkStateChange) {
            CheckStateChange();
        }
    }

    public void InsertStates(params TransferState[] states)
    {
        for ( int i = 0; i < states.Length; i ++ )
        {
            // This overload always checks for a state change once at the end, unlike the
            // IEnumerable one.
            InsertState(states[i]);
        }
        CheckStateChange();
    }

    public void InsertStates(IEnumerable<TransferState> states, bool checkStateChange = false)
    {
        foreach ( TransferState state in states )
        {
            InsertState(state);
        }
        if (checkStateChange) {
            CheckStateChange();
        }
    }

    public bool DeleteState( TransferState state, bool checkStateChange = false )
    {
        bool deleted = states.Remove(state);
        if (checkStateChange) {
            CheckStateChange();
        }
        return deleted;
    }

    public void DeleteStates( IEnumerable<TransferState> states, bool checkStateChange = false )
    {
        foreach (TransferState state in states)
        {
            DeleteState(state);
        }
        if (checkStateChange) {
            CheckStateChange();
        }
    }

    public void CheckStateChange()
    {
        TransferState newState = GetState(JulianDate.Instance.TimeNow());
        // This is a reference comparison, so an equal but separate instance still counts as a
        // change.
        if (newState != currentState) {
            currentState = newState;
            Sat.OnTransferStateChange(currentState);
        }
    }





}

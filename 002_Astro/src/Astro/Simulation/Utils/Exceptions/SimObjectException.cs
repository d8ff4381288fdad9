/*
 * Message-only exception thrown when simulation object parent or child rules are broken.
 */
using System;
using System.Security.Permissions;

namespace Astro.Simulation.Utils.Exceptions
{
    public class SimObjectException : Exception
    {
        public SimObjectException(string message) : base(message)
        {

        }
    }
}

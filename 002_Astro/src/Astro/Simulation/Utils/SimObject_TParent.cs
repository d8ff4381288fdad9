/*
 * Narrows Parent to TParent: reads cast the base parent, giving null if it is not a TParent, and
 * writes go through the base setter.
 */
using Astro.Simulation.Utils.Exceptions;
using Newtonsoft.Json;
using System;

namespace Astro.Simulation.Utils
{
    [Serializable]
    public abstract class SimObject<TParent> : SimObject where TParent : SimObject
    {
        protected SimObject() : base()
        {
        }

        #region Public Properties

        [JsonIgnore]
        public new TParent Parent
        {
            get => base.Parent as TParent;
            protected internal set => base.Parent = value;
        }

        #endregion
    }
}

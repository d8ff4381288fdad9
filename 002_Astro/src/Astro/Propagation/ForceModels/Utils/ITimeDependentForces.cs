/*
 * Two interfaces let a model supply area or mass as a function of UTC time.
 */
using System;

namespace Astro.Propagation.ForceModels.Utils
{
    public interface ITimeDependentArea
    {
        Func<DateTime, double> AreaFunction { get; }
    }

    public interface ITimeDependentMass
    {
        Func<DateTime, double> MassFunction { get; }
    }
}

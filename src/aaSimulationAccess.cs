using System;

namespace ElleLix.HistClient.UI.Simulation
{
    /// <summary>
    /// Tells whether the client runs on simulation time. A host turns it on by setting the
    /// environment variable HISTCLIENT_SIM_START_UTC to the simulated start time in UTC.
    /// </summary>
    public static class aaSimulationAccess
    {
        internal const string SimulationStartVariable = "HISTCLIENT_SIM_START_UTC";

        public static bool IsSimTime
        {
            get { return !String.IsNullOrEmpty(Environment.GetEnvironmentVariable(SimulationStartVariable)); }
        }
    }
}

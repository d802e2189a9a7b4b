/*
 * Bundles parameters, database, auxiliary tables and cloud settings as settable properties, with
 * no initialization or checks.
 */
using DataLayer;

namespace time.track.logic
{
    public class Logic
    {
        public Parameters Parameters { get; set; }

        public Database Database { get; set; }

        public AllAuxTables AuxiliarTables { get; set; }

        public bool UseCloud { get; set; }

        public string ClientId { get; set; }
    }
}

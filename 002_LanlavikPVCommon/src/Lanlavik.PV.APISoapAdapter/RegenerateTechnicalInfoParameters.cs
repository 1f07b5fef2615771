using System;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>What to regenerate or send of a partner's technical information (its API secret, its user), and how.</summary>
    public class RegenerateTechnicalInfoParameters
    {
        public Guid PartnerId { get; set; }

        /// <summary>Makes a new API secret for the partner.</summary>
        public bool RegenerateSecret { get; set; }

        /// <summary>Makes the partner's user again, in the data consumption mode given.</summary>
        public bool RegenerateUser { get; set; }

        /// <summary>Sends the partner's technical information to its addresses.</summary>
        public bool SendInformation { get; set; }

        /// <summary>The data consumption mode of the partner's user; needed to regenerate the user or send the information.</summary>
        public DataConsumptionModes? DataConsumptionMode { get; set; }

        /// <summary>Content of the request, sent as JSON when given.</summary>
        public object Body { get; set; }
    }
}

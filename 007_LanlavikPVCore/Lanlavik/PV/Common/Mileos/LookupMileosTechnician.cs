using System;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>A Mileos technician a plot can name: his name, his society, and whether the lookup still offers him.</summary>
    public class LookupMileosTechnician
    {
        public Guid Id { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string Society { get; set; }

        /// <summary>Whether the technician is offered; a hidden one is still shown where he is already chosen.</summary>
        public bool IsVisible { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.WelmeTo
{
    /// <summary>The WelmeTo account of a farm group (PV.WelmeToUsers): its login and account id.</summary>
    public class WelmeToUser
    {
        public Guid Id { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Login { get; set; }

        /// <summary>The login as stored, kept while Login is edited.</summary>
        public string LoginDatabase { get; set; }

        public string AccountId { get; set; }
    }
}

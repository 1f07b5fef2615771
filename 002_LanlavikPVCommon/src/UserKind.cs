namespace Lanlavik.PV.Common
{
    /// <summary>The kind of the user of the application.</summary>
    public enum UserKind
    {
        Undefined = 0,
        /// <summary>No user signed in.</summary>
        None = Undefined,
        User = 1,
        Administrator = 2,
        Operator = 3,
        /// <summary>User of an organism's customer (outside the organism).</summary>
        External = 4,
        /// <summary>User of the organism itself.</summary>
        Internal = 5,
        Adviser = 6,
        Advisor = Adviser,
        Consultant = Adviser,
        Agriculturer = 7,
        NFluxAdvisor = 8,
        Salesman = 9,
        Siberien = 10,
        Enterprise = 11,

        /// <summary>A user who is a company's labourer (number chosen).</summary>
        Labor = 12,

        /// <summary>A user managing the soil heritage (patrimony) of a pedology customer; number chosen.</summary>
        Patrimony = 13,
        /// <summary>A farmer (the specification service's name of the agriculturer).</summary>
        Farmer = Agriculturer,
        /// <summary>The administrator (the specification lookup's name).</summary>
        ADMIN = Administrator,
        /// <summary>A user of the vendor's own domain (the import hides the farm group variables from it); number chosen.</summary>
        Lanlavik = 14,
        /// <summary>The manager of a customer's farms (of a group customer, the farm group); number chosen.</summary>
        Manager = 15,
        /// <summary>A member of the organization (the organism) itself, a member of its distribution channel (the default
        /// filter's names); numbers chosen.</summary>
        OrganizationMember = 16,
        /// <summary>A member of the organization the installation serves (an Organization solution); number chosen.</summary>
        /// <summary>A member of a distribution channel of the organization; number chosen.</summary>
        ChannelMember = 17,
        /// <summary>A student user (the plot screen's check: the number past the others).</summary>
        Student = 18,
        /// <summary>The farm screen's users: a member of a cooperative of a group solution, an administrative employee of an
        /// organism (numbers past the last).</summary>
        Cooperative = 19,
        Administratif = 20
    }
}

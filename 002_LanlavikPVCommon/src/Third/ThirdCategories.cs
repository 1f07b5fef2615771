using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>The categories of thirds a third lookup loads, as flags (also the category of each third loaded, its
    /// ThirdCategoryId): farm labourers (the farm's employees), company labourers and external thirds.</summary>
    [Flags]
    public enum ThirdCategories
    {
        None = 0,
        FarmLabor = 1,
        Employee = FarmLabor,
        CompanyLabor = 2,
        ExternalThird = 4,
        All = FarmLabor | CompanyLabor | ExternalThird,
        Client = 8,
        Customer = 16,
        Farm = 32,
        Farmer = 64,
        Intermediate = 128,
        Main = 256,
        ManPower = 512,
        Recipient = 1024,
        Self = 2048,
        Service = 4096,
        ServiceProvider = 8192,
        TechnicianSpecialist = 16384,
        Third = 32768,
        Transporter = 65536,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        External = ExternalThird,
        Individual = FarmLabor,
        Intern = FarmLabor,
        LaborCompany = CompanyLabor,
        LaborExternal = ExternalThird,
        Organization = 131072,
        Role = 262144,
        WorkProvider = CompanyLabor,
        // The Parcels screens' names: every category (Tous), a natural person and an advisor (the next free bits), the
        // agricultural technician (the technician specialist).
        Tous = All,
        Natural = 524288,
        Advisor = 1048576,
        AgriTechnician = TechnicianSpecialist,
        /// <summary>The spreading unit filter's category of the land lenders: external thirds.</summary>
        LandLender = ExternalThird,
        // The farm screen's names: the thirds outside the farm (Third), the companies' labourers, the technicians (the
        // technician specialists), and the farm's physician (the next free bit).
        ThirdParty = Third,
        Company = CompanyLabor,
        Technician = TechnicianSpecialist,
        Physician = 2097152
    }
}

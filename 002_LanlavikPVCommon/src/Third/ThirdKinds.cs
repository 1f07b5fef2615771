using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>Roles an external third can hold (flags).</summary>
    [Flags]
    public enum ThirdKinds : long
    {
        None = 0,
        Customer = 1,
        Supplier = 2,
        PriceProvider = 4,

        // The roles the farm printings list thirds by (010 Printing).
        InputsSupplier = 8,
        LivestockBuyer = 16,
        AnimalBreedingSupplier = 32,
        FodderSupplier = 64,
        MilkCollector = 128,
        ExternalThird = 256,
        Farm = 512,

        // The roles the third lists and DALs filter by (ThirdKindId, the member's number); no filter is None.
        NoFilter = None,
        Client = Customer,
        Owner = 1024,
        WorkProvider = 2048,
        ServiceProvider = 4096,
        Laboratory = 8192,
        EquipmentSupplier = 16384,
        ProducerReceiverManure = 32768,
        CLIENT = Customer,
        SUPPLIER = Supplier,
        OWNER = Owner,
        WORK_PROVIDER = WorkProvider,
        SERVICE_PROVIDER = ServiceProvider,
        LABORATORY = Laboratory,
        EQUIPMENT_SUPPLIER = EquipmentSupplier,
        EFFLUENT_PRODUCER_RECEIVER = ProducerReceiverManure,
        /// <summary>A producer and receiver of effluents (a land lender of spreading units).</summary>
        is_effluent_producer_receiver = ProducerReceiverManure,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Undefined = 65536,
        Agent = 67108864,
        ExternalContact = 131072,
        IsLaboratory = 262144,
        IsOwner = 524288,
        IsSupplier = 1048576,
        LookupOthers = 2097152,
        LookupSupplier = 4194304,
        Partner = 8388608,
        Producer = 16777216,
        ProducerCompany = 33554432,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        EffluentProducerReceiver = ProducerReceiverManure,
        LaboratoryThird = Laboratory,
        Natural = 134217728,
        Unspecified = None,
        // The Parcels screens' names: the farmer who works a cadastral plot (Exploitant) and a kind the user picks
        // (Custom), the next free bits; any third outside the farm (Third).
        Exploitant = 268435456,
        Custom = 536870912,
        Third = ExternalThird,
        /// <summary>The spreading units' names of their land lenders: the effluent producers and receivers (a third
        /// created from their footer is one).</summary>
        LandLender = ProducerReceiverManure,
        Lessor = ProducerReceiverManure,
        Landlord = ProducerReceiverManure,
        /// <summary>The thirds that are organisations (the land lender filter of the spreading units asks for them;
        /// the next free bit).</summary>
        ThirdTiersOrganisation = 1073741824,
        /// <summary>The work sheet's kind of its contractors (the next free bit).</summary>
        BookBySupplier = 2147483648,
        /// <summary>The farm screen's kind of the farm's technicians, advisors of its yearly records (the next free bit).</summary>
        Technician = 4294967296
    }
}

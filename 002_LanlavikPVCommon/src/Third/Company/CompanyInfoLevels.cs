using System;

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>The parts of a company loaded or saved with it.</summary>
    [Flags]
    public enum CompanyInfoLevels
    {
        None = 0,
        /// <summary>The company's own description.</summary>
        Description = 1,
        /// <summary>The description it holds as a third (name, address...).</summary>
        ThirdDescription = 2,
        /// <summary>Its associations (the thirds linked to it).</summary>
        Association = 4,
        /// <summary>The thirds of the company, grouped by kind.</summary>
        ThirdCollectionByType = 8,
        /// <summary>The corporate groups it belongs to.</summary>
        CorporatesGroups = 16,
        /// <summary>Its dispatch information.</summary>
        DispatchInfos = 32,
        /// <summary>What the synchronisation exchanges.</summary>
        Mwc = 64,
        /// <summary>What the input screen saves.</summary>
        Memory = 128
    }
}

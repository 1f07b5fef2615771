using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Parameters of an import/export run.</summary>
    public abstract class IEParametersBase
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Id of the file format (PV.IEFormat); 0 while none is chosen.</summary>
        public int FormatId { get; set; }

        /// <summary>Category of the import/export (ImportCategoryId): 1 for Lanlavik-right functions, 2 otherwise (BORule).</summary>
        public int CategoryId { get; set; }

        public bool IsSpecific { get; set; }

        public bool IsSchedulable { get; set; }

        /// <summary>Time of day the scheduled run starts; only the time part counts.</summary>
        public DateTime? ScheduleTaskSettingHour { get; set; }

        /// <summary>Layout of the file: separators, character set, date format.</summary>
        public IEFormatTxtCsvV1 IEFormat { get; set; }

        public IESettings IESettings { get; set; } = new IESettings();

        /// <summary>True when the run starts by itself (from a task) instead of through the wizard.</summary>
        public bool IsAutoLaunch { get; set; }
    }
}

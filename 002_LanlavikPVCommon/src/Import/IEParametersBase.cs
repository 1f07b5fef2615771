using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Right.InstanceRight;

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

        /// <summary>Resource of the format's name (PV.IEFormat.NameResourceId).</summary>
        public string IEFormatNameResourceId { get; set; }

        /// <summary>Extension of the format's files (TXT, CSV...).</summary>
        public string IEFormatExtension { get; set; }

        public string Comment { get; set; }

        /// <summary>The computed right the user must hold to run it; null: none.</summary>
        public int? ComputedRightId { get; set; }

        /// <summary>The instance right of the task (its first item), as the roles hold it.</summary>
        public RoleInstanceRightCollection RoleInstanceRights { get; set; }

        /// <summary>The converter the format is read or written with; null when the format has none.</summary>
        public IEConverter IEConverter { get; set; }

        public bool IsSchedulable { get; set; }

        /// <summary>Time of day the scheduled run starts; only the time part counts.</summary>
        public DateTime ScheduleTaskSettingHour { get; set; }

        /// <summary>Layout of the file: separators, character set, date format.</summary>
        public IEFormatTxtCsvV1 IEFormat { get; set; }

        public IESettings IESettings { get; set; } = new IESettings();

        /// <summary>True when the run starts by itself (from a task) instead of through the wizard.</summary>
        public bool IsAutoLaunch { get; set; }

        /// <summary>The logs of the task's runs, loaded when the log tab is first shown (null until then).</summary>
        public List<TaskPVLog> TaskPVLogs { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>
    /// One row found by a diagnosis: the ids it is about, in the order its diagnosis gives (for example plot then
    /// action), and named extra data (the columns of the procedure not read as ids, or values a computed
    /// diagnosis adds).
    /// </summary>
    public class DiagnosisErrorTarget
    {
        public DiagnosisErrorTarget(params Guid[] ids)
        {
            Ids = ids ?? Array.Empty<Guid>();
            ExtraDatas = new Dictionary<string, object>();
        }

        public Guid[] Ids { get; private set; }

        /// <summary>The extra data by name.</summary>
        public Dictionary<string, object> ExtraDatas { get; set; }

        /// <summary>The same store, under the name the stored-procedure reader fills.</summary>
        public Dictionary<string, object> AdditionalData
        {
            get { return ExtraDatas; }
            set { ExtraDatas = value ?? new Dictionary<string, object>(); }
        }

        public void AddExtraData(string name, object value)
        {
            ExtraDatas[name] = value;
        }

        /// <summary>The extra data of that name; throws KeyNotFoundException when there is none.</summary>
        public T GetExtraData<T>(string name)
        {
            return (T)ExtraDatas[name];
        }

        public bool TryGetExtraData<T>(string name, out T value)
        {
            if (ExtraDatas.TryGetValue(name, out object stored) && stored is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// The entry of the diagnosis of that code in the list; when the list has none, an entry with a diagnosis of
        /// that code and an empty target list is added to it, so that errors found are gathered in the list.
        /// </summary>
        public static Tuple<Lanlavik.PV.Engine.Entities.Diagnosis, List<DiagnosisErrorTarget>> GetErrors(
            List<Tuple<Lanlavik.PV.Engine.Entities.Diagnosis, List<DiagnosisErrorTarget>>> errorItems, string code)
        {
            var entry = errorItems.FirstOrDefault(item => item.Item1.Code == code);
            if (entry == null)
            {
                entry = Tuple.Create(new Lanlavik.PV.Engine.Entities.Diagnosis { Code = code }, new List<DiagnosisErrorTarget>());
                errorItems.Add(entry);
            }
            return entry;
        }

        /// <summary>Drops the diagnoses that found nothing.</summary>
        public static void RemoveEmptyErrors(List<Tuple<Lanlavik.PV.Engine.Entities.Diagnosis, List<DiagnosisErrorTarget>>> errorItems)
        {
            errorItems.RemoveAll(item => item.Item2 == null || item.Item2.Count == 0);
        }
    }
}

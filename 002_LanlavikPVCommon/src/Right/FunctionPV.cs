using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// A function (right) of the user: its id, the level held and its kind. Creation, modification
    /// and add-from-referential share the Write level and are told apart by the Modification and
    /// AddFromReferential flags (0 or 1).
    /// </summary>
    public class FunctionPV : IFunction
    {
        public string Id { get; set; }

        public string Label { get; set; }

        public RightType RightType { get; set; }

        public RightKind RightKind { get; set; }

        /// <summary>1 when the Write level only allows modification.</summary>
        public int Modification { get; set; }

        /// <summary>1 when the Read level allows adding from the referential.</summary>
        public int AddFromReferential { get; set; }

        /// <summary>A copy of the function, of its own type.</summary>
        public virtual FunctionPV Clone()
        {
            return (FunctionPV)MemberwiseClone();
        }

        public override string ToString()
        {
            return Id + " " + RightType;
        }

        public RightLinkLevel RightLinkLevel { get; set; }

        public int? DomainLinkedRightsId { get; set; }

        public int? CompanyLinkedRightsId { get; set; }

        public int? FarmGroupLinkedRightsId { get; set; }
    }
}

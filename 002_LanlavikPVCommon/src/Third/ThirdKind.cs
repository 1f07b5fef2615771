namespace Lanlavik.PV.Common.Third
{
    /// <summary>The roles a third plays (client, supplier, laboratory...), one flag each.</summary>
    public class ThirdKind
    {
        public bool IsClient { get; set; }

        public bool IsEquipmentSupplier { get; set; }

        public bool IsLaboratory { get; set; }

        public bool IsOwner { get; set; }

        public bool IsServiceProvider { get; set; }

        public bool IsSupplier { get; set; }

        public bool IsWorkProvider { get; set; }

        public bool IsEffluentProducerReceiver { get; set; }
    }
}

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Used by someone to store the IDs of two fertilizer where one has to be removed 
    /// and all its entities have to refer to the other one
    /// </summary>
    public class RecognizeIds
    {

        /// <summary>
        /// Identifier of the fertilizer that is removed; its dependent entities are repointed to
        /// IdThatReplace.
        /// </summary>
        public System.Guid IdToReplace { get; set; }


        public System.Guid IdThatReplace { get; set; }


    }
}

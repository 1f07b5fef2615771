namespace Lanlavik.PV.Common.Right
{
    /// <summary>Rights of the concepts a role is checked against, by right id (PV_System.Rights.Id, the data value): the
    /// administration of instance rights and the input of users. The first commit gives no ids: they are chosen.</summary>
    public enum ConceptRight
    {
        AdminInstance = 1,
        InputUserRight = 2
    }
}

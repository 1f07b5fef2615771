/*
 * Points the shared action-dependency query builder at PV.CuadernoAction.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
    public sealed class CuadernoActionQueryBuilder : ActionDependencyQueryBuilder
    {
        public CuadernoActionQueryBuilder()
        {
            TableName = "PV.CuadernoAction";
        }
    }
}

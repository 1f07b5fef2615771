/*
 * Deserializes a one-element JSON array, shaped like the lease service's answer, into lease
 * contract data, and checks that camel-case keys bind to the properties and that the cadastral
 * number array is read as a collection.
 */
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Parcels.CadastralPlot.Arendas;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

public class ArendasContractDataTests
{
    [Fact]
    public void Contracts_are_read_from_the_lease_service_answer()
    {
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes("[{\"contractNumber\":\"C1\",\"cadastralNumber\":[\"P1\",\"P2\"],\"url\":\"u\"}]"));

        ArendasContractData contract = JSONHelper.Deserialize<List<ArendasContractData>>(stream).Single();

        Assert.Equal("C1", contract.ContractNumber);
        Assert.Contains("P2", contract.CadastralNumber);
    }
}

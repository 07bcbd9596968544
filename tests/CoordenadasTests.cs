/*
 * Runs the GetCoordSysFallback command against several drawings and checks the message it writes
 * for each. The first case is the sample drawing file; the others are inline drawings that stop at
 * each step of the lookup. For example, AECC_COORDINATE_SYSTEM given as [] becomes a record with
 * no values, while AECC_GEO given as an empty object becomes a dictionary with no entries.
 */
using Xunit;

namespace Zalravo.Tests
{
    public class CoordenadasTests
    {
        // Digitado no prompt do host, como o usuário faz
        [Theory]
        [InlineData("desenho.json", "\nCurrent Coordinate System: SIRGAS2000/UTM-23S")]
        [InlineData("{ }", "\nAECC_GEO dictionary not found.")]
        [InlineData("{ \"objetosNomeados\": { \"AECC_GEO\": { } } }", "\nCoordinate system not assigned.")]
        [InlineData("{ \"objetosNomeados\": { \"AECC_GEO\": { \"AECC_COORDINATE_SYSTEM\": [] } } }", "\nAECC_COORDINATE_SYSTEM found, but it is empty.")]
        public void GetCoordSysFallback_escreve_o_sistema_de_coordenadas_ou_o_que_falta(string desenho, string mensagem)
        {
            Assert.Equal("\nCommand: " + mensagem + "\nCommand: ", Usuario.Digitar(desenho, "GetCoordSysFallback\n"));
        }
    }
}

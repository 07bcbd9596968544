using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Xunit;

namespace Zalravo.Tests
{
    public class ExportacaoTests
    {
        // O comando Zalravo no desenho de exemplo, com o diálogo real: mantém o que vem selecionado,
        // digita o caminho e aperta Exportar
        [Fact]
        public void Zalravo_grava_eixo_corredor_MDT_e_cortes_e_aterros()
        {
            Usuario.Abrir("desenho.json");
            string pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string caminho = Path.Combine(pasta, "Eixo Principal.zalravo");

            Usuario.Executar(() => new ExportaEixoComDialog().ExecutarExportacao(), dlg =>
            {
                Usuario.Campo<TextBox>(dlg, "Escolha um arquivo").Text = caminho;
                Usuario.Clicar(dlg, "Exportar");
            });

            var eixo = JObject.Parse(File.ReadAllText(caminho));
            Assert.Equal("Eixo Principal", (string)eixo["alinhamento"]);
            var estacoes = eixo["eixo"].Select(p => (double)p["station"]).ToList();
            Assert.Equal(estacoes.OrderBy(e => e), estacoes);
            // PC fica sob o ST da espiral que chega à mesma estaca (vale a primeira linha da estaca)
            Assert.Equal(new[] { "TS", "ST", "PT", "ST", "TS", "SC", "CS", "ST" },
                eixo["eixo"].Where(p => p["PN"] != null).Select(p => (string)p["PN"]));
            Assert.Equal(new[] { "Tangente", "Espiral", "Circular", "Espiral", "Tangente", "SCS", "Tangente" },
                eixo["segmentos"].Select(s => (string)s["tipo"]));

            var corredor = JObject.Parse(File.ReadAllText(Path.Combine(pasta, "Eixo Principal - Corredor.zalravo")))["Corredor"];
            Assert.Equal(12, corredor["Vertices"].Count());
            Assert.Equal(10, corredor["Triangles"].Count());
            var mdt = JObject.Parse(File.ReadAllText(Path.Combine(pasta, "Eixo Principal - MDT.zalravo")))["MDT"];
            Assert.Equal(24, mdt["Vertices"].Count());
            Assert.Equal(28, mdt["Triangles"].Count());

            // Triângulos de 200 m² do corredor (cota 100) sobre o terreno: corte de 800 + 600 + 33,333;
            // aterro de 133,333 + 700 + 800
            var regioes = JObject.Parse(File.ReadAllText(Path.Combine(pasta, "Eixo Principal - Cortes e Aterros.zalravo")))["Terraplenos"];
            Assert.Equal(new[] { "Corte 1", "Aterro 1" }, regioes.Select(r => (string)r["Nome"]));
            Assert.Equal(1433.333, (double)regioes[0]["Volume"], 6);
            Assert.Equal(1633.333, (double)regioes[1]["Volume"], 6);
        }

        // Perfis que não cobrem o eixo todo (591,2 m): o de projeto começa na estaca 50 e o do
        // terreno acaba na 500, antes do fim do SCS (509,6) e da última tangente
        [Fact]
        public void Zalravo_le_as_cotas_dentro_da_extensao_de_cada_perfil_e_0_fora_dela()
        {
            var desenho = JObject.Parse(File.ReadAllText("desenho.json"));
            var perfis = desenho["alinhamentos"][0]["perfis"];
            perfis[0]["pvis"] = JArray.Parse("[[0, 102], [120, 98], [300, 104], [500, 103]]");
            perfis[1]["pvis"] = JArray.Parse("[[50, 100], [250, 103], [600, 99]]");
            Usuario.Abrir(desenho.ToString());
            string caminho = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zalravo");

            Usuario.Executar(() => new ExportaEixoComDialog().ExecutarExportacao(), dlg =>
            {
                Usuario.Campo<TextBox>(dlg, "Escolha um arquivo").Text = caminho;
                Usuario.Clicar(dlg, "Exportar");
            });

            var eixo = JObject.Parse(File.ReadAllText(caminho))["eixo"];
            Assert.All(eixo.Where(p => (double)p["station"] > 50), p => Assert.NotEqual(0.0, (double)p["greide"]));
            Assert.All(eixo, p => Assert.Equal((double)p["station"] > 500, (double)p["perfil"] == 0.0));
        }
    }
}

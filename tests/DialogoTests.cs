/*
 * Tests of the selection dialog that set its controls by their labels and check the lists and
 * properties the dialog exposes. Each test first calls Usuario.Abrir with the sample drawing, then
 * builds from CivilApplication.ActiveDocument, which reads the host's active document. The checks
 * cover how the chosen alignment narrows the lists of profiles, corridors and design surfaces, how
 * the station spacing falls back to 20, how Exportar warns until its fields are filled, and that
 * nothing is written when the dialog closes without OK.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Civil.ApplicationServices;
using Xunit;

namespace Zalravo.Tests
{
    public class DialogoTests
    {
        /// <summary>
        /// Uses GetItemText so the assertions compare the names shown in the combo, not the item
        /// objects. ToList copies them, so a later change of selection cannot alter a list that was
        /// already taken.
        /// </summary>
        private static IEnumerable<string> Itens(Form dlg, string rotulo)
        {
            var combo = Usuario.Campo<ComboBox>(dlg, rotulo);
            return combo.Items.Cast<object>().Select(combo.GetItemText).ToList();
        }

        [Fact]
        public void Alinhamento_escolhido_define_perfis_corredores_e_superficies()
        {
            Usuario.Abrir("desenho.json");
            using (var dlg = new SelecaoDialog(CivilApplication.ActiveDocument))
            {
                Assert.Equal(new[] { "Eixo Principal", "Eixo Acesso" }, Itens(dlg, "Alinhamento Horizontal"));
                Assert.Equal(new[] { "Terreno Natural" }, Itens(dlg, "Perfil do Terreno"));
                Assert.Equal(new[] { "Greide de Projeto" }, Itens(dlg, "Projeto Vertical"));
                Assert.Equal(new[] { "Corredor Principal" }, Itens(dlg, "Corredor"));
                Assert.Equal(new[] { "Corredor Principal - Topo" }, Itens(dlg, "Superfície de Projeto"));
                Assert.Equal(new[] { "MDT Terreno", "Corredor Principal - Topo" }, Itens(dlg, "Superfície do Terreno"));
                // The test expects the only design profile of the first alignment to be chosen
                // without any selection being made.
                Assert.Equal("Greide de Projeto", dlg.PerfilProjeto.Name);
                Usuario.Campo<TextBox>(dlg, "Escolha um arquivo").Text = "estrada.zalravo";

                // O outro alinhamento só tem perfil de terreno e nenhum corredor
                Usuario.Campo<ComboBox>(dlg, "Alinhamento Horizontal").SelectedIndex = 1;
                // After index 1 is selected, the ground profile is expected to follow the new
                // alignment, and every list tied to design data is expected to be empty with its
                // property null, because that alignment has neither a design profile nor a
                // corridor.
                Assert.Equal("Terreno Acesso", dlg.PerfilTerreno.Name);
                Assert.Equal(new[] { "Terreno Acesso" }, Itens(dlg, "Perfil do Terreno"));
                Assert.Empty(Itens(dlg, "Projeto Vertical"));
                Assert.Empty(Itens(dlg, "Corredor"));
                Assert.Empty(Itens(dlg, "Superfície de Projeto"));
                Assert.Null(dlg.PerfilProjeto);
                Assert.Null(dlg.CorredorProjeto);
                Assert.Null(dlg.SuperficieProjeto);
                // The ground surface list is the same for both alignments: it holds every surface
                // in the drawing, the corridor's surface included.
                Assert.Equal(new[] { "MDT Terreno", "Corredor Principal - Topo" }, Itens(dlg, "Superfície do Terreno"));
                // The path typed before the change of alignment is expected to be cleared.
                Assert.Equal("", dlg.CaminhoArquivo);
            }
        }

        // Em pt-BR a vírgula é o separador decimal e o ponto o de milhar
        [Fact]
        public void Distancia_entre_estacas_vale_20_por_padrao_ou_quando_vazia_ou_nao_numerica()
        {
            Usuario.Abrir("desenho.json");
            CultureInfo cultura = CultureInfo.CurrentCulture;
            // The previous culture is restored in finally, so a failed assertion does not leave
            // pt-BR set for later tests on the thread.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                using (var dlg = new SelecaoDialog(CivilApplication.ActiveDocument))
                {
                    Assert.Equal(20.0, dlg.distanciaEstacas);
                    var campo = Usuario.Campo<TextBox>(dlg, "Distância em metros entre estacas");
                    campo.Text = "25";
                    Assert.Equal(25.0, dlg.distanciaEstacas);
                    campo.Text = "";
                    Assert.Equal(20.0, dlg.distanciaEstacas);
                    campo.Text = "vinte";
                    Assert.Equal(20.0, dlg.distanciaEstacas);
                }
            }
            finally { CultureInfo.CurrentCulture = cultura; }
        }

        [Fact]
        public void Exportar_avisa_e_mantem_o_dialogo_sem_caminho_ou_sem_perfil_do_terreno()
        {
            Usuario.Abrir("desenho.json");
            var avisos = new List<string>();
            // No Mono o MessageBox é um Form que guarda o texto em msgbox_text
            void Fechar(Form aviso)
            {
                avisos.Add(aviso.Text + ": " + aviso.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aviso));
                aviso.Close();
            }
            using (var dlg = new SelecaoDialog(CivilApplication.ActiveDocument))
            {
                DialogResult resultado = DialogResult.None;
                // The steps are listed in the order the windows are expected to appear. First
                // Exportar with no path gives a warning. With a path but no ground profile (index
                // -1), it warns again. Once index 0 is reselected, the dialog closes with OK,
                // which accounts for the two warnings and the OK result checked below.
                Usuario.Executar(() => resultado = dlg.ShowDialog(),
                    d => Usuario.Clicar(d, "Exportar"),
                    Fechar,
                    d =>
                    {
                        Usuario.Campo<TextBox>(d, "Escolha um arquivo").Text = "estrada.zalravo";
                        Usuario.Campo<ComboBox>(d, "Perfil do Terreno").SelectedIndex = -1;
                        Usuario.Clicar(d, "Exportar");
                    },
                    Fechar,
                    d =>
                    {
                        Usuario.Campo<ComboBox>(d, "Perfil do Terreno").SelectedIndex = 0;
                        Usuario.Clicar(d, "Exportar");
                    });

                Assert.Equal(new[] { "Aviso: Preencha todos os campos.", "Aviso: Preencha todos os campos." }, avisos);
                Assert.Equal(DialogResult.OK, resultado);
            }
        }

        [Fact]
        public void Zalravo_nao_grava_arquivo_quando_o_dialogo_fecha_sem_OK()
        {
            Usuario.Abrir("desenho.json");
            // A random name in the temp folder means the file does not exist beforehand, so
            // File.Exists below can only be true if the export wrote it.
            string caminho = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zalravo");

            Usuario.Executar(() => new ExportaEixoComDialog().ExecutarExportacao(), dlg =>
            {
                // The path is filled in before the dialog is closed with Close, so the test shows
                // that a valid path alone does not lead to a file being written without OK.
                Usuario.Campo<TextBox>(dlg, "Escolha um arquivo").Text = caminho;
                dlg.Close();
            });

            Assert.False(File.Exists(caminho));
        }
    }
}

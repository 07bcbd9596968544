using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

// Os testes mexem no documento ativo e em janelas: um de cada vez
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalravo.Tests
{
    // Faz o papel do usuário: abre um desenho e age nas janelas como ele agiria
    internal static class Usuario
    {
        // Abre um arquivo de desenho, ou um desenho escrito no próprio teste
        public static void Abrir(string arquivoOuJson) => Core.Application.DocumentManager.Open(Arquivo(arquivoOuJson));

        private static string Arquivo(string arquivoOuJson)
        {
            if (!arquivoOuJson.TrimStart().StartsWith("{")) return arquivoOuJson;
            string arquivo = Path.GetTempFileName();
            File.WriteAllText(arquivo, arquivoOuJson);
            return arquivo;
        }

        // Digita os comandos no prompt do host (stubs/CadHost) com o desenho aberto; devolve o que
        // ele escreveu
        public static string Digitar(string arquivoOuJson, string comandos)
        {
            var saida = new StringWriter();
            TextReader entradaAnterior = Console.In;
            TextWriter saidaAnterior = Console.Out;
            Console.SetIn(new StringReader(comandos));
            Console.SetOut(saida);
            try { CadHost.Program.Main(new[] { Arquivo(arquivoOuJson), typeof(ExportaEixoComDialog).Assembly.Location }); }
            finally { Console.SetIn(entradaAnterior); Console.SetOut(saidaAnterior); }
            return saida.ToString();
        }

        // O campo ao lado do rótulo (ou botão) com esse texto
        public static T Campo<T>(Form janela, string rotulo) where T : Control
        {
            int top = janela.Controls.Cast<Control>().Single(c => c.Text == rotulo).Top;
            return janela.Controls.OfType<T>().Single(c => c.Top == top);
        }

        public static void Clicar(Form janela, string texto) =>
            janela.Controls.OfType<Button>().Single(b => b.Text == texto).PerformClick();

        // Roda a ação que abre a janela modal; a cada tique do timer, um passo age na janela aberta
        // por último. BeginInvoke faz o passo depois do tique, para que um MessageBox aberto por ele
        // não prenda o timer.
        public static void Executar(Action abrir, params Action<Form>[] passos)
        {
            var fila = new Queue<Action<Form>>(passos);
            Exception erro = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    if (fila.Count == 0 || Application.OpenForms.Count == 0) return;
                    Form janela = Application.OpenForms[Application.OpenForms.Count - 1];
                    if (!janela.Visible) return;
                    var passo = fila.Dequeue();
                    janela.BeginInvoke((Action)(() =>
                    {
                        try { passo(janela); }
                        catch (Exception ex)
                        {
                            erro = ex;
                            fila.Clear();
                            foreach (var f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
                        }
                    }));
                };
                timer.Start();
                abrir();
            }
            if (erro != null) ExceptionDispatchInfo.Capture(erro).Throw();
            Assert.Empty(fila);
        }
    }
}

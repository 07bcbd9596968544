// Stand-in for the CAD host's documents, command line and dialogs (Autodesk.AutoCAD.ApplicationServices,
// Autodesk.AutoCAD.EditorInput); not the real API. A drawing is opened from the stand-in's JSON file
// (see Desenho.cs) in place of a drawing file.
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document(Database database) { Database = database; }
        public Database Database { get; }
        public Editor Editor { get; } = new Editor();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }

        // Lê o desenho do arquivo JSON e o torna o documento ativo
        public Document Open(string fileName)
        {
            MdiActiveDocument = new Document(Desenho.Ler(fileName));
            return MdiActiveDocument;
        }
    }

    public static class Application
    {
        public static DialogResult ShowModalDialog(Form formToShow) => formToShow.ShowDialog();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        // A linha de comando do stand-in é a saída padrão
        public void WriteMessage(string message) => Console.Write(message);
    }
}

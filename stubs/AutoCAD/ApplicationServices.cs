// A stand-in of the host's API (Autodesk.AutoCAD.ApplicationServices): documents and the current one.
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        // The host's part opens a drawing with the input and output of its command line, the console by default.
        public Document(Database database, TextReader input = null, TextWriter output = null)
        {
            Database = database;
            Editor = new Editor(input, output);
        }

        public Database Database { get; }
        public Editor Editor { get; }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
        public Document CurrentDocument => MdiActiveDocument;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

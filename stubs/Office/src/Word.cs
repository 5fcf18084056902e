// Stand-in for Microsoft Word's automation server (ProgID "Word.Application"), a host program that
// can't be had here: the members that RunWord (005 Tools) calls late-bound, on documents of plain
// text. Documents.Add reads a template as UTF-8 text, Find with Replacement replaces its $Name$
// places, SaveAs writes the text (UTF-8); a visible application shows its documents in windows.
// Under Mono, Microsoft.VisualBasic.Interaction.CreateObject finds it in the program's folder.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Word
{
    [ProgId("Word.Application")]
    public class Application
    {
        private readonly Documents _documents;

        public Application() { _documents = new Documents(this); }

        public object Visible { get; set; }
        public object DisplayAlerts { get; set; }
        public Documents Documents { get { return _documents; } }

        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            foreach (var document in _documents.All)
                document.Close();
        }
    }

    public class Documents
    {
        private readonly Application _application;
        internal readonly List<Document> All = new List<Document>();

        internal Documents(Application application) { _application = application; }

        /// <summary>A new document with the text of the template; shown when the application is visible.</summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            var path = Template as string;
            var document = new Document(path == null ? "" : File.ReadAllText(path));
            if (true.Equals(_application.Visible))
                document.Window = Office.Window.Show("Microsoft Word - " + Path.GetFileName(path ?? "Документ1"), document.Text);
            All.Add(document);
            return document;
        }
    }

    public class Document
    {
        internal string Text;
        internal Form Window;

        internal Document(string text) { Text = text; }

        public Range Content { get { return new Range(this); } }

        public void SaveAs(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null,
            object AddToRecentFiles = null, object WritePassword = null, object ReadOnlyRecommended = null, object EmbedTrueTypeFonts = null,
            object SaveNativePictureFormat = null, object SaveFormsData = null, object SaveAsAOCELetter = null, object Encoding = null,
            object InsertLineBreaks = null, object AllowSubstitutions = null, object LineEnding = null, object AddBiDiMarks = null)
        {
            File.WriteAllText((string) FileName, Text, new UTF8Encoding(true));
        }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            if (Window != null)
                Window.Close();
            Window = null;
        }
    }

    public class Range
    {
        private readonly Find _find;

        internal Range(Document document) { _find = new Find(document); }

        public Find Find { get { return _find; } }
    }

    public class Replacement
    {
        public string Text { get; set; }

        public void ClearFormatting() { }
    }

    public class Find
    {
        private readonly Document _document;
        private readonly Replacement _replacement = new Replacement();

        internal Find(Document document) { _document = document; }

        public string Text { get; set; }
        public Replacement Replacement { get { return _replacement; } }

        public void ClearFormatting() { }

        /// <summary>Finds Text; Replace 1 (wdReplaceOne) replaces the first place, 2 (wdReplaceAll) every one.</summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            int at = _document.Text.IndexOf(Text, System.StringComparison.Ordinal);
            if (at < 0)
                return false;
            if (2.Equals(Replace))
                _document.Text = _document.Text.Replace(Text, Replacement.Text);
            else if (1.Equals(Replace))
                _document.Text = _document.Text.Remove(at, Text.Length).Insert(at, Replacement.Text);
            Office.Window.SetText(_document.Window, _document.Text);
            return true;
        }
    }
}

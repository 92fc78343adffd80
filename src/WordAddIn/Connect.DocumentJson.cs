using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        public string BuildDocumentJson()
        {
            // Document access runs through Ui.Eval.
            return Ui.Eval(() =>
            {
                // Checked before touching ActiveDocument; with no document open, the German error
                // text is returned instead of JSON.
                if (app.Documents.Count == 0)
                    return "FEHLER:\nKein Dokument geöffnet.";

                return Handover.ToJson(ReadDocument(app.ActiveDocument));
            });
        }

        /// <summary>
        /// Maps a Word story type to its JSON area name; story types not listed return null, so the
        /// caller can leave those stories out.
        /// </summary>
        private static string AreaOf(int storyType)
        {
            switch (storyType)
            {
                case 1: return "body";           // wdMainTextStory
                case 5: return "textbox";        // wdTextFrameStory
                case 6: case 7: case 10: return "header";   // even pages, primary and first page header stories
                case 8: case 9: case 11: return "footer";   // even pages, primary and first page footer stories
                default: return null;            // footnote, comment, endnote
            }
        }
    }
}

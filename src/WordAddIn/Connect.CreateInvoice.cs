/*
 * Routes the active Word document to invoice submission: a document with the template goes to
 * Handover as a WordSource, an empty or absent one prompts to insert the form, and any other text
 * is read and submitted whole.
 */
using System.Windows.Forms;
using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        void CreateInvoice()
        {
            // ActiveDocument is read only when a document is open, so doc stays null otherwise.
            dynamic doc = app.Documents.Count > 0 ? app.ActiveDocument : null;
            if (doc != null && HasTemplate(doc))
            {
                Handover.Submit(new WordSource(doc), "word");
            }
            else if (doc == null || ((string)doc.Content.Text).Trim().Length == 0)
            {
                // Only a Yes answer inserts the template; No submits nothing.
                if (System.Windows.Forms.MessageBox.Show("Dieses Dokument ist leer.\n\nJetzt das Galnofen-Rechnungsformular einfügen?", "Galnofen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    InsertTemplate();
                }
            }
            else
            {
                Handover.SubmitDocument(ReadDocument(doc));
            }
        }
    }
}

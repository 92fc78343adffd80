/*
 * Puts the invoice form into Word: it warns and stops if the active document already has it,
 * reuses an empty document, builds the form with screen updates paused, then selects the Verk_Name
 * control.
 */
using System.Windows.Forms;
using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
	public partial class Connect : IDTExtensibility2, IRibbonExtensibility
	{
		private void InsertTemplate()
		{
			dynamic document = app.Documents.Count > 0 ? app.ActiveDocument : null;

			if (document != null && HasTemplate(document))
			{
				MessageBox.Show("Das Rechnungsformular ist in diesem Dokument bereits vorhanden.",
					"Galnofen", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			// A document that holds only whitespace is reused, and any other text gets a new
			// document.
			if (document == null || ((string)document.Content.Text).Trim().Length > 0)
			{
				document = app.Documents.Add();
			}

			// The finally block turns screen updating back on even if BuildDocument throws.
			app.ScreenUpdating = false;
			try
			{
				BuildDocument(document);
			}
			finally
			{
				app.ScreenUpdating = true;
			}
			
			// select Rechnungsdaten
			dynamic control = FindControl(document, "Verk_Name");
			if (control != null)
			{
				control.Range.Select();
			}
		}
	}
}

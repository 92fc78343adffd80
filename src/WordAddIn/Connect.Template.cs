using System.Windows.Forms;
using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
	public partial class Connect : IDTExtensibility2, IRibbonExtensibility
	{
		/// <summary>
		/// Reuses the active document only when it lacks the form and its text is empty or
		/// whitespace; otherwise opens a new one. Leaves an existing form untouched.
		/// </summary>
		private void InsertTemplate()
		{
			dynamic application = app;
			// ActiveDocument is read only when a document exists.
			dynamic document = application.Documents.Count > 0 ? application.ActiveDocument : null;

			if (document != null && HasTemplate(document))
			{
				MessageBox.Show("Das Rechnungsformular ist in diesem Dokument bereits vorhanden.",
					"Galnofen", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			if (document == null || ((string)document.Content.Text).Trim().Length > 0)
			{
				document = application.Documents.Add();
			}

			// The finally turns screen updating back on even if BuildDocument throws.
			application.ScreenUpdating = false;
			try
			{
				BuildDocument(document);
			}
			finally
			{
				application.ScreenUpdating = true;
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

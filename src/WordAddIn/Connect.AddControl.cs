/*
 * Creates one Word content control for a form field in the given range and sets its tag to the
 * field name and its title to the label. A field with a list becomes a dropdown filled from
 * InvoiceForm.ListValues, a date field becomes a German-formatted date control, and any other
 * field becomes plain text; a default value, or today's date for Re_Datum, fills it before
 * locking.
 */
using System;

namespace Galnofen.WordAddIn
{
    public partial class Connect : Galnofen.Shared.IDTExtensibility2, Galnofen.Shared.IRibbonExtensibility
    {
        /// <summary>
        /// Puts the content control for field f into range: a dropdown list, a date or plain text,
        /// tagged with the field's name.
        /// </summary>
        private static void AddControl(dynamic doc, dynamic range, Galnofen.Shared.Field f)
        {
            // The list check comes first, so a field with both a list and the date flag becomes a
            // dropdown.
            var control = doc.ContentControls.Add(f.List != null ? wdContentControlDropdownList : f.Date ? wdContentControlDate : wdContentControlText, range);
            control.Tag = f.Name;
            control.Title = f.Label;
            if (f.Date)
            {
                control.DateDisplayFormat = "dd.MM.yyyy";
                control.DateDisplayLocale = wdLanguageGerman;
            }
            if(f.List != null)
            {
                foreach (var entry in Galnofen.Shared.InvoiceForm.ListValues(f.List))
                    control.DropdownListEntries.Add(entry, entry);
                if(f.Default.Length > 0)
                {
                    // Word entry indexes start at 1; only the first entry whose text equals
                    // Default is selected, and none is selected if nothing matches.
                    for (var j = 1; j <= control.DropdownListEntries.Count; j++)
                    if (control.DropdownListEntries.Item(j).Text == f.Default)
                    {
                        control.DropdownListEntries.Item(j).Select();
                        break;
                    }
                }
            }
            else if (f.Name == "Re_Datum")
            {
                // Re_Datum takes today's date instead of Default, using the invariant culture so
                // the dotted day.month.year form holds on any machine.
                control.Range.Text = DateTime.Today.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if(f.Default.Length > 0)
            {
                // set value from default
                control.Range.Text = f.Default;
            }
            // final config
            control.LockContentControl = true;

        }
    }
}

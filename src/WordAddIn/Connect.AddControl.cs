using System;

namespace Galnofen.WordAddIn
{
    public partial class Connect : Galnofen.Shared.IDTExtensibility2, Galnofen.Shared.IRibbonExtensibility
    {
        /// <summary>
        /// word dropdown &amp; text code control
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="range"></param>
        /// <param name="f"></param>
        private static void AddControl(dynamic doc, dynamic range, Galnofen.Shared.Field f)
        {
            // Dropdown takes precedence over date: a field with both a list and the date flag
            // becomes a dropdown list, so the date display settings below are applied to a control
            // that shows no date.
            var cw = doc.ContentControls.Add(f.List != null ? wdContentControlDropdownList : f.Date ? wdContentControlDate : wdContentControlText, range);
            cw.Tag = f.Name;
            cw.Title = f.Label;
            if (f.Date)
            {
                cw.DateDisplayFormat = "dd.MM.yyyy";
                cw.DateDisplayLocale = wdLanguageGerman;
            }
            if(f.List != null)
            {
                foreach (var entry in Galnofen.Shared.InvoiceForm.ListValues(f.List))
                    cw.DropdownListEntries.Add(entry, entry);
                if(f.Default.Length > 0)
                {
                    // Dropdown entries are 1-based, so the loop runs from 1 to Count inclusive;
                    // when no entry text matches the default, nothing is selected.
                    for (var j = 1; j <= cw.DropdownListEntries.Count; j++)
                    if (cw.DropdownListEntries.Item(j).Text == f.Default)
                    {
                        cw.DropdownListEntries.Item(j).Select();
                        break;
                    }
                }
            }
            else if (f.Name == "Re_Datum")
            {
                // Invariant culture keeps the dots and digits fixed regardless of the user's
                // locale, matching the dd.MM.yyyy display format.
                cw.Range.Text = DateTime.Today.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if(f.Default.Length > 0)
            {
                // set value from default
                cw.Range.Text = f.Default;
            }
            // final config
            cw.LockContentControl = true;

        }
    }
}

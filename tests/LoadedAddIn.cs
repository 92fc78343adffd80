using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Galnofen.Tests
{
    // An add-in loaded into a stand-in host as Office loads it.
    public abstract class LoadedAddIn<THost> : GalnofenHome where THost : new()
    {
        // The template's required fields filled in: the Excel add-in's workbook names are the Word
        // add-in's content control tags.
        protected static readonly string[] Filled = { "Verk_Name=Muster GmbH", "Verk_Strasse=Hauptstr. 1", "Verk_PLZ=01067", "Verk_Ort=Dresden",
            "Verk_USt=de 123 456 789", "Kauf_Name=Kunde AG", "Kauf_Strasse=Ring 5", "Kauf_PLZ=10115", "Kauf_Ort=Berlin", "Re_Leistungsdatum=15.01.2026" };

        // The import line of the second position both hosts' tests type: Hosting, 2, Monat, 12,50, 19.
        protected const string HostingLine = "{\"id\":\"2\",\"name\":\"Hosting\",\"quantity\":\"2\",\"unitCode\":\"MON\",\"netPrice\":\"12.5\",\"vatCategory\":\"S\",\"vatRate\":\"19\"}";

        protected readonly THost Host = new THost();
        protected readonly Office.COMAddIn ComAddIn = new Office.COMAddIn();

        protected LoadedAddIn(object connect)
        {
            Array custom = new object[0];
            ((dynamic)connect).OnConnection(Host, 0, ComAddIn, ref custom);
        }

        // The add-in as an outside caller reaches it: the COM add-in object's Object.
        protected dynamic AddIn => ComAddIn.Object;

        // A ribbon click as the host makes it; the texts of the message boxes it showed, answered.
        protected List<string> Click(string id, params DialogResult[] answers)
        {
            return MessageBoxes.Answer(() => AddIn.OnAction(new Office.RibbonControl(id)), answers);
        }
    }
}

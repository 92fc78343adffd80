using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Galnofen.Tests
{
    public class ExcelTests : LoadedAddIn<Excel.Application>
    {
        public ExcelTests() : base(new ExcelAddIn.Connect()) { }

        // NAME=TEXT typed as the example types it; @NAME formats the cell as text first.
        void Type(params string[] entries)
        {
            foreach (string entry in entries)
            {
                var cell = Program.Cell(Host, entry.Substring(0, entry.IndexOf('=')).TrimStart('@'));
                if (entry[0] == '@') cell.NumberFormat = "@";
                cell.Value2 = entry.Substring(entry.IndexOf('=') + 1);
            }
        }

        // The template filled in, then the entries typed: what BuildJson gives an outside caller.
        string Invoice(params string[] entries)
        {
            Assert.Empty(Click("exvTemplate"));
            Type(Filled);
            Type(entries);
            return AddIn.BuildJson();
        }

        // E2
        [Fact]
        public void TemplateInsertsItsSheetsOnce()
        {
            Assert.Empty(Click("exvTemplate"));

            var sheets = Host.ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>().ToList();
            Assert.Equal(new[] { "Rechnung", "Positionen", "Listen", "Tabelle1" }, sheets.Select(s => s.Name));
            Assert.Equal(0, sheets[2].Visible);
            Assert.Equal("Rechnung", Host.ActiveSheet.Name);
            Assert.Equal("Firma / Name *", sheets[0].Range["A5"].Value2);
            Assert.Equal(DateTime.Today.ToString("dd.MM.yyyy"), Host.ActiveWorkbook.Names.Item("Re_Datum").RefersToRange.Text);
            Assert.Equal("Beispiel: Beratungsleistung", ((object[,])sheets[1].ListObjects["Positionen"].DataBodyRange.Value2)[1, 1]);
            Assert.Equal("Stunde", sheets[2].Range["A2"].Value2);
            Assert.Equal(new[] { "Die Vorlage ist in dieser Arbeitsmappe bereits vorhanden." }, Click("exvTemplate"));
        }

        // E3: a filled template with a second position typed under the table.
        [Fact]
        public void CreateHandsAFilledTemplateToGalnofen()
        {
            Click("exvTemplate");
            Type(Filled);
            Type("Positionen!A6=Hosting", "Positionen!B6=2", "Positionen!C6=Monat", "Positionen!D6=12,50", "Positionen!E6=19");

            Assert.Empty(Click("exvCreate"));

            string json = HandedOver();
            Assert.StartsWith("{\"schema\":\"galnofen-import/1\",\"source\":\"excel\"", json);
            Assert.Contains(HostingLine, json);
        }

        // E3 with fields missing: one message lists them, and nothing is handed over.
        [Fact]
        public void CreateWithFieldsMissingListsThem()
        {
            Click("exvTemplate");
            Type("Verk_Name=Muster GmbH", "Positionen!A5=");

            var boxes = Click("exvCreate");

            Assert.StartsWith("Bitte ergänzen Sie noch:\n\n• Pflichtfeld nicht ausgefüllt: Absender – Straße und Hausnummer\n", Assert.Single(boxes));
            Assert.EndsWith("\n• Leistungsdatum fehlt oder ist kein Datum.\n• Position 1: Bezeichnung fehlt.", boxes[0]);
            Assert.Empty(Inbox());
        }

        // E4: the user's own sheet goes over as galnofen-document/1.
        [Fact]
        public void CreateHandsAnOwnSheetOver()
        {
            Type("Tabelle1!A1=Rechnung 17", "Tabelle1!B2=2,5");

            Assert.Empty(Click("exvCreate"));

            Assert.Equal("{\"schema\":\"galnofen-document/1\",\"source\":\"excel\",\"fileName\":\"Mappe1\",\"cells\":["
                + "{\"id\":\"Tabelle1!A1\",\"sheet\":\"Tabelle1\",\"row\":1,\"col\":1,\"value\":\"Rechnung 17\",\"text\":\"Rechnung 17\"},"
                + "{\"id\":\"Tabelle1!B2\",\"sheet\":\"Tabelle1\",\"row\":2,\"col\":2,\"value\":2.5,\"text\":\"2,5\"}]}", HandedOver());
        }

        // E4 on an empty sheet: only the offer of the template; Ja inserts it.
        [Fact]
        public void CreateOnAnEmptySheetOffersTheTemplate()
        {
            Type("Tabelle1!A1= ");
            Assert.Equal(new[] { "Dieses Blatt ist leer.\n\nJetzt die Galnofen-Rechnungsvorlage einfügen?" }, Click("exvCreate", DialogResult.No));
            Assert.Single(Host.ActiveWorkbook.Worksheets.Cast<object>());

            Click("exvCreate", DialogResult.Yes);

            Assert.Equal("Rechnung", Host.ActiveSheet.Name);
            Assert.Empty(Inbox());
        }

        // E7: BuildJson gives the import JSON, or FEHLER: and what is missing.
        [Fact]
        public void BuildJsonGivesTheImportOrWhatIsMissing()
        {
            Click("exvTemplate");
            Assert.StartsWith("FEHLER:\nPflichtfeld nicht ausgefüllt: Absender – Firma / Name\n", (string)AddIn.BuildJson());
            Type(Filled);

            Assert.Equal("{\"schema\":\"galnofen-import/1\",\"source\":\"excel\",\"format\":\"zugferd-en16931\",\"buyerType\":\"company\",\"sellerIsSmallBusiness\":false,"
                + "\"invoice\":{\"typeCode\":\"380\",\"number\":\"\",\"issueDate\":\"" + DateTime.Today.ToString("yyyy-MM-dd") + "\",\"currency\":\"EUR\","
                + "\"seller\":{\"name\":\"Muster GmbH\",\"address\":{\"line1\":\"Hauptstr. 1\",\"postCode\":\"01067\",\"city\":\"Dresden\",\"countryCode\":\"DE\"},\"vatId\":\"DE123456789\"},"
                + "\"buyer\":{\"name\":\"Kunde AG\",\"address\":{\"line1\":\"Ring 5\",\"postCode\":\"10115\",\"city\":\"Berlin\",\"countryCode\":\"DE\"}},"
                + "\"delivery\":{\"date\":\"2026-01-15\"},\"paymentTerms\":{\"text\":\"Zahlbar innerhalb von 14 Tagen ohne Abzug.\"},"
                + "\"lines\":[{\"id\":\"1\",\"name\":\"Beispiel: Beratungsleistung\",\"quantity\":\"1\",\"unitCode\":\"HUR\",\"netPrice\":\"100\",\"vatCategory\":\"S\",\"vatRate\":\"19\"}]}}",
                (string)AddIn.BuildJson());
        }

        // E8: the active sheet as galnofen-document/1, column letters past Z in the ids.
        [Fact]
        public void BuildDocumentJsonGivesTheActiveSheet()
        {
            Type("Tabelle1!AA3=Summe");
            Assert.Equal("{\"schema\":\"galnofen-document/1\",\"source\":\"excel\",\"fileName\":\"Mappe1\",\"cells\":["
                + "{\"id\":\"Tabelle1!AA3\",\"sheet\":\"Tabelle1\",\"row\":3,\"col\":27,\"value\":\"Summe\",\"text\":\"Summe\"}]}",
                (string)AddIn.BuildDocumentJson());
        }

        // Numbers as the builder reads them: a number cell, German and plain text, thousands groups.
        [Theory]
        [InlineData("Positionen!D5=2,5", "\"netPrice\":\"2.5\"")]
        [InlineData("@Positionen!D5=1.234,56 €", "\"netPrice\":\"1234.56\"")]
        [InlineData("@Positionen!D5=1.5", "\"netPrice\":\"1.5\"")]
        [InlineData("@Positionen!D5=1.234", "\"netPrice\":\"1234\"")]
        [InlineData("@Positionen!D5=zehn", "Position 1: Einzelpreis fehlt.")]
        [InlineData("@Positionen!E5=", "Position 1: USt-Satz fehlt (z. B. 19, 7 oder 0).")]
        public void Numbers(string typed, string expected) => Assert.Contains(expected, Invoice(typed));

        // Unit labels to codes: a label in any case, a code, anything else, nothing.
        [Theory]
        [InlineData("tag", "DAY")]
        [InlineData("KGM", "KGM")]
        [InlineData("kg", "C62")]
        [InlineData("", "C62")]
        public void Units(string unit, string code) => Assert.Contains("\"unitCode\":\"" + code + "\"", Invoice("Positionen!C5=" + unit));

        // Dates as serials and as text; a date that is none is missing, a due date is left out.
        [Theory]
        [InlineData("Re_Leistungsdatum=20.01.2026", "\"delivery\":{\"date\":\"2026-01-20\"}")]
        [InlineData("@Re_Leistungsdatum=20.1.26", "\"delivery\":{\"date\":\"2026-01-20\"}")]
        [InlineData("@Re_Leistungsdatum=morgen", "Leistungsdatum fehlt oder ist kein Datum.")]
        [InlineData("@Re_Faellig=bald", "\"paymentTerms\":{\"text\":\"Zahlbar innerhalb von 14 Tagen ohne Abzug.\"}")]
        [InlineData("Re_Faellig=31.01.2026", "\"dueDate\":\"2026-01-31\"")]
        public void Dates(string typed, string expected) => Assert.Contains(expected, Invoice(typed));

        // Required fields, and the VAT id or the tax number.
        [Theory]
        [InlineData("Kauf_Ort=", "Pflichtfeld nicht ausgefüllt: Empfänger – Ort")]
        [InlineData("Verk_USt=", "Absender: USt-IdNr. oder Steuernummer angeben.")]
        [InlineData("Verk_USt=|Verk_Steuernr=12/345/67890", "\"taxNumber\":\"12/345/67890\"")]
        public void RequiredFields(string typed, string expected) => Assert.Contains(expected, Invoice(typed.Split('|')));

        // Categories: blank is S; every other one is an exemption with the reason given.
        [Fact]
        public void CategoriesAndExemptions()
        {
            Assert.DoesNotContain("vatExemptions", Invoice("Positionen!F5="));
            Type("Positionen!A6=Buch", "Positionen!B6=1", "Positionen!D6=20", "Positionen!E6=0", "Positionen!F6=e", "Re_Befreiungstext=Steuerfrei nach § 4 UStG");
            string json = (string)AddIn.BuildJson();
            Assert.Contains("\"vatCategory\":\"S\"", json);
            Assert.Contains("\"vatExemptions\":[{\"category\":\"E\",\"text\":\"Steuerfrei nach § 4 UStG\"}]", json);
        }

        // An empty row between positions is skipped, and the ids stay in sequence.
        [Fact]
        public void EmptyPositionRowsAreSkipped()
        {
            string json = Invoice("Positionen!A6= ", "Positionen!A7=Hosting", "Positionen!B7=1", "Positionen!D7=5", "Positionen!E7=19");
            Assert.Contains("{\"id\":\"2\",\"name\":\"Hosting\"", json);
            Assert.DoesNotContain("\"id\":\"3\"", json);
        }

        // The output format and the buyer type from their dropdowns.
        [Theory]
        [InlineData("Re_Format=XRechnung (XML, UBL)", "\"format\":\"xrechnung-ubl\",\"buyerType\":\"company\"")]
        [InlineData("Re_Format=XRechnung (XML, CII)|Kauf_Typ=Behörde", "\"format\":\"xrechnung-cii\",\"buyerType\":\"authority\"")]
        [InlineData("Kauf_Typ=Privatperson|Verk_Kleinunternehmer=Ja", "\"format\":\"zugferd-en16931\",\"buyerType\":\"consumer\",\"sellerIsSmallBusiness\":true")]
        public void FormatAndBuyerType(string typed, string expected) => Assert.Contains(expected, Invoice(typed.Split('|')));

        // A cell is a date where it shows one and its serial lies in range.
        [Theory]
        [InlineData("15.01.2026", "\"value\":46037,\"date\":\"2026-01-15\",\"text\":\"15.01.2026\"")]
        [InlineData("46037", "\"value\":46037,\"text\":\"46037\"")]
        [InlineData("01.01.1900", "\"value\":2,\"text\":\"01.01.1900\"")]
        public void DatesInCells(string typed, string expected)
        {
            Type("Tabelle1!A1=" + typed);
            Assert.Contains(expected, (string)AddIn.BuildDocumentJson());
        }
    }
}

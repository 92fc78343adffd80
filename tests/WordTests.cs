/*
 * Tests that drive the loaded Word add-in as a user would: ribbon clicks through Click, typed
 * steps through Program.Type, and direct calls on AddIn. They then check the messages shown, the
 * content controls and tables in the document, and the JSON that is handed over or built. Each
 * test sets up its own document state before it clicks, because a create click reads whatever the
 * active document holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Galnofen.Tests
{
    /// <summary>
    /// The Word host and the add-in come from LoadedAddIn, which is given the add-in's Connect.
    /// </summary>
    public class WordTests : LoadedAddIn<Word.Application>
    {
        public WordTests() : base(new WordAddIn.Connect()) { }

        /// <summary>
        /// Read anew on each use, so after InsertTemplateForTest opens a second document, Doc is
        /// that new active document.
        /// </summary>
        Word.Document Doc => Host.ActiveDocument;
        string Json() => AddIn.BuildJson();

        // Steps typed as the example types them: TAG=TEXT, body:, header:, footer:, textbox:, row:.
        void Type(IEnumerable<string> steps)
        {
            // A step that Program.Type cannot apply fails the test at that step, not later at a
            // confusing assertion.
            foreach (string step in steps) Assert.True(Program.Type(Doc, step));
        }

        // W2
        [Fact]
        public void TemplateInsertsTheFormOnce()
        {
            // An empty result means the first insert shows no message at all.
            Assert.Empty(Click("exvTemplate"));

            var name = Doc.SelectContentControlsByTag("Verk_Name").Item(1);
            Assert.True(name.ShowingPlaceholderText);
            Assert.Equal("Firma / Name", name.Title);
            Assert.Equal(DateTime.Today.ToString("dd.MM.yyyy"), Doc.SelectContentControlsByTag("Re_Datum").Item(1).Range.Text);
            Assert.Equal("Unternehmen", Doc.SelectContentControlsByTag("Kauf_Typ").Item(1).Range.Text);
            // The lines table is taken to be the last table in the document.
            var lines = Doc.Tables.Cast<Word.Table>().Last();
            Assert.Equal("Galnofen-Positionen", lines.Title);
            // Word ends a cell's text with "\r\a", so the expected text includes it.
            Assert.Equal("Beispiel: Beratungsleistung\r\a", lines.Cell(2, 1).Range.Text);
            // A second click only reports that the form exists, and the count below shows no new
            // document was opened.
            Assert.Equal(new[] { "Das Rechnungsformular ist in diesem Dokument bereits vorhanden." }, Click("exvTemplate"));
            Assert.Equal(1, Host.Documents.Count);
        }

        // W3: the filled form with a second position row.
        [Fact]
        public void CreateHandsTheFilledFormToGalnofen()
        {
            Click("exvTemplate");
            Type(Filled);
            // The six fields follow the six columns: name Hosting, quantity 2, unit Monat, net
            // price 12,50, VAT 19 %, tax category S.
            Type(new[] { "row:Hosting|2|Monat|12,50|19|S" });

            Assert.Empty(Click("exvCreate"));

            string json = HandedOver();
            Assert.StartsWith("{\"schema\":\"galnofen-import/1\",\"source\":\"word\"", json);
            Assert.Contains(HostingLine, json);
        }

        // W3 with a field left empty: a control that shows its placeholder reads as empty.
        [Fact]
        public void CreateWithAFieldLeftEmptyNamesIt()
        {
            Click("exvTemplate");
            // Kauf_Ort is never typed, so that control still shows its placeholder and counts as
            // empty.
            Type(Filled.Where(f => !f.StartsWith("Kauf_Ort")));

            Assert.Equal(new[] { "Bitte ergänzen Sie noch:\n\n• Pflichtfeld nicht ausgefüllt: Empfänger – Ort" }, Click("exvCreate"));
            // Nothing reaches the inbox while a required field is missing.
            Assert.Empty(Inbox());
        }

        // W4: an own document goes over as galnofen-document/1, every area read.
        [Fact]
        public void CreateHandsAnOwnDocumentOver()
        {
            Type(new[] { "body:Rechnung 17", "row:Beratung|3", "header:Muster GmbH", "footer:IBAN DE02", "textbox:Bitte zahlen" });

            Assert.Empty(Click("exvCreate"));

            string json = HandedOver();
            // Ids name the story and paragraph, with s1 for the body, s2 for the header, s3 for
            // the footer and s4 for the text box. Order counts on across all stories: body 0–4,
            // header from 5, footer from 8, text box from 11.
            Assert.StartsWith("{\"schema\":\"galnofen-document/1\",\"source\":\"word\",\"fileName\":\"Dokument1\",\"blocks\":[{\"id\":\"s1p0\",\"text\":\"Rechnung 17\",\"area\":\"body\",\"order\":0},", json);
            Assert.Contains("{\"id\":\"s1t1r1c2p0\",\"text\":\"3\",\"area\":\"body\",\"order\":2,\"table\":1,\"row\":1,\"col\":2,\"paraInCell\":0}", json);
            Assert.Contains("{\"id\":\"s2p0\",\"text\":\"Muster GmbH\",\"area\":\"header\",\"order\":5}", json);
            Assert.Contains("{\"id\":\"s3p0\",\"text\":\"IBAN DE02\",\"area\":\"footer\",\"order\":8}", json);
            Assert.EndsWith("{\"id\":\"s4p0\",\"text\":\"Bitte zahlen\",\"area\":\"textbox\",\"order\":11},{\"id\":\"s4end\",\"text\":\"\",\"area\":\"textbox\",\"order\":12}]}", json);
        }

        // W4 on an empty document: only the offer of the form; Ja inserts it.
        [Fact]
        public void CreateOnAnEmptyDocumentOffersTheForm()
        {
            // Answering No leaves the document without the form, as the count below shows.
            Assert.Equal(new[] { "Dieses Dokument ist leer.\n\nJetzt das Galnofen-Rechnungsformular einfügen?" }, Click("exvCreate", DialogResult.No));
            Assert.Equal(0, Doc.SelectContentControlsByTag("Verk_Name").Count);

            Click("exvCreate", DialogResult.Yes);

            Assert.Equal(1, Doc.SelectContentControlsByTag("Verk_Name").Count);
            // Inserting the form through the offer hands nothing over.
            Assert.Empty(Inbox());
        }

        // W7: BuildJson gives the import JSON; with no document open, it says so.
        [Fact]
        public void BuildJsonGivesTheImportOrSaysNoDocumentIsOpen()
        {
            Click("exvTemplate");
            Type(Filled);
            // Kauf_Typ reads Unternehmen, so buyerType comes out as company.
            Assert.StartsWith("{\"schema\":\"galnofen-import/1\",\"source\":\"word\",\"format\":\"zugferd-en16931\",\"buyerType\":\"company\"", Json());

            Doc.Close();

            // With no document open, the text reports the error instead of throwing.
            Assert.Equal("FEHLER:\nKein Dokument geöffnet.", Json());
        }

        // W8: cell ids, and paragraphs and line breaks in a cell numbered within it.
        [Fact]
        public void BuildDocumentJsonGivesTheBlocks()
        {
            // "\r" starts a new paragraph and "\v" is a manual line break, and each becomes its
            // own block p0 to p2 within the cell. The paragraph after the table (s1p3) and the
            // body's end block (s1end) follow with empty text.
            Type(new[] { "row:Beratung\rvor Ort\vam Montag" });
            Assert.Equal("{\"schema\":\"galnofen-document/1\",\"source\":\"word\",\"fileName\":\"Dokument1\",\"blocks\":["
                + "{\"id\":\"s1t1r1c1p0\",\"text\":\"Beratung\",\"area\":\"body\",\"order\":0,\"table\":1,\"row\":1,\"col\":1,\"paraInCell\":0},"
                + "{\"id\":\"s1t1r1c1p1\",\"text\":\"vor Ort\",\"area\":\"body\",\"order\":1,\"table\":1,\"row\":1,\"col\":1,\"paraInCell\":1},"
                + "{\"id\":\"s1t1r1c1p2\",\"text\":\"am Montag\",\"area\":\"body\",\"order\":2,\"table\":1,\"row\":1,\"col\":1,\"paraInCell\":2},"
                + "{\"id\":\"s1p3\",\"text\":\"\",\"area\":\"body\",\"order\":3},{\"id\":\"s1end\",\"text\":\"\",\"area\":\"body\",\"order\":4}]}",
                (string)AddIn.BuildDocumentJson());
        }

        // W9: the form inserted for an outside caller; a document with text is left as it is.
        [Fact]
        public void InsertTemplateForTestInsertsTheForm()
        {
            Type(new[] { "body:Brief" });

            // The open document already holds text, so the form goes into a new document, and the
            // count below becomes 2.
            Assert.Equal("OK", (string)AddIn.InsertTemplateForTest());

            Assert.Equal(2, Host.Documents.Count);
            Assert.Equal(1, Doc.SelectContentControlsByTag("Verk_Name").Count);
        }

        // The lines table: found by its title, else by its first heading; too few columns.
        [Theory]
        [InlineData("title", "\"name\":\"Beispiel: Beratungsleistung\"")]
        [InlineData("heading", "\"name\":\"Beispiel: Beratungsleistung\"")]
        [InlineData("neither", "FEHLER:\nDie Positionstabelle fehlt.")]
        [InlineData("three columns", "\nDie Positionstabelle braucht 6 Spalten (Bezeichnung, Menge, Einheit, Einzelpreis netto, USt-Satz %, Steuerkategorie).")]
        public void LinesTable(string found, string expected)
        {
            Click("exvTemplate");
            Type(Filled);
            var lines = Doc.Tables.Cast<Word.Table>().Last();
            // "title" keeps only the title and "heading" keeps only the heading. "neither" removes
            // both, so no table is found. "three columns" also removes both, then appends a titled
            // table with only three columns.
            if (found != "title") lines.Title = null;
            if (found != "heading") lines.Cell(1, 1).Range.Text = "Artikel";
            if (found == "three columns")
            {
                var end = Doc.Content;
                // Collapse(0) moves the range to its end, so the new table is added after all
                // existing content.
                end.Collapse(0);
                Doc.Tables.Add(end, 2, 3).Title = "Galnofen-Positionen";
            }
            Assert.Contains(expected, Json());
        }

        // A header or footer with the same text in several stories is read once.
        [Fact]
        public void IdenticalHeadersAreReadOnce()
        {
            Type(new[] { "header:Muster GmbH", "footer:Muster GmbH" });
            // Header item 2 is the first-page header, a second story with the same text as the
            // primary header.
            var firstPage = Doc.Sections.Item(1).Headers.Item(2).Range;
            firstPage.Collapse(0);
            firstPage.InsertAfter("Muster GmbH");
            firstPage.InsertParagraphAfter();

            string json = AddIn.BuildDocumentJson();

            // A single match shows that the repeated header text is read once. The footer is
            // another area and is counted on its own.
            Assert.Single(Regex.Matches(json, "\"text\":\"Muster GmbH\",\"area\":\"header\""));
            Assert.Single(Regex.Matches(json, "\"text\":\"Muster GmbH\",\"area\":\"footer\""));
        }
    }
}

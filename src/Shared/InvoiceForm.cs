/*
 * Builds the nested dictionary an invoice import is prefilled from, and defines the entry form
 * that feeds it plus a small logo for that form. InvoiceForm.Layout names every field;
 * InvoiceBuilder.Build reads those names through IInvoiceSource.Value and normalises each value
 * with Text, Iso or Dec. It groups the values into seller, buyer, payment, terms, line and
 * exemption dictionaries. Every missing or unreadable entry is appended as a German message to the
 * caller's problems list instead of stopping the build. Logo draws its bitmap once into a static
 * cache and hands it out as an OLE picture through PictureConverter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Galnofen.Shared
{
    // Wandelt ein .NET-Bild in ein OLE-Bild um, das ein Word-Bedienfeld anzeigen kann.
    internal sealed class PictureConverter : AxHost
    {
        /// <summary>
        /// Deriving from AxHost gives access to its protected static GetIPictureDispFromPicture.
        /// The private constructor keeps the class from ever being instantiated.
        /// </summary>
        private PictureConverter() : base("") { }
        public static object ToPicture(Image image)
        {
            return AxHost.GetIPictureDispFromPicture(image);
        }
    }

    internal static class Logo
    {
        private static Image cached;
        /// <summary>
        /// Draws the 32-pixel logo on first use and reuses that bitmap afterwards. Any exception
        /// makes the method return null, so callers must handle a missing picture. If drawing
        /// fails, the cache stays null and the next call tries again.
        /// </summary>
        public static object Picture()
        {
            try
            {
                if (cached == null) cached = Draw(32);
                return PictureConverter.ToPicture(cached);
            }
            catch { return null; }
        }

        /// <summary>
        /// Shapes are laid out on a 64-unit grid and scaled by s = size / 64. For size 32, s is
        /// 0.5, so the rounded square is 32 by 32 pixels with a corner radius of 7.5. The returned
        /// bitmap is not disposed here because the cache in Picture keeps it.
        /// </summary>
        private static Image Draw(int size)
        {
            Bitmap bmp = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The literal 64f forces float division; integer division would give s = 0 for any
                // size below 64, and nothing would be drawn.
                float s = size / 64f;
                using (System.Drawing.Drawing2D.GraphicsPath path = Rounded(0, 0, 64 * s, 64 * s, 15 * s))
                using (System.Drawing.Drawing2D.LinearGradientBrush bg = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new PointF(0, 0), new PointF(size, size), Color.FromArgb(23, 64, 110), Color.FromArgb(10, 31, 61)))
                    g.FillPath(bg, path);
                // The polygon runs clockwise from the top-left. The edge from (40,15) to (46,21)
                // cuts the top-right corner, and the steps at x = 27 and x = 40 form a middle arm
                // between y = 28.5 and 35.5.
                PointF[] flap = {
                    new PointF(19*s, 15*s), new PointF(40*s, 15*s), new PointF(46*s, 21*s),
                    new PointF(46*s, 22*s), new PointF(27*s, 22*s), new PointF(27*s, 28.5f*s),
                    new PointF(40*s, 28.5f*s), new PointF(40*s, 35.5f*s), new PointF(27*s, 35.5f*s),
                    new PointF(27*s, 42*s), new PointF(46*s, 42*s), new PointF(46*s, 49*s),
                    new PointF(19*s, 49*s) };
                g.FillPolygon(Brushes.White, flap);
                // The lighter triangle fills the cut corner next to the diagonal edge.
                using (SolidBrush b1 = new SolidBrush(Color.FromArgb(156, 201, 255)))
                    g.FillPolygon(b1, new PointF[] { new PointF(40*s, 15*s), new PointF(46*s, 21*s), new PointF(40*s, 21*s) });
                // The rectangle covers exactly the middle arm (x 27 to 40, y 28.5 to 35.5), so
                // that arm shows in this blue instead of white.
                using (SolidBrush b2 = new SolidBrush(Color.FromArgb(77, 163, 255)))
                    g.FillRectangle(b2, 27*s, 28.5f*s, 13*s, 7*s);
            }
            return bmp;
        }

        /// <summary>
        /// Adds one quarter arc of diameter 2r in each corner, clockwise from the top-left at 180°,
        /// and CloseFigure joins them with straight edges. The rounding only stays inside the box
        /// while 2r is at most both w and h.
        /// </summary>
        private static System.Drawing.Drawing2D.GraphicsPath Rounded(float x, float y, float w, float h, float r)
        {
            System.Drawing.Drawing2D.GraphicsPath p = new System.Drawing.Drawing2D.GraphicsPath();
            p.AddArc(x, y, 2 * r, 2 * r, 180, 90);
            p.AddArc(x + w - 2 * r, y, 2 * r, 2 * r, 270, 90);
            p.AddArc(x + w - 2 * r, y + h - 2 * r, 2 * r, 2 * r, 0, 90);
            p.AddArc(x, y + h - 2 * r, 2 * r, 2 * r, 90, 90);
            p.CloseFigure();
            return p;
        }
    }

    // Ein Feld der Eingabemaske.
    internal sealed class Field
    {
        /// <summary>
        /// List names a value set for InvoiceForm.ListValues; null means free text. Date marks
        /// fields that Build reads through Iso rather than Text.
        /// </summary>
        public string Label, Name, Default, Hint, List;
        public bool Required, Date;
        public Field(string label, string name, string def, string hint, string list, bool required, bool date)
        {
            Label = label; Name = name; Default = def; Hint = hint; List = list; Required = required; Date = date;
        }
    }

    internal static class InvoiceForm
    {
        // Das Layout der Maske. Ein String ist eine Überschrift, ein Field ist ein Feld; nur ein Field wird auch
        // in Werte gelesen. Die Reihenfolge bestimmt die Reihenfolge auf der Seite.
        public static readonly object[] Layout = new object[] {
            "Absender (Ihr Unternehmen)",
            new Field("Firma / Name",             "Verk_Name",        "",   "",                                     null,       true,  false),
            new Field("Straße und Hausnummer",    "Verk_Strasse",     "",   "",                                     null,       true,  false),
            new Field("PLZ",                      "Verk_PLZ",         "",   "",                                     null,       true,  false),
            new Field("Ort",                      "Verk_Ort",         "",   "",                                     null,       true,  false),
            new Field("Land (Kürzel)",            "Verk_Land",        "DE", "z. B. DE, AT, CH",                     null,       true,  false),
            new Field("USt-IdNr.",                "Verk_USt",         "",   "z. B. DE123456789 – USt-IdNr. oder Steuernummer ist Pflicht", null, false, false),
            new Field("Steuernummer",             "Verk_Steuernr",    "",   "z. B. 12/345/67890",                   null,       false, false),
            new Field("E-Mail",                   "Verk_Email",       "",   "",                                     null,       false, false),
            new Field("Telefon",                  "Verk_Telefon",     "",   "",                                     null,       false, false),
            new Field("Ansprechpartner",          "Verk_Kontakt",     "",   "",                                     null,       false, false),
            new Field("Kleinunternehmer (§ 19 UStG)", "Verk_Kleinunternehmer", "Nein", "",                          "JaNein",   false, false),
            "Empfänger (Ihr Kunde)",
            new Field("Firma / Name",             "Kauf_Name",        "",   "",                                     null,       true,  false),
            new Field("Straße und Hausnummer",    "Kauf_Strasse",     "",   "",                                     null,       true,  false),
            new Field("PLZ",                      "Kauf_PLZ",         "",   "",                                     null,       true,  false),
            new Field("Ort",                      "Kauf_Ort",         "",   "",                                     null,       true,  false),
            new Field("Land (Kürzel)",            "Kauf_Land",        "DE", "",                                     null,       true,  false),
            new Field("USt-IdNr.",                "Kauf_USt",         "",   "",                                     null,       false, false),
            new Field("E-Mail",                   "Kauf_Email",       "",   "Hierhin wird die Rechnung später gesendet", null,  false, false),
            new Field("Leitweg-ID",               "Kauf_Leitweg",     "",   "Nur bei Behörden (Pflicht für XRechnung)", null,   false, false),
            new Field("Kundennummer",             "Kauf_Kundennr",    "",   "",                                     null,       false, false),
            new Field("Art des Empfängers",       "Kauf_Typ",         "Unternehmen", "",                          "Empfaenger", false, false),
            "Rechnung",
            new Field("Rechnungsdatum",           "Re_Datum",         "",   "",                                     null,       true,  true),
            new Field("Rechnungsnummer",          "Re_Nummer",        "",   "Leer lassen: Galnofen vergibt die Nummer beim Festschreiben", null, false, false),
            new Field("Leistungsdatum",           "Re_Leistungsdatum","",   "Datum der Lieferung oder Leistung (Pflicht nach § 14 UStG)", null, true, true),
            new Field("Zahlbar bis",              "Re_Faellig",       "",   "",                                     null,       false, true),
            new Field("Zahlungsbedingungen",      "Re_Zahlungsbedingung", "Zahlbar innerhalb von 14 Tagen ohne Abzug.", "", null, false, false),
            new Field("Währung",                  "Re_Waehrung",      "EUR", "",                                    null,       true,  false),
            new Field("Bestellnummer des Kunden", "Re_Bestellnr",     "",   "",                                     null,       false, false),
            new Field("Grund der Steuerbefreiung","Re_Befreiungstext","",   "Nur bei Positionen mit Kategorie E, AE, K, G, O", null,  false, false),
            new Field("Ausgabeformat",            "Re_Format",        "ZUGFeRD (PDF mit XML)", "", "Format",          true,  false),
            "Zahlung",
            new Field("IBAN",                     "Zahl_IBAN",        "", "",                                        null,       false, false),
            new Field("BIC",                      "Zahl_BIC",         "", "",                                        null,       false, false),
            new Field("Kontoinhaber",             "Zahl_Kontoinhaber","", "",                                        null,       false, false),
        };

        /// <summary>
        /// UnitLabels and UnitCodes are parallel arrays: UnitCode maps a label to the code at the
        /// same index, so both must keep the same length and order.
        /// </summary>
        public static readonly string[] UnitLabels =
            { "Stück", "Stunde", "Tag", "Monat", "Pauschale", "Kilogramm", "Meter", "Liter", "Quadratmeter", "Kilometer" };
        public static readonly string[] UnitCodes =
            { "C62", "HUR", "DAY", "MON", "LS", "KGM", "MTR", "LTR", "MTK", "KMT" };
        public static readonly string[] Categories = { "S", "Z", "E", "AE", "K", "G", "O" };
        /// <summary>
        /// The headings follow the column order that Build reads from each row: 0 name, 1 quantity,
        /// 2 unit, 3 net price, 4 rate, 5 category.
        /// </summary>
        public static readonly string[] LineHeads =
            { "Bezeichnung", "Menge", "Einheit", "Einzelpreis netto", "USt-Satz %", "Steuerkategorie" };

        /// <summary>
        /// A null or unknown key falls to the default branch and yields an empty array rather than
        /// null.
        /// </summary>
        public static string[] ListValues(string list)
        {
            switch (list)
            {
                case "JaNein":    return new[] { "Ja", "Nein" };
                case "Empfaenger":return new[] { "Unternehmen", "Behörde", "Privatperson" };
                case "Format":    return new[] { "ZUGFeRD (PDF mit XML)", "XRechnung (XML, CII)", "XRechnung (XML, UBL)" };
                default:          return new string[0];
            }
        }

        /// <summary>
        /// Searches Layout linearly and skips the heading strings. For example, "Verk_PLZ" gives
        /// "Absender – PLZ". A name not found in Layout is returned unchanged, still without a
        /// prefix. A null name throws at StartsWith.
        /// </summary>
        public static string LabelOf(string name)
        {
            string prefix = name.StartsWith("Verk_") ? "Absender – " : (name.StartsWith("Kauf_") ? "Empfänger – " : "");
            foreach (object it in Layout)
            {
                Field f = it as Field;
                if (f != null && f.Name == name) return prefix + f.Label;
            }
            return name;
        }

        /// <summary>
        /// An empty label becomes C62. Otherwise a case-insensitive label match wins, so "stunde"
        /// gives HUR. Failing that, a two- or three-character uppercase code is kept as given, so
        /// "H87" passes. Anything else, such as "pcs", falls back to C62. A null label throws.
        /// </summary>
        public static string UnitCode(string label)
        {
            if (label.Length == 0) return "C62";
            for (int i = 0; i < UnitLabels.Length; i++)
                if (string.Equals(UnitLabels[i], label, StringComparison.OrdinalIgnoreCase)) return UnitCodes[i];
            return System.Text.RegularExpressions.Regex.IsMatch(label, "^[A-Z0-9]{2,3}$") ? label : "C62";
        }
    }

    // Liest die Werte einer Quelle und setzt daraus die Vorbelegung für den Import zusammen.
    internal static class InvoiceBuilder
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Doubles are written invariantly with at most six decimals and no grouping: 3.0 gives
        /// "3", and 0.1234567 gives "0.123457". Other values are converted invariantly and trimmed.
        /// Null gives an empty string.
        /// </summary>
        public static string Text(object v)
        {
            if (v == null) return "";
            if (v is double) return ((double)v).ToString("0.######", Inv);
            return Convert.ToString(v, Inv).Trim();
        }

        /// <summary>
        /// A double is treated as an OLE Automation date serial. A string must match one of the
        /// listed formats exactly. Anything else returns an empty string, which Build reports as a
        /// missing date. Two-digit years follow the invariant culture's century rule.
        /// </summary>
        public static string Iso(object v)
        {
            if (v == null) return "";
            if (v is double) return DateTime.FromOADate((double)v).ToString("yyyy-MM-dd", Inv);
            string s = Convert.ToString(v, Inv).Trim();
            string[] formats = { "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd", "dd.MM.yy", "d.M.yy" };
            DateTime d;
            return DateTime.TryParseExact(s, formats, Inv, DateTimeStyles.None, out d) ? d.ToString("yyyy-MM-dd", Inv) : "";
        }

        /// <summary>
        /// Returns a normalised invariant number string, or an empty string when the input cannot
        /// be read.
        /// </summary>
        public static string Dec(object v)
        {
            if (v == null) return "";
            decimal value;
            if (v is double)
            {
                // The explicit decimal cast throws OverflowException for NaN, infinity or values
                // beyond decimal's range; this is not caught here.
                value = (decimal)(double)v;
            }
            else
            {
                // Currency and percent signs and both kinds of space are stripped, so "19 %"
                // parses as 19.
                string s = Convert.ToString(v, Inv).Replace("€", "").Replace("%", "").Replace("\u00A0", "").Replace(" ", "").Trim();
                if (s.Length == 0) return "";
                // With a comma present, dots count as thousands separators and the comma as the
                // decimal point: "1.234,5" becomes "1234.5". Without a comma, only dots that split
                // exact groups of three digits are dropped: "1.234.567" becomes "1234567", and
                // "1.234" becomes "1234", but "1.5" stays 1.5.
                if (s.IndexOf(',') >= 0) s = s.Replace(".", "").Replace(',', '.');
                else if (Regex.IsMatch(s, @"^-?\d{1,3}(\.\d{3})+$")) s = s.Replace(".", "");
                if (!decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Inv, out value)) return "";
            }
            string result = value.ToString("0.######", Inv);
            // A tiny negative value that rounds away at six decimals would print as "-0", so it is
            // mapped to "0".
            return result == "-0" ? "0" : result;
        }

        /// <summary>
        /// Leaves null or empty values out entirely, so optional keys are absent instead of present
        /// with an empty string.
        /// </summary>
        private static void Put(Dictionary<string, object> d, string key, string value)
        {
            if (!string.IsNullOrEmpty(value)) d[key] = value;
        }

        /// <summary>
        /// Name and countryCode are always written, even when empty. Street, postcode, city and VAT
        /// id appear only when filled. The VAT id loses its spaces and is uppercased, so "de 123"
        /// becomes "DE123".
        /// </summary>
        private static Dictionary<string, object> Party(IInvoiceSource src, string prefix)
        {
            Dictionary<string, object> p = new Dictionary<string, object>();
            p["name"] = Text(src.Value(prefix + "_Name"));
            Dictionary<string, object> a = new Dictionary<string, object>();
            Put(a, "line1", Text(src.Value(prefix + "_Strasse")));
            Put(a, "postCode", Text(src.Value(prefix + "_PLZ")));
            Put(a, "city", Text(src.Value(prefix + "_Ort")));
            a["countryCode"] = Text(src.Value(prefix + "_Land")).ToUpperInvariant();
            p["address"] = a;
            Put(p, "vatId", Text(src.Value(prefix + "_USt")).Replace(" ", "").ToUpperInvariant());
            string email = Text(src.Value(prefix + "_Email"));
            // The email becomes an electronic address tagged with scheme EM. For the seller, the
            // same value is also used as the contact email in Build.
            if (email.Length > 0) p["electronicAddress"] = new Dictionary<string, object>
            {
                { "value", email }, { "scheme", "EM" }
            };
            return p;
        }

        // Fügt alle ausgefüllten Felder zu einer Vorbelegung zusammen und sammelt dabei, was fehlt.
        public static Dictionary<string, object> Build(IInvoiceSource src, string source, List<string> problems)
        {
            // Every plain-text field is read through this helper, so it is trimmed and formatted
            // by Text.
            Func<string, string> v = name => Text(src.Value(name));

            Dictionary<string, object> prefill = new Dictionary<string, object>();
            Dictionary<string, object> invoice = new Dictionary<string, object>();

            prefill["schema"] = "galnofen-import/1";
            prefill["source"] = source;
            string format = v("Re_Format");
            // A value starting with "XRechnung" maps to the UBL variant when it contains "UBL",
            // and to CII otherwise. Anything else, including an empty value, gives
            // zugferd-en16931.
            prefill["format"] = format.StartsWith("XRechnung", StringComparison.OrdinalIgnoreCase)
                ? (format.IndexOf("UBL", StringComparison.OrdinalIgnoreCase) >= 0 ? "xrechnung-ubl" : "xrechnung-cii")
                : "zugferd-en16931";
            string typ = v("Kauf_Typ");
            // Only the exact list texts "Behörde" and "Privatperson" change the type; every other
            // value, including empty, counts as a company.
            prefill["buyerType"] = typ == "Behörde" ? "authority" : (typ == "Privatperson" ? "consumer" : "company");
            prefill["sellerIsSmallBusiness"] = (v("Verk_Kleinunternehmer") == "Ja");
            Put(prefill, "customerNumber", v("Kauf_Kundennr"));

            // The type code is fixed for every invoice this builder produces. The number is
            // written even when empty, unlike the optional keys set through Put.
            invoice["typeCode"] = "380";
            invoice["number"] = v("Re_Nummer");
            string issue = Iso(src.Value("Re_Datum"));
            // The issue date is still written as an empty string after the problem is logged, so
            // the prefill keeps its shape.
            if (issue.Length == 0) problems.Add("Rechnungsdatum fehlt oder ist kein Datum.");
            invoice["issueDate"] = issue;
            invoice["currency"] = v("Re_Waehrung").ToUpperInvariant();
            Put(invoice, "buyerReference", v("Kauf_Leitweg"));
            Put(invoice, "orderReference", v("Re_Bestellnr"));

            Dictionary<string, object> seller = Party(src, "Verk");
            Dictionary<string, object> sellerContact = new Dictionary<string, object>();
            Put(sellerContact, "name", v("Verk_Kontakt"));
            Put(sellerContact, "phone", v("Verk_Telefon"));
            Put(sellerContact, "email", v("Verk_Email"));
            // The contact block is added only when at least one of name, phone or email is filled.
            if (sellerContact.Count > 0) seller["contact"] = sellerContact;
            Put(seller, "taxNumber", v("Verk_Steuernr"));

            invoice["seller"] = seller;
            invoice["buyer"] = Party(src, "Kauf");

            // Die Pflichtangaben: Hier wird sofort vorgetragen, was fehlt.
            string[] required = new[]
            {
                "Verk_Name", "Verk_Strasse", "Verk_PLZ", "Verk_Ort", "Verk_Land",
                "Kauf_Name", "Kauf_Strasse", "Kauf_PLZ", "Kauf_Ort", "Kauf_Land", "Re_Waehrung"
            };
            foreach (string r in required)
                if (v(r).Length == 0) problems.Add("Pflichtfeld nicht ausgefüllt: " + InvoiceForm.LabelOf(r));
            // The seller needs at least one of VAT id or tax number; the message appears only when
            // both are empty.
            if (v("Verk_USt").Length == 0 && v("Verk_Steuernr").Length == 0)
                problems.Add("Absender: USt-IdNr. oder Steuernummer angeben.");

            string servDate = Iso(src.Value("Re_Leistungsdatum"));
            if (servDate.Length == 0) problems.Add("Leistungsdatum fehlt oder ist kein Datum.");
            if (servDate.Length > 0) { Dictionary<string, object> del = new Dictionary<string, object>(); del["date"] = servDate; invoice["delivery"] = del; }

            // Spaces are removed and letters uppercased before the IBAN is checked. Without an
            // IBAN, BIC and account holder are ignored and no payment block is written.
            string iban = v("Zahl_IBAN").Replace(" ", "").ToUpperInvariant();
            if (iban.Length > 0)
            {
                Dictionary<string, object> ct = new Dictionary<string, object>();
                ct["iban"] = iban;
                Put(ct, "bic", v("Zahl_BIC").Replace(" ", "").ToUpperInvariant());
                Put(ct, "accountName", v("Zahl_Kontoinhaber"));
                Dictionary<string, object> pay = new Dictionary<string, object>();
                pay["meansCode"] = "58";
                pay["creditTransfers"] = new List<object> { ct };
                invoice["payment"] = pay;
            }
            // The terms block appears when there is a terms text, a parsable due date, or both. An
            // unparsable due date is dropped silently, not reported.
            Dictionary<string, object> terms = new Dictionary<string, object>();
            Put(terms, "text", v("Re_Zahlungsbedingung"));
            Put(terms, "dueDate", Iso(src.Value("Re_Faellig")));
            if (terms.Count > 0) invoice["paymentTerms"] = terms;

            List<object> lines = new List<object>();
            HashSet<string> cats = new HashSet<string>();
            // When Lines returns null, no line is checked and the "no position" message is not
            // raised, but an empty lines list is still written.
            List<object[]> rows = src.Lines(problems);
            if (rows != null)
            {
                int n = 0;
                foreach (object[] row in rows)
                {
                    // Every row is indexed up to 5 in the LineHeads order, so a row with fewer
                    // than six cells throws IndexOutOfRangeException.
                    string name = Text(row[0]);
                    string qty = Dec(row[1]);
                    string price = Dec(row[3]);
                    // A blank row does not advance n, so numbering stays consecutive. Rows A,
                    // blank, B get ids 1 and 2, and the messages use the same numbers.
                    if (name.Length == 0 && qty.Length == 0 && price.Length == 0) continue; // leere Zeile überspringen
                    n++;
                    string tag = "Position " + n + ": ";
                    if (name.Length == 0)  problems.Add(tag + "Bezeichnung fehlt.");
                    if (qty.Length == 0)   problems.Add(tag + "Menge fehlt.");
                    if (price.Length == 0) problems.Add(tag + "Einzelpreis fehlt.");
                    string rate = Dec(row[4]);
                    // A missing rate is reported, but the line is still written with rate "0".
                    if (rate.Length == 0) problems.Add(tag + "USt-Satz fehlt (z. B. 19, 7 oder 0).");
                    string cat = Text(row[5]).ToUpperInvariant();
                    // An empty category defaults to S. The value is not checked against
                    // Categories, so any text is passed through uppercased.
                    if (cat.Length == 0) cat = "S";
                    cats.Add(cat);

                    Dictionary<string, object> line = new Dictionary<string, object>();
                    line["id"] = n.ToString(Inv);
                    line["name"] = name;
                    line["quantity"] = qty;
                    line["unitCode"] = InvoiceForm.UnitCode(Text(row[2]));
                    line["netPrice"] = price;
                    line["vatCategory"] = cat;
                    line["vatRate"] = rate.Length == 0 ? "0" : rate;
                    lines.Add(line);
                }
                if (n == 0) problems.Add("Es ist keine Position eingetragen.");
            }
            invoice["lines"] = lines;

            string exemptionText = v("Re_Befreiungstext");
            List<object> exemptions = new List<object>();
            // Produces one entry per distinct category other than S. Lines with S, Z, Z and E give
            // entries for Z and E only, each carrying the same exemption text. Their order follows
            // HashSet enumeration, which is not guaranteed to match the line order.
            foreach (string cat in cats)
            {
                if (cat == "S") continue;
                Dictionary<string, object> e = new Dictionary<string, object>();
                e["category"] = cat;
                Put(e, "text", exemptionText);
                exemptions.Add(e);
            }
            if (exemptions.Count > 0) invoice["vatExemptions"] = exemptions;

            // The result is returned even when problems were recorded; the caller decides from the
            // list whether to use it.
            prefill["invoice"] = invoice;
            return prefill;
        }
    }
}

/*
 * Builds Excel strings: cell ranges on the Listen sheet for named lists, and date and money number
 * formats assembled from the application's regional settings, so they match the local separators
 * and letters.
 */
using Galnofen.Shared;
using System;

namespace Galnofen.ExcelAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Unknown list names return null.
        /// </summary>
        private static string ListRange(string list)
        {
            switch (list)
            {
                case "JaNein":     return "=Listen!$B$1:$B$2";
                case "Empfaenger": return "=Listen!$C$1:$C$3";
                case "Format":     return "=Listen!$D$1:$D$3";
                default:           return null;
            }
        }

        private string LocalDateFormat()
        {
            string day   = Convert.ToString(app.International[21]);
            string month = Convert.ToString(app.International[20]);
            string year  = Convert.ToString(app.International[19]);
            // Each letter is repeated, so day "d", month "m", year "y" give "dd.mm.yyyy".
            return day + day + "." + month + month + "." + year + year + year + year;
        }

        private string MoneyFormat()
        {
            string decimalSeparator   = Convert.ToString(app.International[3]);
            string thousandsSeparator = Convert.ToString(app.International[4]);
            // Decimal "," and thousands "." give "#.##0,00".
            return "#" + thousandsSeparator + "##0" + decimalSeparator + "00";
        }
    }
}

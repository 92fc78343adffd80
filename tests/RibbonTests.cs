using System.Linq;
using System.Xml.Linq;
using Xunit;

// Message boxes are modal and Windows Forms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galnofen.Tests
{
    public class RibbonTests
    {
        // E1 / W1: the ribbon Office asks for names the four buttons, and every callback it
        // names is a method of the add-in's Connect.
        [Theory]
        [InlineData(typeof(ExcelAddIn.Connect))]
        [InlineData(typeof(WordAddIn.Connect))]
        public void RibbonNamesFourButtonsWithCallbacksConnectHas(System.Type connect)
        {
            dynamic addIn = System.Activator.CreateInstance(connect);
            XNamespace ns = "http://schemas.microsoft.com/office/2009/07/customui";
            var buttons = XDocument.Parse((string)addIn.GetCustomUI("Microsoft.Excel.Workbook")).Descendants(ns + "button").ToList();

            Assert.Equal(new[] { "exvCreate", "exvTemplate", "exvOpen", "exvArchive" }, buttons.Select(b => (string)b.Attribute("id")));
            foreach (var callback in buttons.SelectMany(b => new[] { b.Attribute("onAction"), b.Attribute("getImage") }).Where(a => a != null))
                Assert.NotNull(connect.GetMethod(callback.Value, new[] { typeof(object) }));
        }

        // E1 / W1: loaded, the add-in hands itself to Office's add-in object; unloaded, it lets
        // the application go.
        [Theory]
        [InlineData(typeof(ExcelAddIn.Connect), typeof(Excel.Application))]
        [InlineData(typeof(WordAddIn.Connect), typeof(Word.Application))]
        public void LoadHandsTheAddInOverAndDisconnectLetsGo(System.Type connect, System.Type host)
        {
            dynamic addIn = System.Activator.CreateInstance(connect);
            var comAddIn = new Office.COMAddIn();
            System.Array custom = new object[0];

            addIn.OnConnection(System.Activator.CreateInstance(host), 0, comAddIn, ref custom);
            Assert.Same(addIn, comAddIn.Object);
            Assert.StartsWith("{\"schema\":\"galnofen-document/1\"", (string)addIn.BuildDocumentJson());

            addIn.OnDisconnection(0, ref custom);
            Assert.StartsWith("AUSNAHME:", (string)addIn.BuildDocumentJson());
        }
    }
}

// Stand-ins for the two objects of Office's own that an add-in is handed: the COM add-in object
// (OnConnection's addInInst, whose Object the add-in sets) and a ribbon control (the argument of
// a ribbon callback, whose Id is the button id). Not Office.
namespace Office
{
    public class COMAddIn
    {
        public object Object { get; set; }
    }

    // The font set on an Excel or a Word range: it only holds what is set.
    public class Font
    {
        public object Size { get; set; }
        public object Bold { get; set; }
        public object Italic { get; set; }
        public object Color { get; set; }
    }

    public class RibbonControl
    {
        public RibbonControl(string id) { Id = id; }
        public string Id { get; }
    }
}

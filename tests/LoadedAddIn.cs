using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Galnofen.Tests
{
    // An add-in loaded into a stand-in host as Office loads it.
    public abstract class LoadedAddIn<THost> : GalnofenHome where THost : new()
    {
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

using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // ---------- writing helpers ----------
private static object EndRange(dynamic doc)
{
    dynamic r = doc.Content;
    // Collapsing to the end moves the range after existing content, so text is added there.
    r.Collapse(wdCollapseEnd);
    return r;
}

/// <summary>
/// Each call appends one paragraph after the document's last content; calls stack in call order.
/// Bold is passed to Word as 1 or 0, and italics are always cleared.
/// </summary>
private static void Paragraph(dynamic doc, string text, float size, bool bold, int color,
                              float spaceBefore, float spaceAfter)
{
    dynamic r = EndRange(doc);
    r.InsertAfter(text);
    r.Font.Size = size;
    r.Font.Bold = bold ? 1 : 0;
    r.Font.Italic = 0;
    r.Font.Color = color;
    r.ParagraphFormat.SpaceBefore = spaceBefore;
    r.ParagraphFormat.SpaceAfter = spaceAfter;
    // Closes the paragraph so the next call starts a new one.
    r.InsertParagraphAfter();
}
    }
}

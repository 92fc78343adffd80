using System;
using System.Collections.Generic;
using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        static Dictionary<string, object> ReadDocument(dynamic doc)
        {
            var state = new ReadState();
            foreach (dynamic obj in doc.StoryRanges)
            {
                dynamic story = obj;
                // Walk the linked story ranges. The guard stops a chain that never
                // ends and stops reading once enough blocks have been collected.
                int guard = 0;
                while (story != null && guard++ < 500 && state.Blocks.Count < Handover.MaxItems)
                {
                    // Story types that AreaOf maps to null are skipped but still followed to their
                    // next linked range.
                    string area = AreaOf((int)story.StoryType);
                    if (area != null)
                    {
                        var key = area + "|" + (string)story.Text;
                        // Body and text-box stories are always read; any other area is read only
                        // the first time its area and text pair is seen, so identical headers or
                        // footers repeated across sections add no duplicate blocks.
                        if (area == "body" || area == "textbox" || state.SeenStories.Add(key))
                        {
                            ReadStory(story, area, state);
                        }
                    }
                    // A failing NextStoryRange read ends the chain instead of aborting the whole
                    // document.
                    try { story = story.NextStoryRange; } catch { story = null; }
                }
            }
            // Shapes anchored in headers and footers are reached through the
            // first section's first header.
            try { ReadShapes(doc.Sections.Item(1).Headers.Item(1).Shapes, state); } catch { }
            // Shape text boxes / callouts live in the drawing layer, not in the
            // document story ranges, so enumerate the shapes collection separately.
            try { ReadShapes(doc.Shapes, state); } catch { }

            // The collected blocks are attached under the "blocks" key of the handover dictionary.
            Dictionary<string, object> result = Handover.NewDocument("word", Convert.ToString(doc.Name));
            result["blocks"] = state.Blocks;
            return result;
        }

        static void ReadShapes(dynamic shapes, ReadState state)
        {
            foreach (dynamic shape in shapes)
            {
                // A shape without a text frame, or one that fails to answer, is skipped.
                try
                {
                    if (Convert.ToBoolean(shape.TextFrame.HasText)) ReadStory(shape.TextFrame.TextRange, "textbox", state);
                }
                catch { }
            }
        }
    }
}

using System;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Task;
using RalveZo.Revit.UI;

namespace RalveZo.Glyph.UI.Web2.Pages
{
    /// <summary>
    /// The dockable pane Revit shows for Glyph: a floating window hosting the Glyph page.
    /// </summary>
    public class GlyphDockablePane : EvolveDockablePaneWindow
    {
        public static readonly Guid PaneGuid = new Guid("6f4a6a83-2b1c-4b5e-9d0b-5a7d2c1e9f31");

        public GlyphDockablePane(GlyphItemList glyphItemList, IRevitBlazorConnector connector) : base(100, 100, 800, 420)
        {
            Content = new GlyphPage(glyphItemList, connector, false, false);
        }

        public override Guid PageGuid => PaneGuid;

        public override void Dispose()
        {
            Content = null;
        }
    }
}

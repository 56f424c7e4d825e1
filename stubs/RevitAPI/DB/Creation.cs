// Stand-in for the Autodesk Revit API (not Autodesk's code): the document's creation calls. Each adds
// an element that later calls and collectors find.
namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        private readonly Autodesk.Revit.DB.Document document;

        internal Document(Autodesk.Revit.DB.Document document) => this.document = document;

        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            document.RequireTransaction();
            ModelCurve mc = document.Add(new ModelLine { location = new LocationCurve(curve), SketchPlane = sketchPlane }, BuiltInCategory.OST_Lines);
            mc.SetNameInternal("Model Lines");
            return mc;
        }

        public DetailCurve NewDetailCurve(View view, Curve curve)
        {
            document.RequireTransaction();
            DetailCurve dc = document.Add(new DetailLine { location = new LocationCurve(curve), OwnerViewId = view.Id }, BuiltInCategory.OST_Lines);
            dc.SetNameInternal("Detail Lines");
            return dc;
        }
    }
}

// Stand-in for the Autodesk Revit API (not Autodesk's code): members the tag helper TagElement uses (it comes into
// the build with CommandHelpers, which the view commands need): rebar, fabrication parts, subelements, railing paths.
// The stand-in's elements have no subelements; its fabrication parts are hosted only when the model says so.
namespace Autodesk.Revit.DB.Structure
{
    public partial class Rebar : Element { }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Railing
    {
        internal List<Curve> path = new List<Curve>();

        /// <summary>The curves the railing runs along.</summary>
        public IList<Curve> GetPath() => path.ToList();
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>A part of an element that can be referenced on its own (a bar of a rebar set, ...).</summary>
    public partial class Subelement
    {
        private readonly Element element;
        private readonly int index;

        internal Subelement(Element element, int index)
        {
            this.element = element;
            this.index = index;
        }

        public Element Element => element;
        public Reference GetReference() => Reference.To(element, "sub:" + index, ElementReferenceType.REFERENCE_TYPE_SUBELEMENT);
    }

    public partial class Element
    {
        /// <summary>The element's subelements (the stand-in's elements have none).</summary>
        public IList<Subelement> GetSubelements() => new List<Subelement>();
    }

    public partial class FabricationHostedInfo
    {
        internal FabricationHostedInfo(ElementId hostId) => HostId = hostId;
        public ElementId HostId { get; }
    }

    public partial class FabricationPart : Element
    {
        internal ElementId fabricationHostId = ElementId.InvalidElementId;

        /// <summary>What the part hangs from or is attached to; null for a part that is not hosted.</summary>
        public FabricationHostedInfo GetHostedInfo() => fabricationHostId == ElementId.InvalidElementId ? null : new FabricationHostedInfo(fabricationHostId);
    }
}

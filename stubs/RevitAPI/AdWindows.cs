// Stand-in for Autodesk.Windows (AdWindows.dll), Revit's ribbon control library: only the ribbon
// control's dispatcher that add-ins use to run code on Revit's UI thread.
namespace Autodesk.Windows
{
    public static partial class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public partial class RibbonControl
    {
        /// <summary>Revit's UI thread dispatcher; this host has no WPF dispatcher, so there is none.</summary>
        public System.Windows.Threading.Dispatcher Dispatcher => null;
    }
}

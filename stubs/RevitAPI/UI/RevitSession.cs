// Stand-in for the Revit program itself (not part of Revit's API): what Revit does around an add-in.
// It starts a session, loads an add-in from its .addin manifest and calls OnStartup, keeps the ribbon,
// and runs the external events that add-ins raise when the host gives it idle time.
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public partial class RevitSession
    {
        internal static readonly Queue<ExternalEvent> RaisedEvents = new Queue<ExternalEvent>();
        private readonly List<(IExternalApplication App, UIControlledApplication Controlled)> addIns = new List<(IExternalApplication, UIControlledApplication)>();

        public RevitSession(string versionNumber = "2025")
        {
            Application application = new Application { VersionNumber = versionNumber };
            UIApplication = new UIApplication(application);
            Current = this;
        }

        public static RevitSession Current { get; private set; }
        public UIApplication UIApplication { get; }
        public Application Application => UIApplication.Application;
        public Ribbon Ribbon { get; } = new Ribbon();

        /// <summary>Loads the external application named in a .addin manifest and calls its OnStartup.</summary>
        public (IExternalApplication Application, Result Result) LoadAddIn(string manifestPath)
        {
            XElement addIn = XDocument.Load(manifestPath).Root.Elements("AddIn").First(e => (string)e.Attribute("Type") == "Application");
            string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), (string)addIn.Element("Assembly"));
            Guid id = Guid.Parse((string)addIn.Element("AddInId") ?? (string)addIn.Element("ClientId"));
            string name = (string)addIn.Element("Name");
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            IExternalApplication app = (IExternalApplication)Activator.CreateInstance(assembly.GetType((string)addIn.Element("FullClassName"), true));
            AddInId addInId = new AddInId(id, name);
            UIApplication.ActiveAddInId = addInId;
            UIControlledApplication controlled = new UIControlledApplication(UIApplication, addInId);
            Result result = Result.Failed;
            ApiContext.Run(() => result = app.OnStartup(controlled));
            addIns.Add((app, controlled));
            return (app, result);
        }

        /// <summary>Calls OnShutdown of every loaded add-in.</summary>
        public void Shutdown()
        {
            foreach ((IExternalApplication app, UIControlledApplication controlled) in addIns)
                ApiContext.Run(() => app.OnShutdown(controlled));
            addIns.Clear();
        }

        /// <summary>Idle time: runs the handlers of raised external events until none is pending. Returns how many ran.</summary>
        public int ProcessIdle(int maxEvents = 10000)
        {
            int ran = 0;
            while (ran < maxEvents)
            {
                ExternalEvent next;
                lock (RaisedEvents)
                {
                    if (RaisedEvents.Count == 0) break;
                    next = RaisedEvents.Dequeue();
                }
                next.Run(UIApplication);
                ran++;
            }
            return ran;
        }

        /// <summary>Idle time until the condition holds or the time is up, waiting for events raised by other threads.</summary>
        public bool ProcessIdleUntil(Func<bool> done, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!done())
            {
                if (ProcessIdle() == 0)
                    lock (RaisedEvents)
                    {
                        if (RaisedEvents.Count == 0 && !done() && DateTime.UtcNow < end)
                            System.Threading.Monitor.Wait(RaisedEvents, 50);
                    }
                if (DateTime.UtcNow >= end) return done();
            }
            return true;
        }
    }
}

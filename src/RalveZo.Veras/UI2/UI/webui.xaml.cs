/*
 * Hosts a web UI in a WPF window owned by a native host window and connects it to the host model.
 * WebUI sets the owner, the title data and the styling, then places a WebUiPage in its content.
 * The page creates a WebView2 with a cache folder, loads the UI and receives JSON messages, each
 * holding an action and a payload. Handlers capture previews, export the model, save renders, pick
 * folders or read the MAC address. Results go back as dispatchWebViewEvent or storage setItem
 * scripts run through the UI dispatcher, and failures go to a shared warning dialog or a
 * DomainError message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RalveZo.Veras.Core;
using RalveZo.Veras.Common;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Interop;

namespace RalveZo.Veras.UI2.UI
{
    /// <summary>
    /// Interaction logic for WebUI.xaml
    /// </summary>
    public partial class WebUI : Window
    {
        /// <summary>
        /// Each constructor call sets this, so it points to the most recently created window.
        /// SetRenderFolderPath uses it as the owner of the folder dialog.
        /// </summary>
        public static WebUI Instance { get; private set; }

        public WebUI(ImageCapture imageCapture, IViewMonitoring viewMonitoring, ModelExport modelExport, IntPtr windowHandle, DotNetBaseApp baseApp, string appName, string appVersion, string parentAppVersion)
        {
            // store reference to this ui instance
            WebUI.Instance = this;

            // AppendBaseAppToName adds " | " and a label for the two base app values it checks.
            // Any other value leaves the name unchanged.
            appName = AppendBaseAppToName(baseApp, appName);

            this.DataContext = new WebUIViewModel(appName, appVersion);

            // WindowInteropHelper lets this WPF window take the native host window handle as its
            // owner, which ties it to that window. Owner is set here, before the window is shown.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = windowHandle;
            InitializeComponent();


            // The page gets all the host services and does all the web view work; this window only
            // frames it.
            mainwindow.Content = new WebUiPage(baseApp, parentAppVersion, imageCapture, viewMonitoring, modelExport);

        }

        private void mainwindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every resize, including maximize and restore. It walks the RalveZoWindowStyle
        /// resource to its template setter, the one whose property type is named ControlTemplate.
        /// It then looks up mainGrid inside that template as applied to mainwindow. If the style,
        /// setter, template or grid is not found, it returns and changes nothing.
        /// </summary>
        private void mainwindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            /* begin section - this whole block re-writes the WindowStyle.xaml template for mainwindow margins size based on maximized/unmaximized state */
            var style = mainwindow.FindResource("RalveZoWindowStyle") as Style;

            if (style == null) { return; }

            var setter = style.Setters
                                .Where(x => x is Setter)
                                .Select(x => x as Setter)
                                .FirstOrDefault(x => x.Property.PropertyType.Name == "ControlTemplate");

            if (setter == null) { return; }

            var controlTemplate = setter.Value as ControlTemplate;
            if (controlTemplate == null) { return; }

            // FindName needs mainwindow as the templated parent, and it returns null while the
            // template is not yet applied to it.
            var mainGrid = controlTemplate.FindName("mainGrid", mainwindow) as Grid;

            if (mainGrid == null) { return; }

            // A maximized window gets a 1 unit border and an 8 unit grid margin; any other state
            // sets both back to 0.
            if (WindowState == WindowState.Maximized)
            {
                BorderThickness = new Thickness(1);
                mainGrid.Margin = new Thickness(8);
            }
            else
            {
                BorderThickness = new Thickness(0);
                mainGrid.Margin = new Thickness(0);
            }
            /* end section */
        }

        /// <summary>
        /// Each check compares against one enum value, so at most one suffix is added. For example,
        /// "Name" becomes "Name | " plus that base app's label.
        /// </summary>
        private string AppendBaseAppToName(DotNetBaseApp baseApp, string appName)
        {
            if (baseApp == DotNetBaseApp.Revit)
            {
                appName = appName + " | Revit";
            }
            if (baseApp == DotNetBaseApp.Rhino)
            {
                appName = appName + " | Rhino";
            }

            return appName;
        }
    }

    /// <summary>
    /// Interaction logic for WebUiPage.xaml
    /// </summary>
    public partial class WebUiPage : System.Windows.Controls.Page
    {
        /* VERAS PROPERTIES */
        public DotNetBaseApp BaseApp { get; set; }
        public string BaseAppVersion { get; set; }
        public ImageCapture ImageCapture { get; set; }
        public ModelExport ModelExport { get; set; }
        public IViewMonitoring ViewMonitoring { get; set; }
        /// <summary>
        /// Loaded once in the constructor. SaveRendersFolderPath and AnalyticsDefaultDisabled are
        /// read and changed on this in-memory object.
        /// </summary>
        public AppSettings Settings { get; set; }
        /// <summary>
        /// Shown in warningDialog when a script call into the page fails; the next text is used
        /// when a message from the page can't be handled.
        /// </summary>
        private string wvUiConnectionWarningContent = "App cannot connect to UI. You can find help at \"https://help.example/\"";
        private string deserializationWarningContent = "Invalid data coming from UI. You can find help at \"https://help.example/\"";
        /// <summary>
        /// A single dialog is reused for every warning, and each use sets Text before it calls
        /// Show.
        /// </summary>
        private Microsoft.WindowsAPICodePack.Dialogs.TaskDialog warningDialog = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialog();
        /// <summary>
        /// Starts at construction time, so a save asked for within the first second is delayed just
        /// like a quick repeat (see SaveRenderedImage).
        /// </summary>
        private DateTime lastSavedTime = DateTime.Now;
        /// <summary>
        /// Each construction overwrites the loaded analytics default with the registry value.
        /// InitializeAsync is async void, so the constructor returns before the web view is ready.
        /// </summary>
        public WebUiPage(DotNetBaseApp baseApp, string parentAppVersion, ImageCapture imageCapture, IViewMonitoring viewMonitoring, ModelExport modelExport)
        {
            /* VERAS INSTANTIATION */
            this.BaseApp = baseApp;
            this.BaseAppVersion = parentAppVersion;
            this.ImageCapture = imageCapture;
            this.ViewMonitoring = viewMonitoring;
            this.ModelExport = modelExport;
            this.Settings = AppSettings.LoadSettings();
            this.Settings.AnalyticsDefaultDisabled = GetAnalyticsDefaultDisabled();

            /* WEBVIEW2 INSTANTIATION */
            InitializeComponent();
            InitializeAsync();
        }

        /// <summary>
        /// Returns true only when DISABLEANALYTICS under the LocalMachine key is a string equal to
        /// "true", ignoring case. For example, "TRUE" gives true and "yes" gives false. A missing
        /// key or value leaves false, and so does any exception, such as a non-string value where
        /// the as cast gives null.
        /// </summary>
        private bool GetAnalyticsDefaultDisabled()
        {
            bool isDefaultDisabled = false;

            try
            {
                using (var localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\RalveZo\Veras"))
                {
                    if (localMachineKey != null)
                    {
                        var disableAnalyticsValue = localMachineKey.GetValue("DISABLEANALYTICS");

                        if (disableAnalyticsValue != null)
                        {
                            isDefaultDisabled = (disableAnalyticsValue as string).ToLower() == "true";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // registry value is either blank or not present
            }

            return isDefaultDisabled;
        }

        /// <summary>
        /// Runs unawaited from the constructor. The cache folder under roaming AppData is created,
        /// or left as it is if it already exists, and becomes the WebView2 user data folder. The
        /// last options argument allows single sign-on with the OS primary account. CoreWebView2
        /// can only be used after EnsureCoreWebView2Async completes, which is why the handlers and
        /// settings come after it.
        /// </summary>
        private async void InitializeAsync()
        {
            string appDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"RalveZoVeras\cache");

            System.IO.Directory.CreateDirectory(appDataDir);
            var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, appDataDir, new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions(null, null, null, true));

            await webView.EnsureCoreWebView2Async(env);
            // Subscribed before Source is set, so the completion of the first navigation is
            // caught.
            webView.NavigationCompleted += WebView_NavigationCompleted;

            // A folder or a file at the fixed marker path selects a local development server.
            // Otherwise the hosted UI loads and dev tools are turned off, which is the only other
            // difference between the two branches.
            if (System.IO.Directory.Exists("C:/veras-dev-environment") || System.IO.File.Exists("C:/veras-dev-environment"))
            {
                webView.Source = new Uri("http://localhost:8080/");
            }
            else
            {
                webView.Source = new Uri("https://2.0.0.0.app.example/");
                webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            }

            webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
        }

        /// <summary>
        /// Builds an address for webUI/index.html beside the executing assembly, with backslashes
        /// turned into forward slashes so the string parses as a URI.
        /// </summary>
        private void SetWebViewSourceToBundledUi()
        {
            string assemblyPath =
                System.Reflection.Assembly.GetExecutingAssembly().Location;
            string uriString = System.IO.Path.Combine("file:///", Path.GetDirectoryName(assemblyPath),"webUI/index.html").Replace('\\', '/');
            
            webView.Source = new Uri(uriString);
        }

        /// <summary>
        /// Every request is marked handled, so WebView2 never opens a window of its own. A URI with
        /// the fixed sign-in prefix, compared without case, opens in an in-page web view. Any other
        /// absolute http, https or mailto URI goes to Process.Start, which hands it to the OS
        /// default handler, and anything else is dropped.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e)
        {
            if (e.Uri.StartsWith("https://auth.example/", StringComparison.OrdinalIgnoreCase))
            {
                e.Handled = true;
                CreateWebView2PopUp(e.Uri);
            }
            else
            {
                if (Uri.TryCreate(e.Uri, UriKind.Absolute, out Uri externalUri) &&
                    (externalUri.Scheme == Uri.UriSchemeHttp || externalUri.Scheme == Uri.UriSchemeHttps || externalUri.Scheme == Uri.UriSchemeMailto))
                {
                    Process.Start(externalUri.AbsoluteUri);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The new view is stretched inside the Layout panel and created with no environment
        /// argument, so it does not use the cache environment of the main view. Navigation waits
        /// until its core is ready.
        /// </summary>
        private async System.Threading.Tasks.Task CreateWebView2PopUp(string uri)
        {
            var newWebView = new WebView2();
            newWebView.VerticalAlignment = VerticalAlignment.Stretch;
            Layout.Children.Add(newWebView);

            await newWebView.EnsureCoreWebView2Async();
            newWebView.CoreWebView2.Navigate(uri);
        }

        /// <summary>
        /// Runs after every navigation of the main view. It requests the scrollbar hiding and makes
        /// the view visible.
        /// </summary>
        private void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            HideScrollbars();
            this.webView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The injected script sets the body to scroll and adds a webkit scrollbar style that hides
        /// the bars, so content still scrolls but no bars show.
        /// </summary>
        private void HideScrollbars()
        {
            // this runs immediately once instantiation is complete
            webView.CoreWebView2InitializationCompleted += (sender, args) =>
                {
                    if (args.IsSuccess && webView.CoreWebView2 != null)
                    {
                        webView.CoreWebView2.DOMContentLoaded += (object s, Microsoft.Web.WebView2.Core.CoreWebView2DOMContentLoadedEventArgs a) =>
                        {
                            webView.ExecuteScriptAsync("document.querySelector('body').style.overflow='scroll';" +
                            "var style=document.createElement('style');style.type='text/css';" +
                            "style.innerHTML='::-webkit-scrollbar{display:none}';" +
                            "document.getElementsByTagName('body')[0].appendChild(style)");
                        };
                    }
                };
        }

        private void YourPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            /* when this page is unloaded, dispose of the webview2 instance - if this is missing it will break UI on unload/reload */
            this.webView.Dispose();
        }

        /// <summary>
        /// Json.NET serializes the message, and the JSON text becomes a literal argument to the
        /// page's dispatchWebViewEvent, for example {"action":"Camera3dSync","payload":{...}}. The
        /// call goes through Dispatcher because WebView2 must be used on its UI thread, so thread
        /// pool callers can call it too. The method is async void, so callers don't wait for it,
        /// and a failure shows the connection warning.
        /// </summary>
        public async void SendMessage(WvUiEventDataSent message)
        {
            try
            {
                await this.Dispatcher.InvokeAsync(() =>
                {
                    return webView.ExecuteScriptAsync($"dispatchWebViewEvent({Newtonsoft.Json.JsonConvert.SerializeObject(message)})");
                });
            }
            catch (Exception e)
            {
                warningDialog.Text = wvUiConnectionWarningContent;
                warningDialog.Show();
            }
        }

        /// <summary>
        /// The key and the value are each JSON-serialized, so both reach the page as quoted
        /// JavaScript strings, and a null value is stored as "". For example, key macAddress with
        /// 00-1A-2B-3C-4D-5E runs localStorage.setItem("macAddress", "00-1A-2B-3C-4D-5E").
        /// </summary>
        private async void SendToBrowserStorage(BrowserStorageLocation storageLocation, string storageKey, string jsonString)
        {
            var browserCacheLocation = storageLocation == BrowserStorageLocation.LocalStorage ? "localStorage" : "sessionStorage";

            try
            {
                await this.Dispatcher.InvokeAsync(() => { return webView.ExecuteScriptAsync($"{browserCacheLocation}.setItem({Newtonsoft.Json.JsonConvert.SerializeObject(storageKey)}, {Newtonsoft.Json.JsonConvert.SerializeObject(jsonString ?? "")});"); });
            }
            catch (Exception e)
            {
                warningDialog.Text = wvUiConnectionWarningContent;
                warningDialog.Show();
            }

        }

        /// <summary>
        /// The payload stays untyped here. Each handler turns it back into text with ToString and
        /// deserializes it again into its own request class.
        /// </summary>
        internal class WvUiEventDataReceived
        {
            public string action;
            public object payload;
        }

        /// <summary>
        /// image is empty whenever imageChanged is false, and callbackAction repeats the value sent
        /// in the request.
        /// </summary>
        public class OutgoingImageData
        {
            public string image { get; set; }
            public bool imageChanged { get; set; }
            public string callbackAction { get; set; }
        }

        /// <summary>
        /// forceRefresh forces a capture even when the view monitor reports no change.
        /// </summary>
        public class GetImageRequestData
        {
            public string callbackAction { get; set; }
            public bool forceRefresh { get; set; }
        }

        /// <summary>
        /// A message with no action throws, and so do getImage and saveRenderingToFolder without a
        /// payload. An action that matches no case is ignored. Exceptions from parsing or from
        /// synchronous handler work show the dialog with their message plus the deserialization
        /// text, while queued work reports through HandleException.
        /// </summary>
        private void OnWebViewInteraction(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                WvUiEventDataReceived wvUiEventDataReceived = Newtonsoft.Json.JsonConvert.DeserializeObject<WvUiEventDataReceived>(e.WebMessageAsJson);
                if (wvUiEventDataReceived.action == null) { throw (new Exception("Expected response not received from UI.")); }
                if ((wvUiEventDataReceived.action == "getImage" || wvUiEventDataReceived.action == "saveRenderingToFolder") && wvUiEventDataReceived.payload == null) { throw (new Exception($"Expected body not present on deserialized object during {wvUiEventDataReceived.action}.")); }

                switch (wvUiEventDataReceived.action)
                {
                    case "getImage":
                        {
                        GetImageRequestData getImageRequestData = Newtonsoft.Json.JsonConvert.DeserializeObject<GetImageRequestData>(wvUiEventDataReceived.payload.ToString());
                        GetCurrentDomainAppPreview(getImageRequestData);
                        break;
                        }
                    case "saveRenderingToFolder":
                        {
                        IncomingImageData imageResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<IncomingImageData>(wvUiEventDataReceived.payload.ToString());
                        SaveRenderedImage(imageResponse);
                        break;
                        }
                    case "setRenderingsFolder": { SetRenderFolderPath(); break; }
                    case "openRenderingsFolder": { System.Diagnostics.Process.Start("explorer.exe", this.Settings.SaveRendersFolderPath); break; }
                    case "storeMacAddress": { StoreMacAddress(); break; }
                    case "registerAppRequest":
                        {
                        // Four values go to sessionStorage and one goes to localStorage. The
                        // analytics flag passes through bool.ToString, so the page reads "True" or
                        // "False". These writes are async void and are not awaited.
                        SendToBrowserStorage(BrowserStorageLocation.SessionStorage, "ParentAppVersion", BaseAppVersion);
                        SendToBrowserStorage(BrowserStorageLocation.SessionStorage, "ParentAppOS", "Windows");
                        SendToBrowserStorage(BrowserStorageLocation.SessionStorage, "ParentApp", BaseApp.ToString());
                        SendToBrowserStorage(BrowserStorageLocation.SessionStorage, "VerasPluginClientVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        SendToBrowserStorage(BrowserStorageLocation.LocalStorage, "DefaultAnalyticsDisabled", Settings.AnalyticsDefaultDisabled.ToString());
                        break;
                        }
                    case "resync3dView": { SyncBaseAppModel();  break;  }
                    case "sync3dCamera": { Sync3dCamera();  break; }
                }
            }
            catch (Exception error)
            {
                warningDialog.Text = error.Message + " " + deserializationWarningContent;
                warningDialog.Show();
            }
        }

        /// <summary>
        /// A capture runs only when it is forced or the view has changed. Otherwise the reply has
        /// an empty image and imageChanged set to false. When BaseApp is DotNetBaseApp.Revit, the
        /// work is queued on the thread pool and the method returns at once. For any other value it
        /// runs on the calling thread.
        /// </summary>
        private void GetCurrentDomainAppPreview(GetImageRequestData getImageData)
        {
            Action getImageAction = new Action(() =>
            {
                try
                {
                    // force refresh can be used to address instances where there is a delay in the render image getting cached depending on the DCC app

                    bool viewHasChanged = getImageData.forceRefresh || ViewMonitoring.ViewHasChanged();
                    if (viewHasChanged)
                    {
                        ImageCapture.CapturePreviewImageBase64String(ViewMonitoring);
                    }

                    var outgoingImageMessage = new WvUiEventDataSent(WvUiPostAction.ImageTransmitted,
                    new OutgoingImageData
                    {
                        image = viewHasChanged ? ImageCapture.PreviewImageBase64String : "",
                        imageChanged = viewHasChanged,
                        callbackAction = getImageData.callbackAction,
                    });

                    SendMessage(outgoingImageMessage);
                }
                catch (Exception ex)
                {
                    HandleException("attempt preview resync", ex);
                }
            });

            if (BaseApp == DotNetBaseApp.Revit)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(_ => getImageAction());
            }
            else
            {
                getImageAction();
            }
        }

        /// <summary>
        /// Payload of saveRenderingToFolder. imgString goes to ImageHelpers.DecodeImage, dirName
        /// and prompt build the file path, and width and height are not read here.
        /// </summary>
        public class IncomingImageData
        {
            public string imgString { get; set; }
            public string dirName { get; set; }
            public string prompt { get; set; }
            public int width { get; set; }
            public int height { get; set; }
        }

        /// <summary>
        /// The steps run in this order: delete the cached texture images, export the OBJ, list the
        /// textures, then read the .mtl and .obj files from the same roaming AppData cache folder
        /// the web view uses. A missing file is replaced by placeholder text. The camera, the units
        /// and the flag to swap Y and Z go with the geometry.
        /// </summary>
        private void SyncBaseAppModel()
        {
            Action exportBaseAppModel = new Action(async () =>
            {
                try
                {
                    ModelExport.DeleteCachedTextureImageResources();
                    ModelExport.ExportObj();

                    List<OutgoingTextureImageResourceData> textureImageResources = ModelExport.GetTextureImageResources();

                    string outputCacheFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"RalveZoVeras\cache");
                    // Only the Rhino value picks the first base name, and every other base app
                    // reads the second one.
                    string outputModelName = (BaseApp == DotNetBaseApp.Rhino) ? "rhinoModel" : "revitModel";
                    string mtlPath = System.IO.Path.Combine(outputCacheFolder, outputModelName + ".mtl");
                    string mtlString = "no materials";

                    if (System.IO.File.Exists(mtlPath))
                    {
                        mtlString = System.IO.File.ReadAllText(mtlPath);
                    }

                    string objFilePath = System.IO.Path.Combine(outputCacheFolder, outputModelName + ".obj");
                    string objData = "no geometry";
                    if (System.IO.File.Exists(objFilePath))
                    {
                        objData = System.IO.File.ReadAllText(objFilePath);
                    }

                    var exportedModelCameraState = ModelExport.GetExportedModelCamera();
                    bool needsToBeStreamed = false;
                    string objPayload = objData;

                    var fileInfo = new FileInfo(objFilePath);
                    // The limit is 10,485,760 bytes. For example, a 12,000,000-byte file is over
                    // it, so obj is null in the main message and the text follows through
                    // StreamLargeObjData. A 5,000,000-byte file is sent inline.
                    if (File.Exists(objFilePath) && fileInfo != null && fileInfo.Length > 10 * 1024 * 1024)
                    {
                        needsToBeStreamed = true;
                        objPayload = null;
                    }

                    var combinedObjMessageData = new OutgoingObjData
                    {
                        source = BaseApp == DotNetBaseApp.Rhino ? "Rhino" : "Revit",
                        obj = objPayload,
                        mtl = mtlString,
                        textures = textureImageResources,
                        swapYandZ = true,
                        units = ModelExport.GetModelUnits(),
                        camera = exportedModelCameraState
                    };

                    var combinedObjMessage = new WvUiEventDataSent(WvUiPostAction.ObjTransmitted, combinedObjMessageData);

                    // Awaited before any streaming, so the page gets the materials, textures,
                    // units and camera before the first chunk arrives.
                    await this.Dispatcher.InvokeAsync(() =>
                    {
                        return webView.ExecuteScriptAsync($"dispatchWebViewEvent({Newtonsoft.Json.JsonConvert.SerializeObject(combinedObjMessage)})");
                    });

                    if (needsToBeStreamed)
                    {
                        await StreamLargeObjData(objData);
                    }

                }
                catch (Exception ex)
                {
                    HandleException("sync model", ex);
                }
            });

            // Threading works as in GetCurrentDomainAppPreview. The action is async, so on the
            // non-queued path control returns to the caller at its first await.
            if (BaseApp == DotNetBaseApp.Revit)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(_ => exportBaseAppModel());
            }
            else
            {
                exportBaseAppModel();
            }
        }

        /// <summary>
        /// Splits the text at line breaks into chunks of at least chunkSize characters, except the
        /// last one. Each chunk is sent as ObjChunkStreaming with its index, and then
        /// ObjStreamCompleted is sent.
        /// </summary>
        private async Task StreamLargeObjData(string objData)
        {
            // normalize line endings to \n and remove stray \r
            objData = objData.Replace("\r\n", "\n").Replace("\r", "\n");

            const int chunkSize = 3 * 1024 * 1024; // 3MB limit (2MB possible limit + 1MB buffer)
            var chunks = new List<string>();
            int offset = 0;

            while (offset < objData.Length)
            {
                // Trace with chunkSize 3 on "abcd\nef": end starts at 3 ('d') and moves to 4
                // ('\n'), and no break follows, so the first chunk is "abcd" and offset becomes 4.
                // Next, end is 7, past the end, so the chunk is "\nef". Each chunk stops just
                // before the last break of a run and the next chunk starts with it, so joining the
                // chunks by index gives back the text.
                int end = offset + chunkSize;

                // look forward for the next line break after chunkSize
                while (end < objData.Length && objData[end] != '\n' && objData[end] != '\r')
                {
                    end++;
                }

                // move on to the last of consecutive line breaks
                while (end + 1 < objData.Length && (objData[end + 1] == '\n' || objData[end + 1] == '\r'))
                {
                    end++;
                }

                int currentChunkSize = end - offset;
                // Math.Min cuts the final chunk short when end has run past the end of the text.
                chunks.Add(objData.Substring(offset, Math.Min(currentChunkSize, objData.Length - offset)));
                offset += currentChunkSize;
            }

            // send chunks
            for (int i = 0; i < chunks.Count; i++)
            {
                var chunkMessage = new WvUiEventDataSent(WvUiPostAction.ObjChunkStreaming,
                    new OutgoingChunkedObjData
                    {
                        index = i,
                        objData = chunks[i]
                    });

                await this.Dispatcher.InvokeAsync(() =>
                {
                    return webView.ExecuteScriptAsync($"dispatchWebViewEvent({Newtonsoft.Json.JsonConvert.SerializeObject(chunkMessage)})");
                });
            }

            // The payload is null, so the envelope serializes with "payload": null.
            var completionMessage = new WvUiEventDataSent(WvUiPostAction.ObjStreamCompleted, null);
            await this.Dispatcher.InvokeAsync(() =>
            {
                return webView.ExecuteScriptAsync($"dispatchWebViewEvent({Newtonsoft.Json.JsonConvert.SerializeObject(completionMessage)})");
            });
        }

        /// <summary>
        /// Reads the camera once and sends it through SendMessage on the calling thread, whatever
        /// the base app.
        /// </summary>
        private void Sync3dCamera()
        {
            SendMessage(new WvUiEventDataSent(WvUiPostAction.Camera3dSync, ModelExport.GetExportedModelCamera()));
        }

        /// <summary>
        /// A save less than 1000 ms after the last one is retried on a thread pool thread after a
        /// 1000 ms sleep, and the check runs again. lastSavedTime moves forward only when a save
        /// goes ahead. For example, with saves at 0 ms and 300 ms, the second one waits and retries
        /// near 1300 ms, which is at least 1000 ms after the first, so it goes ahead.
        /// </summary>
        private void SaveRenderedImage(IncomingImageData imageResponse)
        {
            try
            {
                if (DateTime.Now - this.lastSavedTime < TimeSpan.FromMilliseconds(1000))
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                        this.SaveRenderedImage(imageResponse);
                    });
                    return;
                }
                this.lastSavedTime = DateTime.Now;


                // Only a null dirName falls back to the saved folder; an empty string is kept.
                if (imageResponse.dirName == null)
                {
                    imageResponse.dirName = this.Settings.SaveRendersFolderPath;
                }

                if (string.IsNullOrEmpty(imageResponse.prompt))
                {
                    imageResponse.prompt = "defaultFilename";
                }

                // The prompt names the file: it keeps no path separator or other character a file name can't hold
                imageResponse.prompt = string.Join("-", imageResponse.prompt.Split(System.IO.Path.GetInvalidFileNameChars()));

                // The prompt has already been cleaned, so "a/b:c" becomes "a-b-c". The path is
                // dirName, a backslash, the local time as yyyy-MM-dd HH-mm-ss, " - ", the prompt
                // and ".jpg". The time uses hyphens because colons can't appear in file names.
                string saveRenderPath = $"{imageResponse.dirName}\\{DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")} - {imageResponse.prompt}.jpg";

                ImageHelpers.SaveImage2Jpg(ImageHelpers.DecodeImage(imageResponse.imgString), saveRenderPath);
            }
            catch (Exception ex)
            {
                HandleException("save rendered image", ex);
            }
        }

        /// <summary>
        /// Canceling the dialog keeps the old folder. The folder is sent to localStorage with
        /// forward slashes. If no folder was ever set and the dialog is canceled, Replace throws on
        /// null, the error goes to HandleException and nothing is sent.
        /// </summary>
        private void SetRenderFolderPath()
        {
            string renderFolderPath = null;

            try
            {
                var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() { IsFolderPicker = true };
                // The dialog opens at the saved folder only when that folder still exists;
                // otherwise it opens at C:\Users.
                dialog.InitialDirectory = (this.Settings.SaveRendersFolderPath != null && System.IO.Directory.Exists(this.Settings.SaveRendersFolderPath)) ? this.Settings.SaveRendersFolderPath : "C:\\Users";

                if (dialog.ShowDialog(WebUI.Instance) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    this.Settings.SaveRendersFolderPath = dialog.FileName;
                }

                renderFolderPath = this.Settings.SaveRendersFolderPath.Replace('\\', '/');
            }
            catch (Exception e)
            {
                HandleException("set folder path", e);
            }

            if (renderFolderPath != null)
            {
                SendToBrowserStorage(BrowserStorageLocation.LocalStorage, "renderDirectory", renderFolderPath);
            }
        }

        /// <summary>
        /// Takes the first network interface that is up and is not loopback.
        /// PhysicalAddress.ToString gives hex digits with no separators. Any length other than 12
        /// or 17 returns without sending anything, and so does an exception.
        /// </summary>
        public void StoreMacAddress()
        {
            string macAddress = null;

            try
            {
                macAddress =
                    System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                        .Where(nic => nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                        .Select(nic => nic.GetPhysicalAddress().ToString())
                        .FirstOrDefault();

                // Check length to validate if there is a mac address
                if (macAddress == null || (macAddress.Length != 12 && macAddress.Length != 17))
                {
                    return;
                }

                // if the mac address is valid but not formatted properly, format it
                if (macAddress.Length == 12)
                {
                    var fixedMacAdress = new string[6];
                    for (int i = 0, j = 0; i < 6; i++, j += 2)
                    {
                        fixedMacAdress[i] = macAddress.Substring(j, 2);
                    }
                    macAddress = string.Join("-", fixedMacAdress);
                }
            }
            catch (Exception)
            {
                // No error handling since this is not an essential feature (fails silently)
                return;
            }

            // Send back the mac address if gotten properly
            SendToBrowserStorage(BrowserStorageLocation.LocalStorage, "macAddress", macAddress);
        }

        /// <summary>
        /// Removes the handler that InitializeAsync adds last.
        /// </summary>
        private void WebView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            webView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
        }

        /// <summary>
        /// Chooses which JavaScript storage object SendToBrowserStorage writes to: localStorage or
        /// sessionStorage.
        /// </summary>
        private enum BrowserStorageLocation
        {
            LocalStorage,
            SessionStorage
        }

        /// <summary>
        /// Envelope for outgoing messages. action holds the enum member's name, so
        /// WvUiPostAction.DomainError is sent as "DomainError". Both values are set once, in the
        /// constructor.
        /// </summary>
        public class WvUiEventDataSent
        {
            public string action { get; private set; }
            public object payload { get; private set; }

            public WvUiEventDataSent(WvUiPostAction actionName, object actionPayload)
            {
                this.action = Enum.GetName(typeof(WvUiPostAction), actionName);
                this.payload = actionPayload;
            }
        }

        /// <summary>
        /// Sends errors to the page rather than the dialog, as DomainError text such as "save
        /// rendered image error: &lt;message&gt;, location: &lt;stack&gt;". A null StackTrace, as
        /// on an exception that was never thrown, becomes the placeholder.
        /// </summary>
        private void HandleException(string errorDescription, Exception ex)
        {
            string stackTrace = ex.StackTrace ?? "error location unknown";
            string message = $"{errorDescription} error: {ex.Message}, location: {stackTrace}";

            SendMessage(new WvUiEventDataSent(WvUiPostAction.DomainError, message));
        }
    }
}

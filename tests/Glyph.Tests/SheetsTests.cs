/*
 * Integration tests for the sheet tasks. Each test opens a fresh model from the Model JSON through
 * the shared Revit fixture and picks a premade task. It fills the task's settings and selection
 * lists, then runs the task through the connector. RunAndCollectNewSheets snapshots the existing
 * element ids first, so the assertions see only the sheets the task added, ordered by id. The
 * "Revit" collection gives every test here the same fixture instance, and xUnit does not run tests
 * of one collection in parallel.
 */
using Autodesk.Revit.DB;
using NPOI.XSSF.UserModel;
using RalveZo.Glyph.Core;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.ImportSheetsViewModels.IO;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.PremadeItems;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Model.Task;
using Xunit;

namespace Glyph.Tests
{
    /// <summary>
    /// The sheet tasks through the connector: sheets per element, generic sheets, assembly sheets, sheets from a spreadsheet.
    /// </summary>
    [Collection("Revit")]
    public class SheetsTests
    {
        /// <summary>
        /// The model has two rooms side by side, the title block type "tb", an assembly holding the
        /// only wall, and two sheet parameters: a string one and an integer one. Its existing
        /// sheets, numbered A101 and WA-1, are the numbers that the collision tests run into.
        /// </summary>
        private const string Model = @"{
  ""title"": ""Sheets"",
  ""levels"": [ { ""name"": ""Level 1"", ""elevation"": 0 } ],
  ""views"": [ { ""name"": ""Level 1"", ""viewType"": ""FloorPlan"", ""level"": ""Level 1"" } ],
  ""wallTypes"": [ { ""name"": ""Generic"", ""width"": 0.5 } ],
  ""walls"": [ { ""start"": [0, 0], ""end"": [20, 0], ""level"": ""Level 1"", ""height"": 10, ""type"": ""Generic"", ""uniqueId"": ""wall"" } ],
  ""rooms"": [ { ""name"": ""Office"", ""number"": ""101"", ""level"": ""Level 1"", ""boundary"": [[0,0],[10,0],[10,15],[0,15]], ""uniqueId"": ""room-101"" },
               { ""name"": ""Lobby"", ""number"": ""102"", ""level"": ""Level 1"", ""boundary"": [[10,0],[20,0],[20,15],[10,15]], ""uniqueId"": ""room-102"" } ],
  ""familyTypes"": [ { ""category"": ""OST_TitleBlocks"", ""family"": ""E1"", ""name"": ""E1 30x42"", ""uniqueId"": ""tb"" } ],
  ""assemblies"": [ { ""name"": ""WA-1"", ""members"": [ ""wall"" ], ""uniqueId"": ""assembly"" } ],
  ""projectParameters"": [ { ""name"": ""Drawn By"", ""type"": ""String"", ""categories"": [ ""OST_Sheets"" ] },
                           { ""name"": ""Sheet Order"", ""type"": ""Integer"", ""categories"": [ ""OST_Sheets"" ] } ],
  ""sheets"": [ { ""number"": ""A101"", ""name"": ""Cover"", ""titleBlock"": ""E1 30x42"" }, { ""number"": ""WA-1"", ""name"": ""Key Plan"", ""titleBlock"": ""E1 30x42"" } ]
}";

        /// <summary>
        /// Injected by xUnit from the "Revit" collection fixture. Each test opens its model through
        /// it and reaches its session to process idle.
        /// </summary>
        private readonly RevitFixture revit;

        public SheetsTests(RevitFixture revit) => this.revit = revit;

        /// <summary>
        /// All three conditions must match, with the action object fixed to Sheet. First throws
        /// InvalidOperationException if no premade task fits.
        /// </summary>
        private static GlyphTask Premade(ItemAction action, TaskObject projectElement) =>
            PremadeTaskList.Tasks.First(t => t.Action == action && t.ActionObject == TaskObject.Sheet && t.ProjectElement == projectElement);

        /// <summary>
        /// This changes the task's own settings object in place and returns it, so a caller can set
        /// more options before running. The cast throws if the premade task holds another settings
        /// type. Every sheet made with these settings should get the "tb" title block and "Glyph"
        /// in Drawn By.
        /// </summary>
        private static SheetCreationSettings Settings(GlyphTask task, string number, params INamingUnit[] naming)
        {
            SheetCreationSettings settings = (SheetCreationSettings)task.Settings;
            settings.TitleBlockTypeUniqueId = "tb";
            settings.SheetNumber = number;
            settings.SheetNaming.UpdateNamingScheme(naming);
            settings.ParameterSetter = new GlyphFilterSet { Filters = { new GlyphFilter { ParameterName = "Drawn By", Input = "Glyph" } } };
            return settings;
        }

        private List<ViewSheet> RunAndCollectNewSheets(Document doc, GlyphTask task)
        {
            // Taken before the run so that the model's existing sheets drop out of the result
            // below.
            HashSet<ElementId> before = new HashSet<ElementId>(new FilteredElementCollector(doc).ToElementIds());
            GlyphApplication.Connector.RunTask(task);
            // The new sheets are read only after this idle pass has been processed.
            revit.Session.ProcessIdle();
            // Ordering by id lets the tests read sheets[0] and sheets[1] in the order the elements
            // were added.
            return new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Where(s => !before.Contains(s.Id)).OrderBy(s => s.Id).ToList();
        }

        /// <summary>
        /// Single throws unless the sheet has exactly one title block instance. The result is that
        /// instance's type name, for example "E1 30x42".
        /// </summary>
        private static string TitleBlockOf(ViewSheet sheet) =>
            sheet.GetDependentElements(new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks)).Select(sheet.Document.GetElement).OfType<FamilyInstance>().Single().Symbol.Name;

        [Fact]
        public void SheetsPerRoomAreNamedByTheSchemeAndKeepTheirNameWhenTheFirstNumberIsTaken()
        {
            Document doc = revit.Open(Model).Document;
            GlyphTask task = Premade(ItemAction.Create, TaskObject.Room);
            // "a101" is the cover sheet's number in other letters: Revit refuses it, and the command makes the sheet anew.
            Settings(task, "a101", new ParameterNamingUnit(-1006901, "Number"), new ParameterNamingUnit(-1006900, "Name"));
            // Rooms are given by unique id, so one sheet is expected for each of the two rooms.
            task.ElementSelectionLists.Add(new ElementSelectionList { CategoryId = EnumToIntConverter.RoomCategoryEnum, SelectedFilteredElements = { "room-101", "room-102" } });

            List<ViewSheet> sheets = RunAndCollectNewSheets(doc, task);

            // Number then Name, joined by a space: room 101 "Office" gives "101 Office".
            Assert.Equal(new[] { "101 Office", "102 Lobby" }, sheets.Select(s => s.Name));
            // Only the collision is pinned down: whatever number the first sheet got, it must not
            // equal A101 in any letter case.
            Assert.NotEqual("A101", sheets[0].SheetNumber, StringComparer.OrdinalIgnoreCase);
            // The second sheet takes the next number after the lowercase start, with its case
            // kept.
            Assert.Equal("a102", sheets[1].SheetNumber);
            Assert.All(sheets, s => Assert.Equal("E1 30x42", TitleBlockOf(s)));
            Assert.All(sheets, s => Assert.Equal("Glyph", s.LookupParameter("Drawn By").AsString()));
        }

        [Fact]
        public void ElementsOfThreeCategoriesMakeASheetForEachCombinationOfThem()
        {
            Document doc = revit.Open(Model).Document;
            GlyphTask task = Premade(ItemAction.Create, TaskObject.Room);
            // Naming uses only the Number parameter, so each sheet name is expected to be its
            // room's number.
            Settings(task, "C101", new ParameterNamingUnit(-1006901, "Number"));
            task.ElementSelectionLists.Add(new ElementSelectionList { CategoryId = EnumToIntConverter.WallsCategoryEnum, SelectedFilteredElements = { "wall" } });
            task.ElementSelectionLists.Add(new ElementSelectionList { CategoryId = EnumToIntConverter.RoomCategoryEnum, SelectedFilteredElements = { "room-101", "room-102" } });
            // The only level, looked up by its unique id because the model JSON gives levels no
            // uniqueId.
            task.ElementSelectionLists.Add(new ElementSelectionList { CategoryId = EnumToIntConverter.LevelCategoryEnum, SelectedFilteredElements = { new FilteredElementCollector(doc).OfClass(typeof(Level)).First().UniqueId } });

            // One wall times two rooms times one level makes 2 combinations, so 2 sheets.
            List<ViewSheet> sheets = RunAndCollectNewSheets(doc, task);

            Assert.Equal(new[] { "101", "102" }, sheets.Select(s => s.Name));
        }

        [Fact]
        public void ASheetNameFromIdsNotInTheModelFailsOnItsParameter()
        {
            Document doc = revit.Open(Model).Document;
            NamingScheme naming = new NamingScheme(EnumToIntConverter.SheetCategoryEnum);
            // The same Number unit that names sheets in the tests above.
            naming.UpdateNamingScheme(new INamingUnit[] { new ParameterNamingUnit(-1006901, "Number") });

            // The id does not exist in the document, so reading the parameter has no element and
            // must end in the project's own exception.
            Assert.Throws<RalveZo.Glyph.Model.Exceptions.GlyphException>(() => RalveZo.Glyph.Revit.Commands.CommandHelpers.GetElementSheetName(doc, naming, new[] { "no-such-element" }));
        }

        [Fact]
        public void AGenericTaskMakesTheGivenNumberOfSheets()
        {
            Document doc = revit.Open(Model).Document;
            GlyphTask task = Premade(ItemAction.Create, TaskObject.Level);
            SheetCreationSettings settings = Settings(task, "G001", new UserNamingUnit("General Notes"));
            settings.UseAsGenericTask = true;
            // No elements are selected: the count alone decides how many sheets are made.
            settings.NumberOfSheets = 3;

            List<ViewSheet> sheets = RunAndCollectNewSheets(doc, task);

            // Starting from G001, each following sheet increments the trailing digits while
            // keeping their width: G002, G003.
            Assert.Equal(new[] { "G001", "G002", "G003" }, sheets.Select(s => s.SheetNumber));
            Assert.All(sheets, s => Assert.Equal("General Notes", s.Name));
        }

        [Fact]
        public void AnAssemblySheetBelongsToItsAssemblyAndSkipsANumberUsedByAnotherSheet()
        {
            Document doc = revit.Open(Model).Document;
            GlyphTask task = Premade(ItemAction.Create, TaskObject.Assembly);
            // The "A0" start is not what the assertion expects. The expected number follows the
            // assembly's name, WA-1, which the Key Plan sheet already uses, so WA-2 is expected.
            Settings(task, "A0", new UserNamingUnit("Assembly"));
            task.ElementSelectionLists.Add(new ElementSelectionList { CategoryId = EnumToIntConverter.AssemblyCategoryEnum, SelectedFilteredElements = { "assembly" } });

            ViewSheet sheet = Assert.Single(RunAndCollectNewSheets(doc, task));

            Assert.Equal("WA-2", sheet.SheetNumber);
            // The sheet must be tied to the assembly, not just numbered after it.
            Assert.Equal(doc.GetElement("assembly").Id, sheet.AssociatedAssemblyInstanceId);
        }

        [Fact]
        public void ImportMakesOneSheetPerSelectedRowAndSetsAnIntegerParameterFromANumberCell()
        {
            Document doc = revit.Open(Model).Document;
            // A unique name keeps runs from overwriting each other's files.
            string path = Path.Combine(Path.GetTempPath(), "glyph-test-" + Guid.NewGuid().ToString("N") + ".xlsx");
            XSSFWorkbook written = new XSSFWorkbook();
            NPOI.SS.UserModel.ISheet ws = written.CreateSheet("Sheets");
            // One header row followed by three data rows.
            string[][] rows = { new[] { "Number", "Name", "Order" }, new[] { "B201", "Plans", "4" }, new[] { "B202", "Sections", "5" }, new[] { "B203", "Details", "6" } };
            for (int r = 0; r < rows.Length; r++)
            {
                NPOI.SS.UserModel.IRow row = ws.CreateRow(r);
                for (int c = 0; c < 3; c++)
                    if (r > 0 && c == 2) row.CreateCell(c).SetCellValue(double.Parse(rows[r][c]));
                    else row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            // The stream is closed here, so the file is complete before the project's reader opens
            // it.
            using (FileStream fs = new FileStream(path, FileMode.Create)) written.Write(fs);

            // As the page's import screen does: the project's reader, from A2, and the columns mapped to sheet parameters.
            XSSFWorkbook workbook = IO.GetWorkbookFromFile(path);
            // Starting at A2 skips the header. Worksheets[0] is the only worksheet, "Sheets".
            TabularSheetData data = TabularWorkbookData.CreateTabularWorkbookData(path, IO.GetWorksheetsFromWorkbook(workbook), new[] { "A2" }).Worksheets[0];
            // Any existing sheet has the bound project parameters; it is used only to find the id
            // of Sheet Order.
            ViewSheet cover = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().First();
            GlyphTask task = Premade(ItemAction.Import, TaskObject.Spreadsheet);
            SheetImportSettings settings = (SheetImportSettings)task.Settings;
            settings.TitleBlockTypeUniqueId = "tb";
            settings.CreationData = new SheetImportData();
            settings.CreationData.WorkbookData.Add(data);
            settings.CreationData.AddColumnParameterKeyValuePair(data.Columns[0].ColumnId, (int)BuiltInParameter.SHEET_NUMBER);
            settings.CreationData.AddColumnParameterKeyValuePair(data.Columns[1].ColumnId, (int)BuiltInParameter.SHEET_NAME);
            // Id.Value is a long, narrowed here to the int that the mapping takes.
            settings.CreationData.AddColumnParameterKeyValuePair(data.Columns[2].ColumnId, (int)cover.LookupParameter("Sheet Order").Id.Value);
            // These are data-row indices: "0" is B201 and "2" is B203, so B202 is left out.
            task.ElementSelectionLists.Add(new ElementSelectionList { CategoryId = EnumToIntConverter.SheetCategoryEnum, ElementsSelectedManually = { "0", "2" } });

            List<ViewSheet> sheets = RunAndCollectNewSheets(doc, task);

            // Sheet Order is read back as an integer, showing the numeric cells 4 and 6 reached
            // the integer parameter.
            Assert.Equal(new[] { "B201 Plans 4", "B203 Details 6" }, sheets.Select(s => $"{s.SheetNumber} {s.Name} {s.LookupParameter("Sheet Order").AsInteger()}"));
        }
    }
}

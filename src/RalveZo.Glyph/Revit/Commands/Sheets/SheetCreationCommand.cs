/*
 * Creates Revit sheets for selected elements, one per element or one per combination of elements
 * drawn from different categories. Execute checks the settings, the input ids and the title block,
 * then SheetCreationExecute builds one settings entry per sheet with CreateSettingsList and passes
 * the list to MakeSheets, which creates, numbers, names and fills parameters of each sheet inside
 * a single transaction group. An input id is either a unique id in the active document or a
 * "uniqueId@documentTitle" string that points into another open document. The progress callback
 * climbs toward 90 while sheets are made and gets 100 at the end.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RalveZo.Common.Extensions;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit;
using RalveZo.Revit.Parameters;
using RalveZo.Revit.Elements;
using System;
using System.Collections.Generic;
using System.Linq;



namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command, so MakeSheets
    /// starts its own transaction group and per-sheet transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SheetCreationCommand : GlyphExternalCommand
    {
        /// <summary>
        /// Entry point: checks its inputs, logging each failure before throwing a GlyphException,
        /// then turns each (source ids, sheets) result into a GlyphElementUnit.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, Action<int> updateProgressBar)
        {

            // Only SheetCreationSettings carries the sheet number, naming, title block and
            // parameter setter used below, so any other settings type stops the command.
            if (taskSettings is not SheetCreationSettings settings)
            {
                var taskLog = new TaskLog
                {
                    Status = Status.Error,
                    Notes = "Task settings were not found.",
                };

                GlyphLogger.Log(taskLog);
                throw new GlyphException(Status.Error, "Task settings were not found.");
            }

            // Ids are pooled across all units and deduplicated, so an element listed by two units
            // is checked once.
            List<string> inputUniqueIds = glyphElementUnits.SelectMany(u => u.InputUniqueIds).Distinct().ToList();
            List<string> inputUniqueIdsValid = [];
            if (!inputUniqueIds.Any())
            {
                var taskLog = new TaskLog
                {
                    Status = Status.Warning,
                    Notes = "No elements were selected.",
                };

                GlyphLogger.Log(taskLog);
                throw new GlyphException(Status.Warning, "No elements were selected.");
            }

            DocumentSet documentSet;
            Document optionalDocument;
            Element existingElement;
            Element inputElement;

            foreach (string inputUniqueId in inputUniqueIds)
            {
                // An "@" marks an element in another open document: the text before it is the
                // element id and the last part is matched against document titles.
                if (inputUniqueId.Contains("@"))
                {
                    string[] subs = inputUniqueId.Split('@');
                    documentSet = RevitState.Document.Application.Documents;
                    optionalDocument = documentSet.OfType<Document>().FirstOrDefault(x => x.Title.Equals(subs.LastOrDefault()));
                    if (optionalDocument == null)
                    {
                        var taskLog = new TaskLog
                        {
                            Status = Status.Error,
                            Notes = "Document selected is invalid.",
                        };

                        GlyphLogger.Log(taskLog);
                        // An unknown document is logged and skipped rather than ending the whole
                        // run.
                        continue;
                    }
                    existingElement = optionalDocument.GetElement(subs.FirstOrDefault());
                    if (existingElement != null)
                    {
                        inputUniqueIdsValid.Add(inputUniqueId);
                    }
                }
                else
                {
                    inputElement = RevitState.Document.GetElement(inputUniqueId);
                    if (inputElement != null)
                    {
                        // The element's own UniqueId is stored here, while the "@" branch keeps
                        // the raw input string.
                        inputUniqueIdsValid.Add(inputElement.UniqueId);
                    }
                }
            }

            if (inputUniqueIdsValid == null || !inputUniqueIdsValid.All(i => i != null))
            {
                var taskLog = new TaskLog
                {
                    Status = Status.Warning,
                    Notes = "No elements were selected or some input element was invalid",
                };

                GlyphLogger.Log(taskLog);
                throw new GlyphException(Status.Warning, "No elements were selected or some input element was invalid");
            }

            // The title block type is looked up only in the active document, where MakeSheets will
            // also resolve it for every sheet.
            if (RevitState.Document.GetElement(settings.TitleBlockTypeUniqueId) == null)
            {
                var taskLog = new TaskLog
                {
                    Status = Status.Error,
                    Notes = "Title Block selected is invalid.",
                };

                GlyphLogger.Log(taskLog);
                throw new GlyphException(Status.Error, "Title Block selected is invalid.");
            }

            // CreateSettingsList reads glyphElementUnits itself, so the ids gathered above only
            // serve the checks; each output unit lists a sheet's source element ids as input and
            // the created sheets' unique ids as output.
            return SheetCreationExecute(RevitState.Document, settings, glyphElementUnits, updateProgressBar).Select(e => new GlyphElementUnit
            {
                InputUniqueIds = e.Item1.ToList(),
                OutputUniqueIds = e.Item2.Select(v => v.UniqueId).ToList()
            }).ToList();
        }

        /// <summary>
        /// Expands one template settings object into per-sheet settings, makes the sheets, and
        /// pushes progress to 100 once all are done.
        /// </summary>
        public List<(string[], List<ViewSheet>)> SheetCreationExecute(Document doc, SheetCreationSettings sheetCreationSettings,
            List<GlyphElementUnit> glyphElementUnits, Action<int> updateProgressBar)
        {
            IList<SheetCreationSettings> settingsList = CreateSettingsList(doc, sheetCreationSettings, glyphElementUnits);

            List<(string[], List<ViewSheet>)> output = MakeSheets(doc, settingsList, updateProgressBar);

            updateProgressBar(100);

            return output;
        }


        /// <summary>
        /// Creates one sheet per settings entry, in order, and returns each entry's SourceElements
        /// with the sheets made for it.
        /// </summary>
        public List<(string[], List<ViewSheet>)> MakeSheets(Document doc, IEnumerable<SheetCreationSettings> sheetCreationSettings, Action<int> updateProgressBar)
        {
            // Existing numbers are read once and then extended as sheets are numbered, so later
            // entries in the same run skip numbers taken earlier in the loop.
            List<string> existingSheetNumbers = ElementCollector
                .CollectAllSheetsInDocument(doc).Select(x => x.SheetNumber).ToList();

            List<(string[], List<ViewSheet>)> output = new List<(string[], List<ViewSheet>)>();

            int currentProgress = 0;
            // Integer division spreads 90 points over the entries: with 4 entries each step adds
            // 22, ending at 88; with more than 90 entries the step is 0 and the bar stays at 0
            // until the final 100.
            int progressUnit = sheetCreationSettings is not null && sheetCreationSettings.Any() ? 90 / sheetCreationSettings.Count() : 0;

            updateProgressBar(currentProgress);

            // The group gathers every per-sheet transaction and is merged into one undo step by
            // Assimilate; an exception thrown inside the loop leaves the group before Assimilate
            // runs.
            using (TransactionGroup tg = new(doc))
            {
                tg.Start("Create Sheets");

                foreach (SheetCreationSettings settings in sheetCreationSettings)
                {
                    currentProgress += progressUnit;
                    updateProgressBar(currentProgress);

                    List<ViewSheet> sheets = new List<ViewSheet>();
                    string usableSheetNumber = settings.SheetNumber;
                    // The requested number is incremented until it matches no number already in
                    // the document or already given out in this run.
                    while (existingSheetNumbers.Contains(usableSheetNumber))
                    {
                        usableSheetNumber = StringUtil.IncrementAlphanumString(usableSheetNumber);
                    }

                    var titleBlockId = doc.GetElement(settings.TitleBlockTypeUniqueId).Id;

                    using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
                    {
                        try
                        {
                            // A transaction is started only when the document is not already open
                            // for changes; otherwise the work joins the running transaction and
                            // HasStarted stays false, so nothing is committed or rolled back here.
                            if (!doc.IsModifiable)
                            {
                                t.Start("Create Sheet");
                            }

                            var sheet = ViewSheet.Create(doc, titleBlockId);
                            sheet.Name = settings.SheetName;
                            // If Revit refuses the number, the sheet is deleted and remade with
                            // only its name, keeping whatever number Revit assigns, and the
                            // refused number is not recorded as used.
                            try
                            {
                                sheet.SheetNumber = usableSheetNumber;
                                existingSheetNumbers.Add(usableSheetNumber);
                            }
                            catch
                            {
                                doc.Delete(sheet.Id);
                                sheet = ViewSheet.Create(doc, titleBlockId);
                                sheet.Name = settings.SheetName;
                            }
                            sheets.Add(sheet);

                            // Three success entries are logged for each new sheet, one each for
                            // CreateElement, None and CreateData.
                            TaskLog taskLog1 = new TaskLog
                            {
                                ElementId = sheet.Id.ToString(),
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.CreateElement,
                                Status = Status.Success,
                            };
                            GlyphLogger.Log(taskLog1);

                            TaskLog taskLog2 = new TaskLog
                            {
                                ElementId = sheet.Id.ToString(),
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.None,
                                Status = Status.Success,
                            };
                            GlyphLogger.Log(taskLog2);

                            TaskLog taskLog3 = new TaskLog
                            {
                                ElementId = sheet.Id.ToString(),
                                ElementName = sheet.Title,
                                ElementAction = ElementAction.CreateData,
                                Status = Status.Success,
                            };
                            GlyphLogger.Log(taskLog3);

                            // Each parameter filter is applied to the new sheet independently; a
                            // failed set is logged as an error with the returned message and does
                            // not stop the remaining filters or the sheet.
                            if (settings.ParameterSetter?.Filters?.Any() == true)
                            {
                                foreach (var filter in settings.ParameterSetter.Filters)
                                {
                                    bool success = ParameterSetterUtil.SetParameter(sheet, filter.ParameterName, filter.Input, out string resultString);

                                    TaskLog taskLog = new TaskLog
                                    {
                                        ElementId = sheet.Id.ToString(),
                                        ElementName = sheet.Title,
                                        Status = success ? Status.Success : Status.Error,
                                        ElementAction = ElementAction.UpdateElement,
                                        Notes = $"Parameter Name:{filter.ParameterName}. {resultString}"
                                    };

                                    GlyphLogger.Log(taskLog);
                                }
                            }

                            if (t.HasStarted()) t.Commit();
                        }
                        catch (Exception e)
                        {
                            if (t.HasStarted())
                            {
                                t.RollBack();
                            }
                            TaskLog taskLog = new TaskLog
                            {
                                Status = Status.Error,
                                Notes = e.ToString(),
                            };

                            GlyphLogger.Log(taskLog);
                            throw new Exception(e.ToString());
                        }
                    }

                    // The settings' source ids are paired with the sheet list, which holds exactly
                    // one sheet when creation succeeded.
                    output.Add(new(settings.SourceElements, sheets));
                }

                // Assimilate merges the committed per-sheet transactions into one entry named by
                // the group.
                tg.Assimilate();
            }

            return output;
        }

        #region Settings Assignment
        /// <summary>
        /// Builds one settings entry per element id, all copying the template's naming, title block
        /// and parameter setter. Sheet numbers run from the template number by successive
        /// increments, and each name is built from that single element, so three ids give three
        /// entries numbered from the template number onward.
        /// </summary>
        private IList<SheetCreationSettings> MakeCreateSettingsFromTemplate(Document doc, SheetCreationSettings sheetCreationSettings, string[] elementIds)
        {
            string usableSheetNumber = sheetCreationSettings.SheetNumber;
            string lastUsedSheetNumber = usableSheetNumber;
            IList<SheetCreationSettings> output = new List<SheetCreationSettings>();

            foreach (string elementId in elementIds)
            {
                SheetCreationSettings settings = new SheetCreationSettings();

                settings.SheetNumber = lastUsedSheetNumber;
                settings.SheetNaming = sheetCreationSettings.SheetNaming;
                settings.SheetName = CommandHelpers.GetElementSheetName(doc, settings.SheetNaming, [elementId]);
                settings.TitleBlockTypeUniqueId = sheetCreationSettings.TitleBlockTypeUniqueId;
                settings.SourceElements = [elementId];
                settings.ParameterSetter = sheetCreationSettings.ParameterSetter;

                output.Add(settings);

                lastUsedSheetNumber = StringUtil.IncrementAlphanumString(lastUsedSheetNumber);
            }

            return output;
        }

        /// <summary>
        /// Builds one settings entry per combination that takes one id from each category list.
        /// Numbers start at the template number and are incremented once per combination.
        /// </summary>
        private IList<SheetCreationSettings> MakeCreateSettingsFromTemplateMultipleElementTypes(Document doc, SheetCreationSettings sheetCreationSettings, string[][] elementIds)
        {
            string usableSheetNumber = sheetCreationSettings.SheetNumber;
            IList<SheetCreationSettings> output = new List<SheetCreationSettings>();

            // The first and last lists are paired first: for [a1,a2], [b1] and [c1,c2] the pairs
            // are [a1,c1],[a1,c2],[a2,c1],[a2,c2], and the middle list then makes them
            // [a1,b1,c1],[a1,b1,c2],[a2,b1,c1],[a2,b1,c2], giving four sheets.
            string[][] finalIdLists = MakeElementIdLists(elementIds.First(), elementIds.Last());
            // Each category between the first and the last joins every list, in its place before the last one's id
            foreach (string[] middleIds in elementIds.Skip(1).Take(elementIds.Length - 2))
                finalIdLists = finalIdLists.SelectMany(idList => middleIds.Select(id => idList.Take(idList.Length - 1).Append(id).Append(idList.Last()).ToArray())).ToArray();

            foreach (string[] elementIdList in finalIdLists)
            {
                SheetCreationSettings settings = new SheetCreationSettings();

                settings.SheetNumber = usableSheetNumber;
                settings.SheetNaming = sheetCreationSettings.SheetNaming;
                settings.SheetName = CommandHelpers.GetElementSheetName(doc, settings.SheetNaming, elementIdList);

                settings.TitleBlockTypeUniqueId = sheetCreationSettings.TitleBlockTypeUniqueId;

                settings.SourceElements = elementIdList;
                settings.ParameterSetter = sheetCreationSettings.ParameterSetter;

                output.Add(settings);

                usableSheetNumber = StringUtil.IncrementAlphanumString(usableSheetNumber);
            }

            return output;
        }


        /// <summary>
        /// Returns every pair taking one id from each list, ordered by the first list and then the
        /// second; if either list is empty the result is empty and no sheets follow.
        /// </summary>
        private string[][] MakeElementIdLists(string[] elementIdList1, string[] elementIdList2)
        {
            IList<string[]> outputVar = [];
            if (elementIdList1.Length > 0 && elementIdList2.Length > 0)
            {
                foreach (string firstItem in elementIdList1)
                {
                    foreach (string secondItem in elementIdList2)
                    {
                        string[] idPair = new string[2];
                        idPair[0] = firstItem;
                        idPair[1] = secondItem;
                        outputVar.Add(idPair);
                    }
                }
            }

            return outputVar.ToArray();
        }

        /// <summary>
        /// Groups the input ids by the integer id of their element's category, keeping the raw
        /// input strings and dropping repeats within a category. More than one category leads to
        /// combination sheets; zero or one category leads to one sheet per id.
        /// </summary>
        public IList<SheetCreationSettings> CreateSettingsList(Document doc, SheetCreationSettings sheetCreationSettings, List<GlyphElementUnit> glyphElementUnits)
        {
            Dictionary<int, List<string>> inputIdsByCategory = new Dictionary<int, List<string>>();
            int currentCategoryId = 0;

            foreach (var unit in glyphElementUnits)
            {
                foreach (string inputUniqueId in unit.InputUniqueIds)
                {
                    // The category id is reset for each input so a value from the previous id is
                    // never reused.
                    currentCategoryId = 0;
                    if (inputUniqueId.Contains("@"))
                    {
                        string[] subs = inputUniqueId.Split('@');
                        DocumentSet documentSet = RevitState.Document.Application.Documents;
                        // Here the document title is taken from the second "@" part, and that
                        // document's element supplies the category.
                        Document optionalDocument = documentSet.OfType<Document>().FirstOrDefault(x => x.Title.Equals(subs.ElementAt(1)));
                        if (optionalDocument == null)
                        {
                            var taskLog = new TaskLog
                            {
                                Status = Status.Error,
                                Notes = "Document selected is invalid.",
                            };

                            GlyphLogger.Log(taskLog);
                            continue;
                        }
                        Element element = optionalDocument.GetElement(subs.FirstOrDefault());

                        if (element == null)
                        {
                            // An id whose element is not found is skipped quietly, without a log
                            // entry.
                            continue;
                        }

                        currentCategoryId = FamilyElementUtil.GetElementIdInteger(element.Category.Id);
                    }
                    else
                    {
                        // Plain ids are resolved in the document passed in, which
                        // SheetCreationExecute receives as the active document.
                        currentCategoryId = FamilyElementUtil.GetElementIdInteger(doc.GetElement(inputUniqueId).Category.Id);
                    }

                    if (!inputIdsByCategory.ContainsKey(currentCategoryId))
                    {
                        inputIdsByCategory.Add(currentCategoryId, new List<string>());
                    }

                    // An id already filed under its category is not added again, so it cannot
                    // yield a second sheet.
                    if (!inputIdsByCategory[currentCategoryId].Contains(inputUniqueId))
                    {
                        inputIdsByCategory[currentCategoryId].Add(inputUniqueId);
                    }
                }

            }

            // With two or more categories, the lists are passed in the order the dictionary yields
            // its keys, so the first and last categories decide the pairing done in
            // MakeElementIdLists.
            if (inputIdsByCategory.Keys.Count > 1)
            {
                return MakeCreateSettingsFromTemplateMultipleElementTypes(doc, sheetCreationSettings, inputIdsByCategory.Keys.Select(k => inputIdsByCategory[k].ToArray()).ToArray());
            }
            else
            {
                // With a single category this is that category's list; with no categories it is
                // empty, and MakeSheets then makes no sheets.
                string[] inputIds = inputIdsByCategory.SelectMany(pair => pair.Value).ToArray();
                return MakeCreateSettingsFromTemplate(doc, sheetCreationSettings, inputIds);
            }
        }
        #endregion

    }

}

/*
 * Turns a selection of views, sheets and model elements, together with dimension-by-category
 * settings, into a per-view list of elements, each paired with the setting that will dimension it.
 * SettingsPreprocessor runs the stages in a fixed order: it checks the inputs and settings type,
 * then the dimension styles, then resolves views (a sheet expands to its placed dimensionable
 * views). Next it collects the selected elements into a dictionary keyed by category id, validates
 * each category setting against them, builds the data for each view, and finally applies the By
 * Line reduction. A stage that cannot continue logs a TaskLog through GlyphLogger and throws a
 * GlyphException, so a caller either gets data for at least one view or an exception. The category
 * dictionary and a list of accepted family type ids are passed between the helpers. Because of
 * that list, a family type accepted once is not checked again for later views or categories in the
 * same run.
 */
using Autodesk.Revit.DB;

using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using Logger = RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;

using System.Globalization;

using ElementId = Autodesk.Revit.DB.ElementId;
using GlyphException = RalveZo.Glyph.Model.Exceptions.GlyphException;
using Structure = Autodesk.Revit.DB.Structure;
using View = Autodesk.Revit.DB.View;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.SettingsProcessor;

/// <summary>
/// Prepares dimensioning data for views.
/// Handles view validation, element collection and category processing.
/// </summary>
public class DimensionSettingsProcessor
{
    /// <summary>
    /// Preprocesses dimension settings and prepares data for dimension creation.
    /// Validates inputs, processes views and elements, and organizes dimension data by view.
    /// </summary>
    /// <param name="doc">The Revit document.</param>
    /// <param name="taskSettings">The dimension task settings.</param>
    /// <param name="glyphElementUnits">List of individually selected element units.</param>
    /// <param name="groupElementUnits">Optional group of element units.</param>
    /// <returns>Tuple containing prepared view dimension data and the selection mode.</returns>
    public static (List<ViewDimensionData> viewDimensionData, SelectionModeEnum selectionMode) SettingsPreprocessor(
        Document doc, IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, GlyphGroupElementUnits? groupElementUnits)
    {
        // Must run first: it throws when the unit list is null or empty, or when the settings are
        // not DimensionViewByCategorySettings. That check is what lets the following lines use
        // dimensionSettings without checking it for null.
        ValidateInitialInputs(glyphElementUnits, taskSettings);
        var dimensionSettings = taskSettings as DimensionViewByCategorySettings;
        // Style ids are checked before any view or element work, so a missing DimensionType stops
        // the run before anything is collected or logged per view.
        ValidateDimensionStyles(doc, dimensionSettings);

        // Views are looked up in both input and output ids; ids that resolve to non-view elements
        // are ignored at this stage and handled by the element collection below.
        var viewsSelected = ValidateAndProcessViews(doc, glyphElementUnits);

        // Only input ids count as elements to dimension. If the units carry only output ids, for
        // example when only views or sheets were picked, the run stops here with a warning.
        var allInputIds = glyphElementUnits.SelectMany(u => u.InputUniqueIds).ToList();

        if (!allInputIds.Any())
        {
            var elementLog = new TaskLog
            {
                Status = Logger.Status.Warning,
                Notes = "No elements were selected."
            };
            GlyphLogger.Log(elementLog);
            throw new GlyphException(Logger.Status.Warning, "No elements were selected.");
        }

        // Flattens the category ids of top-level settings and of settings nested one level inside
        // groups into one list. For example, a walls setting plus a group holding doors and
        // windows gives three ids. Duplicates are possible, but the list is only used for Contains
        // lookups.
        var allCategoriesIds = new List<int>();
        allCategoriesIds.AddRange(dimensionSettings.DimensionCategoryOrGroupSettings
            .OfType<DimensionCategorySetting>()
            .Select(x => x.CategoryId));
        allCategoriesIds.AddRange(
            dimensionSettings.DimensionCategoryOrGroupSettings
                .OfType<GroupDimensionCategorySetting>()
                .SelectMany(g => g.DimensionCategorySettingsInsideGroup
                    .Select(s => s.CategoryId)));

        // Elements whose category is not in this list are dropped, so every key in the dictionary
        // belongs to at least one setting.
        var elementsByCategory = ValidateAndCollectElements(doc, glyphElementUnits, groupElementUnits, allCategoriesIds);

        // Runs after collection because the linked-element checks need to see which document the
        // collected elements of each category come from.
        ValidateCategorySettings(doc, dimensionSettings, elementsByCategory);
        // Views that end up with no dimensionable elements are left out of the result; if none
        // remain, this call throws.
        var viewDimensionData = BuildViewDimensionData(doc, viewsSelected, dimensionSettings, elementsByCategory, groupElementUnits);
        // Applied last because in By Line mode it may replace the list with a single entry for the
        // active view.
        viewDimensionData = ProcessByLineSelectionMode(doc, viewDimensionData, dimensionSettings.SelectionMode);
        return (viewDimensionData, dimensionSettings.SelectionMode);
    }

    #region Private Helper Methods

    /// <summary>
    /// Validates initial inputs for dimension processing.
    /// </summary>
    /// <param name="glyphElementUnits">List of element units to validate.</param>
    /// <param name="taskSettings">Task settings to validate.</param>
    /// <exception cref="GlyphException">Thrown when inputs are invalid.</exception>
    private static void ValidateInitialInputs(List<GlyphElementUnit> glyphElementUnits, IGlyphTaskSettings taskSettings)
    {
        // A null or empty unit list is reported as a warning rather than an error, since it only
        // means nothing was picked.
        if (glyphElementUnits == null || !glyphElementUnits.Any())
        {
            var elementLog = new TaskLog
            {
                Status = Logger.Status.Warning,
                Notes = "No views or elements were selected."
            };
            GlyphLogger.Log(elementLog);
            throw new GlyphException(Logger.Status.Warning, "No views or elements were selecte4d.");
        }

        // The same cast is repeated by the caller; any settings object of another type is treated
        // as missing settings and reported as an error.
        var dimensionSettings = taskSettings as DimensionViewByCategorySettings;
        if (dimensionSettings == null)
        {
            var settingsLog = new TaskLog
            {
                Status = Logger.Status.Error,
                Notes = "Dimension settings were not found."
            };
            GlyphLogger.Log(settingsLog);
            throw new GlyphException(Logger.Status.Error, "Dimension settings were not found.");
        }
    }

    /// <summary>
    /// Validates that all dimension styles exist in the document.
    /// </summary>
    /// <param name="doc">The document to check.</param>
    /// <param name="settings">The dimension settings containing style references.</param>
    private static void ValidateDimensionStyles(Document doc, DimensionViewByCategorySettings settings)
    {
        // Covers top-level settings and one level of nested group settings. The first missing
        // style throws, so settings after it are not checked in that call.
        foreach (var setting in settings.DimensionCategoryOrGroupSettings)
        {
            if (setting is DimensionCategorySetting categorySetting)
            {
                var dimTypeElement = doc.GetElement(categorySetting.DimStyleTypeId);
                // The type pattern rejects both an id that resolves to nothing and an id that
                // resolves to an element of some other type.
                if (dimTypeElement is not DimensionType)
                {
                    var styleLog = new TaskLog
                    {
                        Status = Logger.Status.Error,
                        Notes = $"A Dimension Style with ID {categorySetting.DimStyleTypeId} could not be found in the Document."
                    };
                    GlyphLogger.Log(styleLog);
                    throw new GlyphException(Logger.Status.Error, $"A Dimension Style with ID {categorySetting.DimStyleTypeId} could not be found in the Document.");
                }
            }
            else if (setting is GroupDimensionCategorySetting groupCategorySetting)
            {
                foreach (var categorySettingInGroup in groupCategorySetting.DimensionCategorySettingsInsideGroup)
                {
                    // Same check as for top-level settings, applied to every category setting
                    // inside the group.
                    var dimTypeElement = doc.GetElement(categorySettingInGroup.DimStyleTypeId);
                    if (dimTypeElement is not DimensionType)
                    {
                        var styleLog = new TaskLog
                        {
                            Status = Logger.Status.Error,
                            Notes = $"A Dimension Style with ID {categorySettingInGroup.DimStyleTypeId} could not be found in the Document."
                        };
                        GlyphLogger.Log(styleLog);
                        throw new GlyphException(Logger.Status.Error, $"A Dimension Style with ID {categorySettingInGroup.DimStyleTypeId} could not be found in the Document.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Validates and processes views from the input elements.
    /// </summary>
    /// <param name="doc">The document containing the views.</param>
    /// <param name="glyphElementUnits">Element units containing view references.</param>
    /// <returns>List of valid, dimensionable views.</returns>
    private static List<View> ValidateAndProcessViews(Document doc, List<GlyphElementUnit> glyphElementUnits)
    {
        // Input and output ids are merged because a view or sheet may arrive in either list of a
        // unit.
        var allUniqueIds = glyphElementUnits.SelectMany(u => u.InputUniqueIds).ToList();
        allUniqueIds.AddRange(glyphElementUnits.SelectMany(u => u.OutputUniqueIds));

        if (!allUniqueIds.Any())
        {
            var elementLog = new TaskLog
            {
                Status = Logger.Status.Warning,
                Notes = "No views or elements were selected."
            };
            GlyphLogger.Log(elementLog);
            throw new GlyphException(Logger.Status.Warning, "No views or elements were selected.");
        }

        var viewsSelected = new List<View>();

        foreach (var uniqueId in allUniqueIds)
        {
            // Ids containing "@" address linked-document elements (see GetElementFromId); they are
            // never taken as views here.
            if (uniqueId.Contains("@")) { continue; } // Linked elements not supported as views
            var element = doc.GetElement(uniqueId);
            // An id that no longer resolves is logged with its id and skipped, so one stale id
            // does not stop the remaining ids from being processed.
            if (element == null)
            {
                var elementIdLog = new TaskLog
                {
                    ElementId = uniqueId,
                    ElementName = "",
                    Status = Logger.Status.Error,
                    Notes = "Element selected is invalid."
                };
                GlyphLogger.Log(elementIdLog);
                continue;
            }
            if (element is ViewSheet sheet)
            {
                // A sheet contributes each placed view that resolves to a View and passes
                // IsViewDimensionable; placed views that fail either test are dropped without
                // their own log entry.
                var viewsOnSheet = sheet.GetAllPlacedViews()
                    .Select(x => doc.GetElement(x) as View).Where(v => v != null && v.IsViewDimensionable()).ToList();
                // A sheet with nothing usable on it is logged and skipped rather than aborting the
                // whole run.
                if (!viewsOnSheet.Any())
                {
                    var viewLog = new TaskLog
                    {
                        ElementId = uniqueId,
                        ElementName = sheet.Title,
                        Status = Logger.Status.Error,
                        Notes = "Sheet selected doesn't contain any dimensionable views."
                    };
                    GlyphLogger.Log(viewLog);
                    continue;
                }

                if (viewsSelected.Any(x => x.UniqueId.Contains(sheet.UniqueId))) { continue; }
                // Views already gathered from another sheet or from a direct selection are
                // filtered out by exact UniqueId, so each view appears once in the result.
                viewsSelected.AddRange(viewsOnSheet.Where(v => !viewsSelected.Any(x => x.UniqueId == v.UniqueId)).ToList());
            }
            else if (element is View view)
            {
                // A directly selected view that cannot hold dimensions is logged with its title
                // and skipped.
                if (!view.IsViewDimensionable())
                {
                    var viewLog = new TaskLog
                    {
                        ElementId = uniqueId,
                        ElementName = view.Title,
                        Status = Logger.Status.Error,
                        Notes = "View selected is not dimensionable."
                    };
                    GlyphLogger.Log(viewLog);
                    continue;
                }
                if (viewsSelected.Any(x => x.UniqueId.Contains(view.UniqueId))) { continue; }
                viewsSelected.Add(view);
            }
        }

        // The method throws only when no id produced a usable view; individual failures above are
        // only logged.
        if (!viewsSelected.Any())
        {
            var viewLog = new TaskLog
            {
                Status = Logger.Status.Error,
                Notes = "There were no views provided to dimension within."
            };
            GlyphLogger.Log(viewLog);
            throw new GlyphException(Logger.Status.Warning, "There were no views provided to dimension within.");
        }

        return viewsSelected;
    }

    /// <summary>
    /// Validates individual dimension category settings.
    /// </summary>
    /// <param name="doc">The document containing elements.</param>
    /// <param name="settings">The dimension settings.</param>
    /// <param name="elementsByCategory">Collected elements organized by category.</param>
    private static void ValidateCategorySettings(
        Document doc,
        DimensionViewByCategorySettings settings,
        Dictionary<int, List<Element>> elementsByCategory)
    {
        // Validate simple categories
        var simpleSettings = settings.DimensionCategoryOrGroupSettings.OfType<DimensionCategorySetting>();
        // Each top-level category setting is checked on its own; the first failing one throws.
        foreach (var dimensionCategorySetting in simpleSettings)
        {
            ValidateDimensionCategorySetting(doc, dimensionCategorySetting, elementsByCategory);
        }
        // Validate grouped settings
        var groupSettings = settings.DimensionCategoryOrGroupSettings.OfType<GroupDimensionCategorySetting>();
        foreach (var groupDimensionSetting in groupSettings)
        {
            // Nested settings are validated with the same rules as top-level ones, so a group
            // cannot bypass the reference or linked-element checks.
            foreach (var dimensionCategorySetting in groupDimensionSetting.DimensionCategorySettingsInsideGroup)
            {
                ValidateDimensionCategorySetting(doc, dimensionCategorySetting, elementsByCategory);
            }
        }
    }

    /// <summary>
    /// Builds view dimension data by processing each view with its elements and settings.
    /// </summary>
    /// <param name="doc">The document containing elements.</param>
    /// <param name="viewsSelected">List of views to process.</param>
    /// <param name="settings">Dimension settings.</param>
    /// <param name="elementsByCategory">Collected elements organized by category.</param>
    /// <param name="groupElementUnits">Optional group element units.</param>
    /// <returns>List of view dimension data ready for dimensioning.</returns>
    private static List<ViewDimensionData> BuildViewDimensionData(
        Document doc,
        List<View> viewsSelected,
        DimensionViewByCategorySettings settings,
        Dictionary<int, List<Element>> elementsByCategory,
        GlyphGroupElementUnits? groupElementUnits)
    {
        var viewDimensionData = new List<ViewDimensionData>();
        // Shared across every view and every category in this run. ProcessIndividualCategory adds
        // each family type id it accepts, and later instances of that type skip the
        // reference-plane check entirely.
        var uniqueFamiliesIds = new List<int>();
        foreach (var view in viewsSelected)
        {
            // A view collects one DimensionElementData per setting (or per group entry) that
            // yields at least one model element.
            var viewData = new ViewDimensionData(view);

            // Process individual category settings
            foreach (var dimensionCategorySetting in settings.DimensionCategoryOrGroupSettings.OfType<DimensionCategorySetting>())
            {
                // Returns only the elements of this category visible in this view, already
                // filtered by family-type reference checks.
                var modelElements = ProcessIndividualCategory(doc, view, elementsByCategory, dimensionCategorySetting, uniqueFamiliesIds);
                if (modelElements.Any())
                {
                    viewData.AddDimensionData(new DimensionElementData(
                        modelElements,
                        dimensionCategorySetting));
                }
            }

            // Process grouped category settings
            foreach (var groupSetting in settings.DimensionCategoryOrGroupSettings.OfType<GroupDimensionCategorySetting>())
            {
                // Group results are tagged below with the group name and the group setting, so the
                // inner category setting is kept alongside its group.
                var groupedModelElements = ProcessGroupedCategories(doc, view, elementsByCategory, groupSetting, uniqueFamiliesIds, groupElementUnits);

                foreach (var (modelElements, customSettings) in groupedModelElements)
                {
                    if (modelElements.Any())
                    {
                        viewData.AddDimensionData(new DimensionElementData(
                            modelElements,
                            customSettings,
                            groupSetting.GroupName,
                            groupSetting));
                    }
                }
            }

            // Views with no data are discarded here rather than passed on empty.
            if (viewData.DimensionData.Any())
            {
                viewDimensionData.Add(viewData);
            }
        }

        // Reached when every view was dropped, for example when the selected elements are hidden
        // in every chosen view; the log note is longer than the exception text.
        if (!viewDimensionData.Any())
        {
            var viewLog = new TaskLog
            {
                Status = Logger.Status.Warning,
                Notes = "Unable to create dimensions. Please ensure that the selected elements are visible in the chosen views and that appropriate dimension settings have been configured for their categories."
            };
            GlyphLogger.Log(viewLog);
            throw new GlyphException(Logger.Status.Warning, "No elements available for dimensioning.");
        }

        return viewDimensionData;
    }

    /// <summary>
    /// Processes view dimension data based on selection mode.
    /// </summary>
    /// <param name="doc">The document.</param>
    /// <param name="viewDimensionData">View dimension data to process.</param>
    /// <param name="selectionMode">The selection mode to apply.</param>
    /// <returns>Filtered view dimension data based on selection mode.</returns>
    private static List<ViewDimensionData> ProcessByLineSelectionMode(Document doc, List<ViewDimensionData> viewDimensionData, SelectionModeEnum selectionMode)
    {
        // Any other selection mode returns the list unchanged.
        if (selectionMode == SelectionModeEnum.ByLine)
        {
            var firstViewData = viewDimensionData.FirstOrDefault();
            var firstView = firstViewData?.View;

            // When the first built view is not the active view, the list is replaced by one entry
            // for the active view. That entry reuses the first view's dimension data, and the data
            // built for every other view is discarded.
            if (firstView is not null && firstView.UniqueId != doc.ActiveView.UniqueId)
            {
                viewDimensionData.Clear();
                var newViewDimSetting = new ViewDimensionData(doc.ActiveView);

                foreach (var dimElemData in firstViewData.DimensionData)
                {
                    newViewDimSetting.AddDimensionData(dimElemData);
                }

                viewDimensionData.Add(newViewDimSetting);
                firstView = doc.ActiveView;
            }

            // Checks the view actually used (the active view if it replaced the first one). A view
            // whose up direction is parallel to the Z axis is rejected, which the message
            // describes as elevations and sections.
            if (firstView is not null && firstView.UpDirection.IsParallel(XYZ.BasisZ))
            {
                var viewLog = new TaskLog
                {
                    Status = Logger.Status.Error,
                    Notes = "By Line dimensioning feature is not available for elevations or sections.", ElementAction = ElementAction.SelectByLine
                };
                GlyphLogger.Log(viewLog);
                throw new GlyphException(Logger.Status.Error, "By Line dimensioning feature is not available for elevations or sections.");
            }

            // Reached when the first view already was the active view but several views were
            // built; only the first entry is kept.
            if (viewDimensionData.Count > 1)
            {
                viewDimensionData = new List<ViewDimensionData> { viewDimensionData.FirstOrDefault()! };
            }
        }

        return viewDimensionData;
    }

    /// <summary>
    /// Validates and collects elements from both individual and group selections.
    /// </summary>
    /// <param name="doc">The document containing elements.</param>
    /// <param name="glyphElementUnits">Individual element units.</param>
    /// <param name="groupElementUnits">Optional group element units.</param>
    /// <param name="allCategoriesIds">All valid category IDs to collect.</param>
    /// <returns>Dictionary of elements organized by category ID.</returns>
    private static Dictionary<int, List<Element>> ValidateAndCollectElements(
        Document doc,
        List<GlyphElementUnit> glyphElementUnits,
        GlyphGroupElementUnits? groupElementUnits,
        List<int> allCategoriesIds)
    {
        var elementsByCategory = new Dictionary<int, List<Element>>();
        // Input ids from individual units and from every unit in every dimension group are merged
        // and then deduplicated, so an element picked both ways is collected once.
        var individualInputIds = glyphElementUnits.SelectMany(u => u.InputUniqueIds).ToList();
        var groupInputIds = new List<string>();

        // When there are no groups, or DimensionGroups is null, only the individual selection is
        // used.
        if (groupElementUnits?.DimensionGroups != null)
        {
            groupInputIds = groupElementUnits.DimensionGroups
                .SelectMany(g => g.ElementUnits)
                .SelectMany(eu => eu.InputUniqueIds)
                .ToList();
        }

        var allInputIds = individualInputIds.Concat(groupInputIds).Distinct().ToList();

        if (!allInputIds.Any())
        {
            var elementLog = new TaskLog
            {
                Status = Logger.Status.Warning,
                Notes = "No elements were selected from either individual selections or grouped selections."
            };
            GlyphLogger.Log(elementLog);
            throw new GlyphException(Logger.Status.Warning, "No elements were selected from either individual selections or grouped selections.");
        }

        foreach (var inputId in allInputIds)
        {
            // Linked ids are resolved through the matching linked document. Views and unresolvable
            // ids are skipped silently, because view problems were already reported by
            // ValidateAndProcessViews.
            var element = GetElementFromId(doc, inputId);
            if (element == null || element is View)
            {
                continue;
            }

            var category = element.Category;
            if (category == null)
            {
                continue;
            }

            var catId = category.Id;
            // The category id is compared as an integer from
            // FamilyElementUtil.GetElementIdInteger, the same form used as the dictionary key. For
            // example, an element whose category integer matches the walls setting's CategoryId is
            // stored under that key.
            if (catId == ElementId.InvalidElementId || !allCategoriesIds.Contains(FamilyElementUtil.GetElementIdInteger(catId)))
            {
                continue;
            }

            // Creates the list the first time an element of a category is met; later elements of
            // that category append to it.
            if (!elementsByCategory.ContainsKey(FamilyElementUtil.GetElementIdInteger(catId)))
            {
                elementsByCategory[FamilyElementUtil.GetElementIdInteger(catId)] = new List<Element>();
            }

            elementsByCategory[FamilyElementUtil.GetElementIdInteger(catId)].Add(element);
        }

        // Throws when elements were selected but none belong to a configured category.
        if (!elementsByCategory.Any())
        {
            var log = new TaskLog
            {
                Status = Logger.Status.Warning,
                Notes = "No elements from the selected categories are present in any view(s). Elements may have been found in individual or grouped selections, but none match the required categories."
            };
            GlyphLogger.Log(log);
            throw new GlyphException(Logger.Status.Warning, "No elements from selected categories found in views.");
        }

        return elementsByCategory;
    }

    /// <summary>
    /// Gets an element from an ID that can be element/view or linked element.
    /// </summary>
    /// <param name="doc">The main document.</param>
    /// <param name="elementId">The element ID string.</param>
    /// <returns>The element if found, otherwise null.</returns>
    private static Element? GetElementFromId(Document doc, string elementId)
    {
        Element? element = null;

        if (elementId.Contains("@"))
        {
            string[] subs = elementId.Split('@');
            // Searches all documents open in the application behind RevitState.Document, not the
            // doc parameter, so a linked document must be loaded to resolve.
            var docs = RevitState.Document.Application.Documents;
            var linkedDoc = docs
                .OfType<Document>()
                .FirstOrDefault(x => x.Title.Equals(subs.LastOrDefault()));

            // An unmatched title is logged and returns null, which callers treat as an element to
            // skip.
            if (linkedDoc is null)
            {
                var log = new TaskLog
                {
                    Status = Logger.Status.Error,
                    Notes = "Document selected is invalid."
                };
                GlyphLogger.Log(log);
                return null;
            }
            element = linkedDoc.GetElement(subs.FirstOrDefault());
        }
        else
        {
            // Ids without "@" are resolved in the given document only.
            element = doc.GetElement(elementId);
        }

        return element;
    }

    /// <summary>
    /// Validates a single dimension category setting against available elements.
    /// </summary>
    /// <param name="doc">The document to validate against.</param>
    /// <param name="dimensionCategorySetting">The dimension category setting to validate.</param>
    /// <param name="elementsByCategory">All available elements organized by category.</param>
    /// <exception cref="GlyphException">Thrown when category settings are invalid.</exception>
    private static void ValidateDimensionCategorySetting(
        Document doc,
        DimensionCategorySetting dimensionCategorySetting,
        Dictionary<int, List<Element>> elementsByCategory)
    {
        // The integer CategoryId is cast to BuiltInCategory; a value of -1 returns immediately and
        // skips every check below.
        var categoryToDimension = (BuiltInCategory)dimensionCategorySetting.CategoryId;
        if ((long)categoryToDimension == -1)
        {
            return;
        }
        // A setting passes when it has at least one selected reference index or at least one
        // non-blank custom plane name; a null collection counts as empty for both.
        var hasReferences = dimensionCategorySetting.ReferencesSelectedIndexes?.Any() == true;
        var hasCustomReferences = dimensionCategorySetting.CustomReferencePlaneNames?.Any(n => !string.IsNullOrWhiteSpace(n)) == true;
        if (!hasReferences && !hasCustomReferences)
        {
            // Uses the enum member name for the message, since no category element is looked up at
            // this point.
            var categoryName = categoryToDimension.ToString();
            var eventLog = new TaskLog
            {
                Status = Logger.Status.Error,
                Notes = $"No references selected for category: {categoryName}, please select the reference in the settings tab."
            };
            GlyphLogger.Log(eventLog);
            throw new GlyphException(Logger.Status.Error,
                $"No references selected for category: {categoryName}, please select the reference in the settings tab.");
        }

        // Wall settings also need at least one DimensionOption; other categories have no such
        // requirement here.
        if (dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.WallsCategoryEnum)
            && !dimensionCategorySetting.DimensionOptions.Any())
        {
            var eventLog = new TaskLog
            {
                Status = Logger.Status.Error,
                Notes = "No dimension wall options were selected for wall/curtain wall dimensions."
            };
            GlyphLogger.Log(eventLog);
            throw new GlyphException(Logger.Status.Error,
                $"No dimension wall options were selected for wall/curtain wall dimensions.");
        }

        // Null when no element of this category was collected, in which case the linked-element
        // checks below are skipped.
        var elements = elementsByCategory.FirstOrDefault(
            x => x.Key.Equals(dimensionCategorySetting.CategoryId)).Value;

        // An element counts as linked when its document title differs from the title of
        // RevitState.Document; one such element is enough to apply the rules below to the whole
        // category.
        if (elements != null && elements.Any(x => x.Document.Title != RevitState.Document.Title))
        {
            if (dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.WallsCategoryEnum))
            {
                // For linked walls, exactly one option that is not StackedWallPrimary throws. Two
                // or more options, or StackedWallPrimary alone, are let through.
                if (dimensionCategorySetting.DimensionOptions.Count == 1
                     && !dimensionCategorySetting.DimensionOptions.FirstOrDefault()!.Equals(DimensionOption.StackedWallPrimary))
                {
                    var eventLog = new TaskLog
                    {
                        Status = Logger.Status.Warning,
                        Notes = $"Exterior wall dimensions are not supported for linked walls at this time"
                    };
                    GlyphLogger.Log(eventLog);
                    throw new GlyphException(Logger.Status.Warning,
                       $"Exterior wall dimensions are not supported for linked walls at this time");
                }
            }
            // Linked levels, railings, doors and windows are rejected outright; the label in the
            // message is chosen below and defaults to "levels".
            if (dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.LevelCategoryEnum) ||
                dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.RailingCategoryEnum) ||
                dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.DoorsCategoryEnum) ||
                dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.WindowCategoryEnum))
            {
                var elementType = "levels";
                if (dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.RailingCategoryEnum)) { elementType = "railings"; }
                else if (dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.DoorsCategoryEnum)) { elementType = "doors"; }
                else if (dimensionCategorySetting.CategoryId.Equals(EnumToIntConverter.WindowCategoryEnum)) { elementType = "windows"; }

                var eventLog = new TaskLog
                {
                    Status = Logger.Status.Warning,
                    Notes = $"The dimensioning of linked {elementType} is not currently supported."
                };
                GlyphLogger.Log(eventLog);
                throw new GlyphException(Logger.Status.Warning,
                    $"The dimensioning of linked {elementType} is not currently supported.");
            }
        }
    }

    /// <summary>
    /// Processes a single category for a view, returning model elements with references.
    /// </summary>
    /// <param name="doc">The document containing elements.</param>
    /// <param name="view">The view containing the elements.</param>
    /// <param name="elementsByCategory">All elements organized by category.</param>
    /// <param name="dimensionCategorySetting">The category setting to process.</param>
    /// <param name="uniqueFamiliesIds">Collection of family type ids processed so far.</param>
    /// <returns>List of model elements with references for dimensioning.</returns>
    private static List<ModelElement> ProcessIndividualCategory(
        Document doc,
        View view,
        Dictionary<int, List<Element>> elementsByCategory,
        DimensionCategorySetting dimensionCategorySetting,
        List<int> uniqueFamiliesIds)
    {
        // A category with no collected elements returns an empty list without logging, because
        // nothing of it was selected.
        if (!elementsByCategory.ContainsKey(dimensionCategorySetting.CategoryId))
        {
            return new List<ModelElement>();
        }

        var elementCategory = elementsByCategory.FirstOrDefault(x => x.Key == dimensionCategorySetting.CategoryId);
        // Narrows the collected elements to those of this category that DimensionRefineryUtilities
        // reports for this view.
        var modelElements = DimensionRefineryUtilities.GetElementsOfCategoryInView(
            doc,
            view.Id,
            new ElementId((BuiltInCategory)elementCategory.Key),
            elementCategory.Value).ToList();

        // The display name falls back to the numeric key when Category.GetCategory returns null;
        // it is used only in log text.
        var dimensionCategory = Category.GetCategory(view.Document, new ElementId((BuiltInCategory)elementCategory.Key));
        var dimensionCategoryName = dimensionCategory == null ? elementCategory.Key.ToString() : dimensionCategory.Name;

        // No visible elements gives one warning per view and category, then an empty list, so the
        // caller adds no data for it.
        if (!modelElements.Any())
        {
            var elementIdLog = new TaskLog
            {
                ElementId = $"{view.Id} - {elementCategory.Key}",
                ElementName = $"{view.Title} - {dimensionCategoryName}",
                ElementAction = ElementAction.SelectElementsByCategory,
                Status = Logger.Status.Warning,
                Notes = $"No elements are visible for category: {dimensionCategoryName}"
            };
            GlyphLogger.Log(elementIdLog);
            return new List<ModelElement>();
        }

        var isReferenceDimensioning = dimensionCategorySetting.DimensionOptions.Contains(DimensionOption.ByReferences);
        // Categories in singleBuiltInCategoriesReferences, and any setting without the
        // ByReferences option, return every visible element with no family reference check.
        if (singleBuiltInCategoriesReferences.Contains(elementCategory.Key) || !isReferenceDimensioning)
        {
            return modelElements;
        }

        var referencesSelected = new List<int>();
        // Copies the indexes so the loop below iterates a local list.
        referencesSelected.AddRange(dimensionCategorySetting.ReferencesSelectedIndexes);

        var validModelElements = new List<ModelElement>();
        // invalidFamilyTypeIds collects types rejected in this call for the final filter.
        // familyTypeValidationCache ensures each type is checked only once, even when many
        // instances share it.
        var invalidFamilyTypeIds = new HashSet<int>();
        var familyTypeValidationCache = new Dictionary<int, bool>();

        foreach (var modelElement in modelElements)
        {
            // Non-family elements are not validated here and are kept by the filter further down.
            if (modelElement.Element is not FamilyInstance familyInstance)
            { continue; }
            var elementFamilyTypeId = FamilyElementUtil.GetElementIdInteger(familyInstance.GetTypeId());
            // Types accepted earlier in the run or already checked in this call are skipped. A
            // type rejected in an earlier call is not in uniqueFamiliesIds, so it is checked
            // again.
            if (uniqueFamiliesIds.Contains(elementFamilyTypeId) || familyTypeValidationCache.ContainsKey(elementFamilyTypeId))
            {
                continue;
            }

            var elementType = doc.GetElement(modelElement.Element.GetTypeId()) as FamilySymbol;
            // Log label: the quoted type name parameter (or the element id when it has none)
            // followed by the element id, or just the element id when the type is not a
            // FamilySymbol.
            var elementName = elementType != null
                ? $"\"{modelElement.Element.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsValueString() ?? modelElement.Element.Id.ToString()}\" (ID: {modelElement.Element.Id})"
                : modelElement.Element.Id.ToString();
            var validReferenceCount = 0;
            var unsupportedReferencePlanes = new List<string>();
            var notFoundCustomNames = new List<string>();

            // Each selected index counts when the plane exists in the family. Otherwise the
            // FamilyInstanceReferenceType reported through the out value is recorded for an info
            // log.
            foreach (var selectedIndex in referencesSelected)
            {
                if (FamilyInstanceReferenceExtractor.DoesReferencePlaneExistInFamily(
                        familyInstance,
                        selectedIndex,
                        out FamilyInstanceReferenceType fIReference))
                {
                    validReferenceCount++;
                }
                else
                {
                    unsupportedReferencePlanes.Add(fIReference.ToString());
                }
            }

            var hasCustomNames = dimensionCategorySetting.CustomReferencePlaneNames != null
                                && dimensionCategorySetting.CustomReferencePlaneNames.Any(name => !string.IsNullOrWhiteSpace(name));

            // Blank custom names are skipped. Each of the others is resolved against the instance
            // with the case variants tried by ResolveCustomReferencePlaneName.
            if (hasCustomNames)
            {
                var customNames = dimensionCategorySetting.CustomReferencePlaneNames!;
                for (int n = 0; n < customNames.Count; n++)
                {
                    var customName = customNames[n];
                    if (string.IsNullOrWhiteSpace(customName))
                    {
                        continue;
                    }

                    var resolvedName = ResolveCustomReferencePlaneName(familyInstance, customName);
                    if (resolvedName != null)
                    {
                        validReferenceCount++;
                        // When a name matches only under different casing, the setting's own list
                        // is overwritten in place. Later instances, later views and the
                        // dimensioning that uses this setting then see the casing found in the
                        // family.
                        if (!resolvedName.Equals(customName, StringComparison.Ordinal))
                        {
                            customNames[n] = resolvedName;
                        }
                    }
                    else
                    {
                        notFoundCustomNames.Add(customName);
                    }
                }
            }

            // One valid reference is enough. For example, with three indexes selected and one
            // found, the type is accepted and two info entries are logged for the missing planes.
            var hasValidReferences = validReferenceCount > 0;

            foreach (var unsupported in unsupportedReferencePlanes)
            {
                var eventLog = new TaskLog
                {
                    ElementId = $"{view.Id} - {elementCategory.Key}",
                    ElementName = $"{view.Title} - {dimensionCategoryName}",
                    ElementAction = ElementAction.SelectElementsByCategory,
                    Status = Logger.Status.Info,
                    Notes = $"Standard reference plane \"{unsupported}\" not found in family type {elementName} of category \"{dimensionCategoryName}\"."
                };
                GlyphLogger.Log(eventLog);
            }

            foreach (var notFound in notFoundCustomNames)
            {
                var eventLog = new TaskLog
                {
                    ElementId = $"{view.Id} - {elementCategory.Key}",
                    ElementName = $"{view.Title} - {dimensionCategoryName}",
                    ElementAction = ElementAction.SelectElementsByCategory,
                    Status = Logger.Status.Info,
                    Notes = $"Custom reference plane \"{notFound}\" not found in family type {elementName} of category \"{dimensionCategoryName}\"."
                };
                GlyphLogger.Log(eventLog);
            }

            // The count in the message is the selected indexes plus non-blank custom names. For
            // example, two indexes and one custom name read "0 out of 3 checked".
            if (!hasValidReferences)
            {
                var eventLog = new TaskLog
                {
                    ElementId = $"{view.Id} - {elementCategory.Key}",
                    ElementName = $"{view.Title} - {dimensionCategoryName}",
                    ElementAction = ElementAction.SelectElementsByCategory,
                    Status = Logger.Status.Info,
                    Notes = $"Family type {elementName} of category \"{dimensionCategoryName}\" has no valid references (0 out of {dimensionCategorySetting.ReferencesSelectedIndexes.Count + (hasCustomNames ? dimensionCategorySetting.CustomReferencePlaneNames!.Count(n => !string.IsNullOrWhiteSpace(n)) : 0)} checked). " +
                            $"Elements of this type will be skipped."
                };
                GlyphLogger.Log(eventLog);
            }

            // Accepted types go into the shared list so later views and categories skip them.
            // Rejected types are recorded only for this call's filter.
            familyTypeValidationCache[elementFamilyTypeId] = hasValidReferences;
            if (hasValidReferences) { uniqueFamiliesIds.Add(elementFamilyTypeId); }

            if (!hasValidReferences)
            {
                invalidFamilyTypeIds.Add(elementFamilyTypeId);
            }
        }

        // Removes only instances whose type was rejected in this call. Instances of types accepted
        // now or earlier, and non-family elements, are kept.
        var filteredModelElements = modelElements
            .Where(modelElement =>
            {
                if (modelElement.Element is not FamilyInstance fi)
                {
                    return true;
                }
                var typeId = FamilyElementUtil.GetElementIdInteger(fi.GetTypeId());
                return !invalidFamilyTypeIds.Contains(typeId);
            })
            .ToList();

        // Warns when the reference checks removed every visible element; the empty list then adds
        // no data for this category.
        if (!filteredModelElements.Any() && modelElements.Any())
        {
            var eventLog = new TaskLog
            {
                ElementId = $"{view.Id} - {elementCategory.Key}",
                ElementName = $"{view.Title} - {dimensionCategoryName}",
                ElementAction = ElementAction.SelectElementsByCategory,
                Status = Logger.Status.Warning,
                Notes = $"All elements of category \"{dimensionCategoryName}\" were excluded because their family types are missing required reference planes."
            };
            GlyphLogger.Log(eventLog);
        }

        return filteredModelElements;
    }

    /// <summary>
    /// Processes grouped categories for a view according to the combine strategy.
    /// </summary>
    /// <param name="doc">The document containing elements.</param>
    /// <param name="view">The view containing the elements.</param>
    /// <param name="elementsByCategory">All elements organized by category.</param>
    /// <param name="groupSetting">The group category setting to process.</param>
    /// <param name="uniqueFamiliesIds">Collection of family type ids processed so far.</param>
    /// <param name="groupElementUnits">Optional group element units.</param>
    /// <returns>List of tuples containing model elements and their settings.</returns>
    private static List<(List<ModelElement> modelElements, DimensionCategorySetting customSettings)> ProcessGroupedCategories(
        Document doc,
        View view,
        Dictionary<int, List<Element>> elementsByCategory,
        GroupDimensionCategorySetting groupSetting,
        List<int> uniqueFamiliesIds,
        GlyphGroupElementUnits? groupElementUnits)
    {
        var result = new List<(List<ModelElement>, DimensionCategorySetting)>();

        // Only the single GlyphGroupElementUnits whose GroupName matches this setting is used. A
        // mismatch, or null units with a named group, logs a warning and returns no entries.
        if (groupElementUnits?.GroupName != groupSetting.GroupName)
        {
            var elementIdLog = new TaskLog
            {
                ElementId = $"{view.Id} - Group",
                ElementName = $"{view.Title} - {groupSetting.GroupName}",
                ElementAction = ElementAction.SelectElementsByCategory,
                Status = Logger.Status.Warning,
                Notes = $"No matching group found for: {groupSetting.GroupName}. Available group: {groupElementUnits?.GroupName}"
            };
            GlyphLogger.Log(elementIdLog);
            return result;
        }

        // CombineAll stores results by CategoryId. If two inner settings share a category, the
        // later one's elements and setting replace the earlier one's.
        if (groupSetting.CombineStrategy == DimensionGroupingStrategy.CombineAll)
        {
            var combinedElementsByCategory = new Dictionary<int, (List<ModelElement>, DimensionCategorySetting)>();
            foreach (var categorySetting in groupSetting.DimensionCategorySettingsInsideGroup)
            {
                var modelElements = ProcessIndividualCategory(doc, view, elementsByCategory, categorySetting, uniqueFamiliesIds);

                if (modelElements.Any())
                {
                    combinedElementsByCategory[categorySetting.CategoryId] = (modelElements, categorySetting);
                }
            }

            // Each surviving category becomes its own tuple; the grouping itself is carried by the
            // group name attached in BuildViewDimensionData.
            if (combinedElementsByCategory.Any())
            {
                foreach (var kvp in combinedElementsByCategory)
                {
                    result.Add((kvp.Value.Item1, kvp.Value.Item2));
                }
            }
        }
        else if (groupSetting.CombineStrategy == DimensionGroupingStrategy.CombineDuplicates)
        {
            foreach (var categorySetting in groupSetting.DimensionCategorySettingsInsideGroup)
            {
                var modelElements = ProcessIndividualCategory(doc, view, elementsByCategory, categorySetting, uniqueFamiliesIds);

                if (modelElements.Any())
                {
                    result.Add((modelElements, categorySetting));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Resolves a custom reference plane name against a family instance, trying several
    /// case variations to tolerate common Revit case mismatches.
    /// </summary>
    /// <param name="familyInstance">The family instance to search within.</param>
    /// <param name="name">The custom reference plane name to resolve.</param>
    /// <returns>The correctly-cased name found in the family, or <c>null</c> if no match is found.</returns>
    private static string? ResolveCustomReferencePlaneName(
        FamilyInstance familyInstance, string name)
    {
        // Blank names never match. Otherwise variants are tried in order: exact, upper, title
        // case, lower, and the first one the family knows is returned.
        if (string.IsNullOrWhiteSpace(name))
        { return null; }

        // Exact match
        if (familyInstance.GetReferenceByName(name) != null)
        { return name; }

        // All uppercase
        var upper = name.ToUpperInvariant();
        // Each later variant is tried only when it differs from the variants already tried, which
        // avoids repeated GetReferenceByName lookups. An all-uppercase input therefore tries only
        // the exact name, title case and lowercase.
        if (!upper.Equals(name, StringComparison.Ordinal) &&
            familyInstance.GetReferenceByName(upper) != null)
        { return upper; }

        // Title Case (e.g. "Center (Front/Back)")
        var title = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name.ToLowerInvariant());
        // Title case lowercases first, so "center (front/back)" fails as written and in uppercase,
        // then matches as "Center (Front/Back)", which is returned.
        if (!title.Equals(name, StringComparison.Ordinal) &&
            !title.Equals(upper, StringComparison.Ordinal) &&
            familyInstance.GetReferenceByName(title) != null)
        { return title; }

        // All lowercase
        var lower = name.ToLowerInvariant();
        // Lowercase is the last variant tried; it is skipped when equal to any earlier one.
        if (!lower.Equals(name, StringComparison.Ordinal) &&
            !lower.Equals(upper, StringComparison.Ordinal) &&
            !lower.Equals(title, StringComparison.Ordinal) &&
            familyInstance.GetReferenceByName(lower) != null)
        { return lower; }

        // Null tells the caller to record the original name as not found.
        return null;
    }
    #endregion

    /// <summary>
    /// Category ids exempt from the per-family-type reference check in ProcessIndividualCategory:
    /// their visible elements are returned unfiltered. The list is static and shared by every call;
    /// the shown code only reads it.
    /// </summary>
    private static List<int> singleBuiltInCategoriesReferences = new List<int>() {
        EnumToIntConverter.LevelCategoryEnum,
        EnumToIntConverter.GridsCategoryEnum,
        EnumToIntConverter.DuctsCategoryEnum,
        EnumToIntConverter.RailingCategoryEnum,
        -2000175,
        EnumToIntConverter.StructuralFramingCategoryEnum,
        EnumToIntConverter.PipesCategoryEnum,
        EnumToIntConverter.FloorsCategoryEnum,
        EnumToIntConverter.CeilingsCategoryEnum,
        EnumToIntConverter.WallsCategoryEnum,
        EnumToIntConverter.WindowCategoryEnum,
        EnumToIntConverter.DoorsCategoryEnum,
    };
}

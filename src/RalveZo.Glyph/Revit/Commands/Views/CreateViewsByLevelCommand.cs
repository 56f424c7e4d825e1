/*
 * Creates Revit plan views (floor, ceiling, engineering and area plans) for each selected level,
 * either as new views or as dependents of a chosen parent view. Execute first calls
 * SettingsPreprocessor, which checks the selection and the settings and resolves them into levels
 * plus four tuples, one per plan type, each holding a setting, view family type, parent view and
 * template. CreateViewsByLevel then walks the levels inside one TransactionGroup and calls
 * CreatePlanView for each configured type in a fixed order: floor, ceiling, engineering, area. A
 * list of view names is shared across these calls and grows as views are made, so every new name
 * stays unique. CreatePlanView reuses a single Transaction for up to three commits: create, name
 * and template; annotation crop; parameters. The results are mapped back so each level's UniqueId
 * points to the UniqueIds of the views made for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using RalveZo.Common;
using RalveZo.Common.Extensions;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Commands.Views.Helpers;
using RalveZo.Revit;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Parameters;
using RalveZo.Revit.Views;
using ViewType = RalveZo.Glyph.Model.Enums.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Views;

/// <summary>
/// Manual mode means Revit opens no transaction for this command, so every model change below must
/// run inside the TransactionGroup and Transactions this class opens itself.
/// </summary>
[Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
public class CreateViewsByLevelCommand : GlyphExternalCommand
{
    /// <summary>
    /// Checks all inputs before any model change and returns the levels followed by the floor,
    /// ceiling, engineering and area plan tuples, in that order. A tuple stays (null, null, null,
    /// null) when its type is not set to be made. Each fatal problem is logged as a TaskLog and
    /// then thrown as a GlyphException, so the first one found stops the command.
    /// </summary>
    private (
        List<Level>, (ViewCreationSetting, ViewFamilyType, View, View),
           (ViewCreationSetting, ViewFamilyType, View, View),
           (ViewCreationSetting, ViewFamilyType, View, View),
           (ViewCreationSetting, ViewFamilyType, View, View)
    )
    SettingsPreprocessor(Document doc, IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits)
    {
        // A null list and an empty list are both fatal and share one message.
        if (glyphElementUnits == null || !glyphElementUnits.Any())
        {
            var log = new TaskLog()
            {
                Status = Status.Error,
                Notes = "No levels were selected."
            };
            GlyphLogger.Log(log);
            throw new GlyphException(Status.Error, "No levels were selected.");

        }

        // A unit can carry several ids, so three units with two ids each give six ids here. Units
        // whose id lists are all empty pass the check above but leave nothing, which is caught
        // next.
        var glyphElementIds = glyphElementUnits.SelectMany(u => u.InputUniqueIds).ToList();
        if (!glyphElementIds.Any())
        {
            var log = new TaskLog()
            {
                Status = Status.Error,
                Notes = "No levels were selected."

            };
            GlyphLogger.Log(log);
            throw new GlyphException(Status.Error, "No levels were selected.");

        }

        // Settings of any other type cast to null and are reported as not chosen.
        var viewCreationSettings = taskSettings as ViewCreationSettings;

        if (viewCreationSettings == null)
        {
            var log = new TaskLog()

            {
                Status = Status.Warning,
                Notes = "No view creation settings were chosen."
            };
            GlyphLogger.Log(log);
            throw new GlyphException(Status.Warning, "No view creation settings were chosen.");
        }
        // Only entries with MakeView set count. If every entry is switched off, the command stops
        // here even though levels were picked.
        var viewSettingsToMake = viewCreationSettings.AllViewCreationSettings.Where(x => x.MakeView).ToList();

        if (viewCreationSettings == null || !viewSettingsToMake.Any())
        {
            var log = new TaskLog()
            {
                Status = Status.Error,
                Notes = "No view type settings were chosen."
            };
            GlyphLogger.Log(log);
            throw new GlyphException(Status.Error, "No view type settings were chosen.");
        }

        var levels = new List<Level>();
        // Ids that don't resolve, or that resolve to something other than a Level, are logged and
        // skipped instead of stopping the command. For example, five ids with one pointing at a
        // wall give four levels.
        foreach (var uid in glyphElementIds)
        {
            var element = doc.GetElement(uid);
            if (element == null || element is not Level)
            {
                var log = new TaskLog()
                {
                    Status = Status.Warning,
                    Notes = "Level selected is invalid."
                };
                GlyphLogger.Log(log);
                continue;
            }

            levels.Add(element as Level);
        }

        // The command stops here only when every id was skipped.
        if (!levels.Any())
        {
            var log = new TaskLog()
            {
                Status = Status.Error,
                Notes = "No Levels were selected."
            };
            GlyphLogger.Log(log);

            throw new GlyphException(Status.Warning, "No Levels were selected.");
        }

        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) planViewSettings = (null, null, null, null);
        // FirstOrDefault takes the first FloorPlan entry with MakeView set, so any later entry of
        // the same type is ignored. The same lookup and checks repeat below for ceiling,
        // engineering and area plans.
        var planSetting = viewCreationSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.FloorPlan);
        if (planSetting != null)
        {
            ViewFamilyType vft;
            // Catches both a missing id and an id that resolves to something other than a
            // ViewFamilyType, so vft can be dereferenced safely below.
            if (planSetting.ViewFamilyTypeId == null || doc.GetElement(planSetting.ViewFamilyTypeId) as ViewFamilyType == null)
            {
                var log = new TaskLog()
                {
                    Status = Status.Warning,
                    Notes = "Plan view family type selected is invalid."
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, "Plan view family type selected is invalid.");

            }
            else
            {
                vft = doc.GetElement(planSetting.ViewFamilyTypeId) as ViewFamilyType;
            }

            // The family's FamilyName must equal the name ViewTypeToRevitViewFamilyName gives for
            // this view type. A family type made for another kind of plan is rejected.
            if (!vft.FamilyName.Equals(planSetting.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                var log = new TaskLog()
                {
                    ElementAction = ElementAction.Invalid,
                    Status = Status.Warning,
                    Notes = $"View family type is not valid to create {planSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, $"View family type is not valid to create {planSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            // Create mode stores no parent view. If the template id resolves to no View, the
            // template slot is null and CreatePlanView applies no template.
            if (planSetting.CreationModeSelected == ViewCreationMode.Create)
            {
                planViewSettings = (planSetting, vft, null, doc.GetElement(planSetting.ViewTemplate) as View);
            }
            // Duplicate mode needs a parent view that exists and accepts dependent duplicates. If
            // the mode is neither Create nor Duplicate, the tuple stays all-null and
            // CreateViewsByLevel skips this type.
            if (planSetting.CreationModeSelected == ViewCreationMode.Duplicate)
            {
                var parentView = doc.GetElement(planSetting.ParentViewIdSelected) as View;
                if (parentView == null || !parentView.CanViewBeDuplicated(ViewDuplicateOption.AsDependent))
                {
                    var log = new TaskLog()
                    {
                        Status = Status.Warning,
                        Notes = "Parent view selected is invalid."
                    };
                    GlyphLogger.Log(log);
                    throw new GlyphException(Status.Warning, "Parent view selected is invalid.");
                }

                planViewSettings = (planSetting, vft, parentView, doc.GetElement(planSetting.ViewTemplate) as View);
            }
        }

        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) rcpViewSettings = (null, null, null, null);
        // These are the same checks as for floor plans, applied to the first CeilingPlan entry
        // with MakeView set.
        var rcpSetting = viewCreationSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.CeilingPlan);
        if (rcpSetting != null)
        {
            ViewFamilyType vft;
            if (rcpSetting.ViewFamilyTypeId == null || doc.GetElement(rcpSetting.ViewFamilyTypeId) as ViewFamilyType == null)
            {
                var log = new TaskLog()
                {
                    Status = Status.Warning,
                    Notes = "RCP view family type selected is invalid."
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, "RCP view family type selected is invalid.");

            }
            else
            {
                vft = doc.GetElement(rcpSetting.ViewFamilyTypeId) as ViewFamilyType;
            }

            if (!vft.FamilyName.Equals(rcpSetting.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                var log = new TaskLog()
                {
                    ElementAction = ElementAction.Insert,
                    Status = Status.Warning,
                    Notes = $"View family type is not valid to create {rcpSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, $"View family type is not valid to create {rcpSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            if (rcpSetting.CreationModeSelected == ViewCreationMode.Create)
            {
                rcpViewSettings = (rcpSetting, vft, null, doc.GetElement(rcpSetting.ViewTemplate) as View);
            }
            if (rcpSetting.CreationModeSelected == ViewCreationMode.Duplicate)
            {
                var parentView = doc.GetElement(rcpSetting.ParentViewIdSelected) as View;
                if (parentView == null || !parentView.CanViewBeDuplicated(ViewDuplicateOption.AsDependent))
                {
                    var log = new TaskLog()
                    {
                        Status = Status.Warning,
                        Notes = "Parent view selected is invalid."
                    };
                    GlyphLogger.Log(log);
                    throw new GlyphException(Status.Warning, "Parent view selected is invalid.");
                }

                rcpViewSettings = (rcpSetting, vft, parentView, doc.GetElement(rcpSetting.ViewTemplate) as View);
            }
        }

        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) structuralPlanViewSettings = (null, null, null, null);
        // These are the same checks, applied to the first EngineeringPlan entry with MakeView set.
        var structuralPlanSetting = viewCreationSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.EngineeringPlan);
        if (structuralPlanSetting != null)
        {
            ViewFamilyType vft;
            if (structuralPlanSetting.ViewFamilyTypeId == null || doc.GetElement(structuralPlanSetting.ViewFamilyTypeId) as ViewFamilyType == null)
            {
                var log = new TaskLog()
                {
                    Status = Status.Warning,
                    Notes = "Plan view family type selected is invalid."
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, "Plan view family type selected is invalid.");
            }
            else
            {
                vft = doc.GetElement(structuralPlanSetting.ViewFamilyTypeId) as ViewFamilyType;
            }

            if (!vft.FamilyName.Equals(structuralPlanSetting.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                var log = new TaskLog()
                {
                    ElementAction = ElementAction.Invalid,
                    Status = Status.Warning,
                    Notes = $"View family type is not valid to create {structuralPlanSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, $"View family type is not valid to create {structuralPlanSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            if (structuralPlanSetting.CreationModeSelected == ViewCreationMode.Create)
            {
                structuralPlanViewSettings = (structuralPlanSetting, vft, null, doc.GetElement(structuralPlanSetting.ViewTemplate) as View);
            }
            if (structuralPlanSetting.CreationModeSelected == ViewCreationMode.Duplicate)
            {
                var parentView = doc.GetElement(structuralPlanSetting.ParentViewIdSelected) as View;
                if (parentView == null || !parentView.CanViewBeDuplicated(ViewDuplicateOption.AsDependent))
                {
                    var log = new TaskLog()
                    {
                        Status = Status.Warning,
                        Notes = "Parent view selected is invalid."
                    };
                    GlyphLogger.Log(log);
                    throw new GlyphException(Status.Warning, "Parent view selected is invalid.");
                }

                structuralPlanViewSettings = (structuralPlanSetting, vft, parentView, doc.GetElement(structuralPlanSetting.ViewTemplate) as View);
            }
        }

        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) areaPlanViewSettings = (null, null, null, null);
        // These are the same checks, applied to the first AreaPlan entry with MakeView set.
        var areaPlanSetting = viewCreationSettings.AllViewCreationSettings.FirstOrDefault(x => x.MakeView && x.ViewType == ViewType.AreaPlan);
        if (areaPlanSetting != null)
        {
            ViewFamilyType vft;
            if (areaPlanSetting.ViewFamilyTypeId == null || doc.GetElement(areaPlanSetting.ViewFamilyTypeId) as ViewFamilyType == null)
            {
                var log = new TaskLog()
                {
                    Status = Status.Warning,
                    Notes = "Plan view family type selected is invalid."
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, "Plan view family type selected is invalid.");
            }
            else
            {
                vft = doc.GetElement(areaPlanSetting.ViewFamilyTypeId) as ViewFamilyType;
            }

            if (!vft.FamilyName.Equals(areaPlanSetting.ViewType.ViewTypeToRevitViewFamilyName()))
            {
                var log = new TaskLog()
                {
                    ElementAction = ElementAction.Invalid,
                    Status = Status.Warning,
                    Notes = $"View family type is not valid to create {areaPlanSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s"
                };
                GlyphLogger.Log(log);
                throw new GlyphException(Status.Warning, $"View family type is not valid to create {areaPlanSetting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s");
            }

            if (areaPlanSetting.CreationModeSelected == ViewCreationMode.Create)
            {
                areaPlanViewSettings = (areaPlanSetting, vft, null, doc.GetElement(areaPlanSetting.ViewTemplate) as View);
            }
            if (areaPlanSetting.CreationModeSelected == ViewCreationMode.Duplicate)
            {
                var parentView = doc.GetElement(areaPlanSetting.ParentViewIdSelected) as View;
                if (parentView == null || !parentView.CanViewBeDuplicated(ViewDuplicateOption.AsDependent))
                {
                    var log = new TaskLog()
                    {
                        Status = Status.Warning,
                        Notes = "Parent view selected is invalid."
                    };
                    GlyphLogger.Log(log);
                    throw new GlyphException(Status.Warning, "Parent view selected is invalid.");
                }

                areaPlanViewSettings = (areaPlanSetting, vft, parentView, doc.GetElement(areaPlanSetting.ViewTemplate) as View);
            }

        }

        // Execute reads this tuple positionally, so Item1 to Item5 must keep this order.
        return (levels, planViewSettings, rcpViewSettings, structuralPlanViewSettings, areaPlanViewSettings);



    }

    /// <summary>
    /// This entry point runs validation and then creation. It returns one GlyphElementUnit per
    /// level, in the order the levels were resolved. The input is the level's UniqueId and the
    /// outputs are the new views' UniqueIds in floor, ceiling, engineering, area order.
    /// </summary>
    public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> selectedElementLists, Action<int> updateProgressBar)
    {
        try
        {
            var results = SettingsPreprocessor(RevitState.Document, taskSettings, selectedElementLists);
            var levels = results.Item1;
            var planViewSettings = results.Item2;
            var rcpViewSettings = results.Item3;
            var structuralPlanViewSettings = results.Item4;
            var areaPlanViewSettings = results.Item5;

            // A level gets a unit even when no view was made for it, for example when the only
            // entry with MakeView set is a type other than these four. In that case the output
            // list is empty.
            var elementUnits = CreateViewsByLevel(RevitState.Document, levels, planViewSettings, rcpViewSettings, structuralPlanViewSettings, areaPlanViewSettings, updateProgressBar)
                .Select(e => new GlyphElementUnit
                {
                    InputUniqueIds = new List<string> { e.Item1.UniqueId },
                    OutputUniqueIds = e.Item2.Select(v => v.UniqueId).ToList()
                })
                .ToList();

            // CreateViewsByLevel stops its own progress at 90 or less, so this final call
            // completes the bar.
            updateProgressBar(100);
            return elementUnits;

        }
        catch (GlyphException ex)
        {
            // GlyphExceptions have already been logged where they were raised. Here they are
            // rethrown as a new Warning that keeps only the message.
            throw new GlyphException(Status.Warning, ex.Message ?? "");
        }
        catch (Exception e)
        {
            // Any other exception is logged with its full text, including the stack trace, before
            // it leaves the command.
            var log = new TaskLog()
            {
                Status = Status.Warning,
                Notes = e.ToString()
            };
            GlyphLogger.Log(log);
            throw e;
        }

    }

    /// <summary>
    /// For each level, this makes up to four plan views in a fixed order and pairs the level with
    /// the views made. The first view that fails logs and throws, which ends the loop. Assimilate
    /// is then never reached, and a TransactionGroup disposed while still started rolls back what
    /// it holds.
    /// </summary>
    private List<(Element, List<View>)> CreateViewsByLevel(Document doc, List<Level> levels,
        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) planViewSettings,
        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) rcpViewSettings,
        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) structuralPlanViewSettings,
        (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) areaPlanViewSettings,
        Action<int> updateProgressBar)
    {

        // The names of all existing views seed the uniqueness check. Each new name is appended
        // after it is used, so later views in the same run avoid it too.
        var allNames = ElementCollector.CollectAllViewsInDocument(doc).Select(x => x.Name).ToList();
        var elements = new List<(Element, List<View>)>();

        int progress = 0;
        // Integer division splits 90 points over the levels. Four levels give 22 each and reach
        // 88. More than 90 levels give 0 per step. The guard keeps an empty list from dividing by
        // zero.
        int progressIncrement = levels != null && levels.Any() ? 90 / levels.Count : 0;
        updateProgressBar(progress);

        // Grouping lets the many Transactions opened per view end up as one undo step once
        // assimilated.
        using (TransactionGroup tg = new(doc, "Create Views By Level"))
        {
            tg.Start();
            foreach (var level in levels)
            {
                // Progress moves before this level's views are made, so the first level already
                // shows one increment.
                progress += progressIncrement;
                updateProgressBar(progress);
                var currentViews = new List<View>();

                // The positional pattern matches any tuple, so the real test is whether the
                // setting or the family type is non-null. An all-null tuple means floor plans were
                // not requested, or their mode was neither Create nor Duplicate.
                if (planViewSettings is var (planSetting, planVft, _, _) && (planSetting != null || planVft != null))
                {
                    (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) = planViewSettings;
                    // The base name comes from the setting's naming rule applied to this level.
                    // GetUniqueViewName checks it against allNames and reports through
                    // hasRemoveChars whether characters were stripped.
                    var name = vcs.ViewNaming.GetSettingString(level);
                    var uniqueName = ViewUtil.GetUniqueViewName(name, allNames, out var hasRemoveChars);

                    // Stripped characters are only logged, and creation goes on with the cleaned
                    // name.
                    if(hasRemoveChars)
                    {
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Error,
                            Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                        };
                        GlyphLogger.Log(taskLog2);
                    }
                    try
                    {

                        var newView = CreatePlanView(
                            doc: doc,
                            level: level,
                            uniqueName: uniqueName,
                            viewFamilyType: vft,
                            viewCreationMode: vcs.CreationModeSelected,
                            parentView: parentView,
                            viewTemplate: viewTemplate,
                            glyphParameterSetter: vcs.ParameterSetter
                        );

                        // A null result becomes a GlyphException, so the catch below logs it
                        // against this level.
                        if (newView == null)
                        {
                            throw new GlyphException("Plan view failed");
                        }
                        currentViews.Add(newView);

                        // The name is reserved only after the view exists, so a failed attempt
                        // does not block the name for later views.
                        allNames.Add(uniqueName);
                    }
                    catch (GlyphException ex)
                    {
                        // The failure is logged against the level and rethrown as a Warning. This
                        // ends the loop for all remaining levels and types.
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Warning,
                            Notes = ex.Message
                        };
                        GlyphLogger.Log(taskLog2);
                        throw new GlyphException(Status.Warning, ex.Message);

                    }
                    catch (Exception ex)
                    {
                        // Unexpected exceptions are logged in full and rethrown with their message
                        // and stack trace joined in the text.
                        var taskLog3 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Warning,
                            Notes = ex.ToString()
                        };
                        GlyphLogger.Log(taskLog3);
                        throw new GlyphException(Status.Warning, ex.Message + " " + ex.StackTrace);
                    }

                }

                // Ceiling plans follow the same steps as floor plans. They see allNames already
                // extended by this level's floor plan, so two types sharing a naming rule still
                // get distinct names.
                if (rcpViewSettings is var (rcpSetting, rcpVft, _, _) && (rcpSetting != null || rcpVft != null))
                {
                    (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) = rcpViewSettings;
                    // The ceiling plan setting's own naming rule is used here, not the floor
                    // plan's.
                    var name = vcs.ViewNaming.GetSettingString(level);
                    var uniqueName = ViewUtil.GetUniqueViewName(name, allNames, out var hasRemoveChars);

                    if (hasRemoveChars)
                    {
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Insert,
                            Status = Status.Error,
                            Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                        };
                        GlyphLogger.Log(taskLog2);
                    }
                    try
                    {

                        // The same CreatePlanView call is used for every type. Only the tuple's
                        // family type, parent and template differ.
                        var newView = CreatePlanView(
                            doc: doc,
                            level: level,
                            uniqueName: uniqueName,
                            viewFamilyType: vft,
                            viewCreationMode: vcs.CreationModeSelected,
                            parentView: parentView,
                            viewTemplate: viewTemplate,
                            glyphParameterSetter: vcs.ParameterSetter
                        );

                        if (newView == null)
                        {
                            throw new GlyphException("View created failed");
                        }
                        currentViews.Add(newView);

                        allNames.Add(uniqueName);
                    }
                    catch (GlyphException ex)
                    {
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Insert,
                            Status = Status.Warning,
                            Notes = ex.Message
                        };
                        GlyphLogger.Log(taskLog2);
                        throw new GlyphException(Status.Warning, ex.Message);

                    }
                    catch (Exception ex)
                    {
                        var taskLog3 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Insert,
                            Status = Status.Warning,
                            Notes = ex.ToString()
                        };
                        GlyphLogger.Log(taskLog3);
                        throw new GlyphException(Status.Warning, ex.Message + " " + ex.StackTrace);
                    }
                }

                // Engineering plans come third for each level, using the same steps.
                if (structuralPlanViewSettings is var (structuralPlanSetting, structuralPlanVft, _, _) && (structuralPlanSetting != null || structuralPlanVft != null))
                {
                    (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) = structuralPlanViewSettings;
                    var name = vcs.ViewNaming.GetSettingString(level);
                    var uniqueName = ViewUtil.GetUniqueViewName(name, allNames, out var hasRemoveChars);

                    if (hasRemoveChars)
                    {
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Error,
                            Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                        };
                        GlyphLogger.Log(taskLog2);
                    }
                    try
                    {

                        var newView = CreatePlanView(
                            doc: doc,
                            level: level,
                            uniqueName: uniqueName,
                            viewFamilyType: vft,
                            viewCreationMode: vcs.CreationModeSelected,
                            parentView: parentView,
                            viewTemplate: viewTemplate,
                            glyphParameterSetter: vcs.ParameterSetter
                        );

                        if (newView == null)
                        {
                            throw new GlyphException("Plan view failed");
                        }
                        currentViews.Add(newView);

                        allNames.Add(uniqueName);
                    }
                    catch (GlyphException ex)
                    {
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Warning,
                            Notes = ex.Message
                        };
                        GlyphLogger.Log(taskLog2);
                        throw new GlyphException(Status.Warning, ex.Message);

                    }
                    catch (Exception ex)
                    {
                        var taskLog3 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Warning,
                            Notes = ex.ToString()
                        };
                        GlyphLogger.Log(taskLog3);
                        throw new GlyphException(Status.Warning, ex.Message + " " + ex.StackTrace);
                    }

                }

                // Area plans come last for each level, using the same steps.
                if (areaPlanViewSettings is var (areaPlanSetting, areaPlanVft, _, _) && (areaPlanSetting != null || areaPlanVft != null))
                {
                    (ViewCreationSetting vcs, ViewFamilyType vft, View parentView, View viewTemplate) 
                        = areaPlanViewSettings;

                    var name = vcs.ViewNaming.GetSettingString(level);
                    var uniqueName = ViewUtil.GetUniqueViewName(name, allNames, out var hasRemoveChars);

                    if (hasRemoveChars)
                    {
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Error,
                            Notes = $"View name '{name}' contained prohibited characters (\\/:{{}}[]|;<>?~) which were removed. New name: '{uniqueName}'"
                        };
                        GlyphLogger.Log(taskLog2);
                    }
                    try
                    {

                        // If an area plan's parent is on another level, CreatePlanView looks for a
                        // parent there with the same ViewType.
                        var newView = CreatePlanView(
                            doc: doc,
                            level: level,
                            uniqueName: uniqueName,
                            viewFamilyType: vft,
                            viewCreationMode: vcs.CreationModeSelected,
                            parentView: parentView,
                            viewTemplate: viewTemplate,
                            glyphParameterSetter: vcs.ParameterSetter
                        );

                        if (newView == null)
                        {
                            throw new GlyphException("Plan view failed");
                        }

                        currentViews.Add(newView);

                        allNames.Add(uniqueName);
                    }
                    catch (GlyphException ex)
                    {
                        var taskLog2 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Warning,
                            Notes = ex.Message
                        };
                        GlyphLogger.Log(taskLog2);
                        throw new GlyphException(Status.Warning, ex.Message);

                    }
                    catch (Exception ex)
                    {
                        var taskLog3 = new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            ElementAction = ElementAction.Invalid,
                            Status = Status.Warning,
                            Notes = ex.ToString()
                        };
                        GlyphLogger.Log(taskLog3);
                        throw new GlyphException(Status.Warning, ex.Message + " " + ex.StackTrace);
                    }

                }

                // The level is recorded even when currentViews is empty, which keeps one result
                // per level.
                elements.Add((level, currentViews));

            }
            // Assimilate is reached only if no level threw. It merges every committed inner
            // transaction into the single group entry.
            tg.Assimilate();
        }
        return elements;

    }

    /// <summary>
    /// This makes one view with a single Transaction that is started up to three times. The first
    /// commit creates, names and templates the view, the second adjusts the annotation crop, and
    /// the third sets parameters. Whatever phase is open when an error occurs is rolled back and a
    /// GlyphException is thrown. Phases already committed stay committed until the enclosing group
    /// ends.
    /// </summary>
    private View CreatePlanView(
        Document doc,
        Level level,
        string uniqueName,
        ViewFamilyType viewFamilyType,
        ViewCreationMode viewCreationMode,
        View parentView,
        View viewTemplate,
        GlyphFilterSet glyphParameterSetter
    )
    {
        // newView stays null until one of the branches below produces a ViewPlan.
        ViewPlan newView = null;

        using (Transaction tx = new(doc))
        {
            TransactionUtilities.SetFailureHandling(tx);
            try
            {
                // The transaction is started inside the try so that a failure here reaches the
                // rollback checks in the catches.
                tx.Start("Create Plan View");

                if (viewCreationMode == ViewCreationMode.Create)
                {
                    // Create mode builds a fresh plan from the chosen family type on this level.
                    newView = ViewPlan.Create(doc, viewFamilyType.Id, level.Id);
                }
                else
                {
                    // A dependent stays on its parent's level: on another level, the parent is a plan of the same type there
                    if (!parentView.GenLevel.Id.Equals(level.Id))
                    {
                        // The fallback order is the first non-template plan on this level with the
                        // parent's ViewType that accepts dependents, and otherwise a new plan from
                        // the chosen family type. For example, with the parent on Level 1 and no
                        // suitable plan on Level 2, a plan is created on Level 2 as the parent.
                        // Two views then exist, but only the dependent is returned.
                        parentView = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                            .FirstOrDefault(x => !x.IsTemplate && x.ViewType == parentView.ViewType && x.GenLevel != null && x.GenLevel.Id.Equals(level.Id) && x.CanViewBeDuplicated(ViewDuplicateOption.AsDependent))
                            ?? ViewPlan.Create(doc, viewFamilyType.Id, level.Id);
                    }
                    // Duplicate returns the dependent's id, which is resolved and cast. The
                    // dependent is then switched to the selected family type so it matches Create
                    // mode.
                    newView = doc.GetElement(parentView.Duplicate(ViewDuplicateOption.AsDependent)) as ViewPlan;
                    if (newView != null)
                    {
                        newView.ChangeTypeId(viewFamilyType.Id);
                    }
                }

                // This check covers both the Create result and a failed cast of the duplicate.
                if (newView == null)
                {
                    throw new GlyphException("Unable to create view.");
                }

                // Logged once the view exists. The level, not the view, is recorded as the
                // element.
                GlyphLogger.Log(new TaskLog()
                {
                    ElementId = level.Id.ToString(),
                    ElementName = level.Name,
                    ElementAction = ElementAction.Invalid,
                    Status = Status.Success,
                });

                // The name was already checked against every known view name in
                // CreateViewsByLevel.
                newView.Name = uniqueName;

                GlyphLogger.Log(new TaskLog()
                {
                    ElementId = level.Id.ToString(),
                    ElementName = level.Name,
                    Status = Status.Success,
                    ElementAction = ElementAction.Rename,
                });

                // A template is applied only when the element really is a template. The
                // SetTemplate entry below is logged either way.
                if (viewTemplate != null && viewTemplate.IsTemplate)
                {
                    newView.ViewTemplateId = viewTemplate.Id;
                }

                GlyphLogger.Log(new TaskLog()
                {
                    ElementId = level.Id.ToString(),
                    ElementName = level.Name,
                    Status = Status.Success,
                    ElementAction = ElementAction.SetTemplate
                });

                // The view is committed with its name and template before the crop step, which
                // runs in its own transaction.
                tx.Commit();

                // The same Transaction object is started again after its commit for the next
                // phase.
                tx.Start("Adjust Annotation Crop");

                // This reuses a helper from CreateViewsByRoomCommand, passing the new view and 0.
                CreateViewsByRoomCommand.AdjustViewAnnotationCrop(newView, 0);

                tx.Commit();

                // The parameter phase runs only when a setter with at least one filter is given.
                if (glyphParameterSetter != null && glyphParameterSetter.Filters.Any())
                {
                    tx.Start("Set Parameters");


                    foreach (var filter in glyphParameterSetter.Filters)
                    {
                        // Each filter is applied on its own. A failed one logs a Warning with the
                        // returned note and the loop goes on, so one bad parameter does not abort
                        // the view.
                        var success = ParameterSetterUtil.SetParameter(newView, filter.ParameterName, filter.Input, out var note);
                        GlyphLogger.Log(new TaskLog()
                        {
                            ElementId = level.Id.ToString(),
                            ElementName = level.Name,
                            Status = success ? Status.Success : Status.Warning,
                            ElementAction = ElementAction.SetParameter,
                            Notes = "Parameter Name:" + filter.ParameterName + ". " + note
                        });

                    }

                    tx.Commit();
                }
            }
            catch (GlyphException ex)
            {
                // The catch can be reached while no phase is open, for example between a commit
                // and the next start. HasStarted keeps RollBack from being called then.
                if (tx.HasStarted())
                {
                    tx.RollBack();
                }
                // GlyphExceptions pass up unchanged after the rollback.
                throw ex;
            }
            catch (Exception ex)
            {
                if (tx.HasStarted())
                {
                    tx.RollBack();
                }
                // Any other exception is wrapped with the original kept as the inner exception.
                throw new GlyphException("Unexpected failure creating Plans:", ex);
            }
        }
        // This is reached only after every phase has committed, so the returned view is never null
        // here.
        return newView;
    }

}

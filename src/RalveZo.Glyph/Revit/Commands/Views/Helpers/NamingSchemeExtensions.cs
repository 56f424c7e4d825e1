/*
 * Builds a view or sheet name from a naming scheme's units, in scheme order. Parameter units are
 * resolved against the given elements. Their text has prohibited characters replaced with '-'.
 * User units supply fixed text. The parts are concatenated and optionally upper-cased, and a
 * missing parameter is logged as a failed task before the name build is aborted.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Parameters;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Revit.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Views.Helpers;

public static class NamingSchemeExtensions
{

    public static string GetSettingString(this NamingScheme ns, params Element[] elements)
    {
        IList<string> nameParts = new List<string>();

        foreach (INamingUnit namingUnit in ns.GetNamingSchemeUnits())
        {
            string nameString = "";
            switch (namingUnit)
            {
                case ParameterNamingUnit parameterNamingUnit:
                {
                    Parameter? param = GetParameterFromNamingUnit(parameterNamingUnit, elements);
                    if (param == null)
                    {
                        // The failure is recorded in the task log before throwing, so it appears
                        // there even if the caller catches the exception.
                        var log = new TaskLog
                        {
                            ElementAction = ElementAction.Error,
                            Notes = "Could not find parameter '" + parameterNamingUnit.ParameterName + "' for naming view.",
                            Status = Status.Failed
                        };
                        GlyphLogger.Log(log);
                        throw new GlyphException("Could not find parameter '" + parameterNamingUnit.ParameterName + "' for naming view.");
                    }

                    nameString = param.ParameterToString();
                    // A null string skips the unit entirely, so neither the part nor its trailing
                    // space is added.
                    if (nameString == null) continue;
                    // Substitution is one-for-one, so the text keeps its length.
                    nameString = new string(nameString
                        .Select(c => NamingSchemeUtil.ProhibitedViewAndSheetNameCharacters.Contains(c) ? '-' : c)
                        .ToArray());
                    break;
                }
                case UserNamingUnit userNamingUnit:
                    nameString = userNamingUnit.Value;
                    break;
            }

            nameParts.Add(nameString);
            // Without separators, parts are joined by single spaces: units "A" and "B" give "A", "
            // ", "B", " ", and the trailing space is removed below to give "A B".
            if (!ns.UseSeparators)
                nameParts.Add(" ");
        }

        // The count check covers schemes with no units.
        if (!ns.UseSeparators && nameParts.Count > 0)
            nameParts.RemoveAt(nameParts.Count - 1);

        return ns.AllCaps ? string.Concat(nameParts).ToUpper() : string.Concat(nameParts);
    }

    private static Parameter? GetParameterFromNamingUnit(ParameterNamingUnit parameterNamingUnit, params Element[] elements)
    {
        Document? doc = elements.FirstOrDefault()?.Document;

        var queue = new Queue<Element>(elements);

        Parameter? param = null;
        // The elements are searched in argument order, and the first one that has the parameter
        // wins. With no elements this returns null.
        while (param == null && queue.Count > 0)
        {
            var element = queue.Dequeue();

            param = element.GetParameterById(parameterNamingUnit.ParameterId);
        }

        return param;
    }
}

/*
 * Converts between Revit's internal values and text or display units for lengths and volumes. The
 * obsolete helpers format or parse through UnitFormatUtils with DisplayUnitType-based options and
 * a shared imperial Units set. The parse helpers fall back to plain number parsing or a formula
 * retry when Revit rejects the text. The last two methods convert between metric values and feet
 * using 0.3048 and round to two decimals.
 */
using System;
using Autodesk.Revit.DB;
using RalveZo.Common.Math;
using RalveZo.Revit.UI;

namespace RalveZo.Revit
{
    public static class UnitUtil
    {
        /// <summary>
        /// Shared Units instances are built once, so calls do not construct a new unit set each
        /// time.
        /// </summary>
        private static readonly Units imperialUnits = new Units(UnitSystem.Imperial);

        private static readonly Units metricUnits = new Units(UnitSystem.Metric);

        /// <summary>
        /// size is in Revit's internal unit of feet and is written as fractional inches with no
        /// unit symbol, rounded to precision, which defaults to 1/256 inch.
        /// </summary>
        [Obsolete("If using Revit 2022 or later, do not use, as units are formatted differently")]
        public static string FormatSizeInches(double size, double precision = 1d / 256)
        {
            FormatValueOptions formatOptions = new FormatValueOptions();
            FormatOptions originalOptions =
                new FormatOptions(DisplayUnitType.DUT_FRACTIONAL_INCHES, UnitSymbolType.UST_NONE, precision);
            formatOptions.SetFormatOptions(originalOptions);

            return UnitFormatUtils.Format(imperialUnits, UnitType.UT_Length, size, false, true, formatOptions);
        }

        /// <summary>
        /// The volume counterpart: size is in internal cubic feet and is shown as cubic inches with
        /// their symbol, rounded to whole units by default.
        /// </summary>
        [Obsolete("If using Revit 2022 or later, do not use, as units are formatted differently")]
        public static string FormatSizeCubicInches(double size, double precision = 1)
        {
            FormatValueOptions formatOptions = new FormatValueOptions();
            FormatOptions originalOptions =
                new FormatOptions(DisplayUnitType.DUT_CUBIC_INCHES, UnitSymbolType.UST_CUBIC_INCHES_GL, precision);
            formatOptions.SetFormatOptions(originalOptions);

            return UnitFormatUtils.Format(imperialUnits, UnitType.UT_Volume, size, false, true, formatOptions);
        }

        /// <summary>
        /// Works like FormatSizeInches, but the display unit can be chosen; it defaults to feet and
        /// fractional inches rounded to 1/16.
        /// </summary>
        [Obsolete("If using Revit 2022 or later, do not use, as units are formatted differently")]
        public static string FormatSizeFeetAndInches(double size, double precision = 0.0625,
            DisplayUnitType unitType = DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES)
        {
            FormatValueOptions formatOptions = new FormatValueOptions();
            FormatOptions originalOptions =
                new FormatOptions(unitType, UnitSymbolType.UST_NONE, precision);
            formatOptions.SetFormatOptions(originalOptions);

            return UnitFormatUtils.Format(imperialUnits, UnitType.UT_Length, size, false, true, formatOptions);
        }

        /// <summary>
        /// Returns feet, because Revit reads the text as a length in inches; for example, 3/4 gives
        /// 0.0625. If Revit rejects the text, anything double.TryParse accepts is returned as
        /// written with no unit conversion, and anything else yields 0, which cannot be told apart
        /// from a real zero.
        /// </summary>
        [Obsolete("If using Revit 2022 or later, do not use, as units are formatted differently")]
        public static double FracInchesToDecimal(string size, double precision = 0.0625)
        {
            ValueParsingOptions formatOptions = new ValueParsingOptions();
            FormatOptions originalOptions =
                new FormatOptions(DisplayUnitType.DUT_FRACTIONAL_INCHES, UnitSymbolType.UST_NONE, precision);
            formatOptions.SetFormatOptions(originalOptions);

            var result = UnitFormatUtils.TryParse(imperialUnits, UnitType.UT_Length, size, formatOptions, out double value);
            if (result)
            {
                return value;
            }

            if (double.TryParse(size, out double value2))
            {
                return value2;
            }

            return 0;
        }

        /// <summary>
        /// Returns feet on success. An error whose text starts with the shown prefix triggers one
        /// retry with "=" prepended, so the input is read as a formula. If that retry also fails, a
        /// dialog shows Revit's error.
        /// </summary>
        [Obsolete("If using Revit 2022 or later, do not use, as units are formatted differently")]
        public static double FeetToInchesInchInput(string size, double precision = 0.0625)
        {
            // Set the parsing options to allow the parsing of generic unit types,
            // such as an unspecified length.
            var valueParseOptions = new ValueParsingOptions();

            FormatOptions parseOptions =
                new FormatOptions(DisplayUnitType.DUT_FRACTIONAL_INCHES, UnitSymbolType.UST_NONE, precision);
            valueParseOptions.SetFormatOptions(parseOptions);

            var result = UnitFormatUtils.TryParse(imperialUnits, UnitType.UT_Length, size, valueParseOptions, out var value, out var error);
            // If the parsing was successful, return the result.
            if (result)
            {
                return value;
            }
            // If only an error with the unit type was thrown, try appending an equals sign and parse again.

            if (error.StartsWith("Enter a value or a formula starting with"))
            {
                size = "=" + size;

                result = UnitFormatUtils.TryParse(imperialUnits, UnitType.UT_Length, size, valueParseOptions, out value, out error);

                // If the parsing was successful, return the result.
                if (result)
                {
                    return value;
                }

                // If an error is still thrown throw an error for the user.
                UIUtil.ShowRevitDialogMessage("Wrong Format", error);

            }

            // Not a length: no value, so callers can tell it from one
            return double.NaN;
        }

        /// <summary>
        /// Parses volume text as cubic inches into internal cubic feet, with the same plain-number
        /// and zero fallbacks as FracInchesToDecimal; for example, 1728 gives 1.
        /// </summary>
        [Obsolete("If using Revit 2022 or later, do not use, as units are formatted differently")]
        public static double CubicInchesToDecimal(string size, double precision = 0.0625)
        {
            ValueParsingOptions formatOptions = new ValueParsingOptions();
            FormatOptions originalOptions =
                new FormatOptions(DisplayUnitType.DUT_CUBIC_INCHES, UnitSymbolType.UST_CUBIC_INCHES_GL, precision);
            formatOptions.SetFormatOptions(originalOptions);

            var result = UnitFormatUtils.TryParse(imperialUnits, UnitType.UT_Volume, size, formatOptions, out double value);
            if (result)
            {
                return value;
            }

            if (double.TryParse(size, out double value2))
            {
                return value2;
            }

            return 0;
        }

        /// <summary>
        /// Turns a metric value in meters into feet. For example, 3 gives 3 / 0.3048 = 9.8425,
        /// rounded to 9.84. Any non-metric setting returns the value unchanged.
        /// </summary>
        public static double GetCorrectUnitsBasedOnProjectUnits(DisplayUnit displayUnits, double value)
        {
            // if imperial units project
            if (displayUnits != DisplayUnit.METRIC)
            {
                return value;
            }

            // round to two decimal places because of input errors
            return System.Math.Round(value / 0.3048, 2);
        }

        /// <summary>
        /// The inverse of the method above: 9.84 becomes 9.84 × 0.3048 = 2.999, rounded to 3.0, so
        /// a round trip is exact only to the rounding. Zero returns early regardless of the unit
        /// setting.
        /// </summary>
        public static double ConvertBackToDisplayUnitsBasedOnProjectUnits(DisplayUnit displayUnits, double value)
        {
            if (value == 0)
            {
                return 0;
            }

            // if imperial units project
            if (displayUnits != DisplayUnit.METRIC)
            {
                return value;
            }

            // round to two decimal places because of input errors
            return System.Math.Round(value * 0.3048, 2);
        }
    }
}

// Converts lookup-table cell text between what the user types (numbers in the drawing's current
// units) and the canonical form the lookup action stores (invariant numbers).
// A cell holds one value, or a range: "[a,b]", "(a,b)", "[a,b)", "(a,b]" with square brackets for
// closed ends and round ones for open ends; either bound may be left out ("(,5]", "[2,)").
// Written for the part's own callers (LookupTable, LookupColumn); an empty canonical form means
// the text was not valid.
using System;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    internal static class RangeParser
    {
        // Units of a block parameter property (BlockParameterPropertyDescriptor.UnitsType as int).
        private const int AngularUnits = 1;
        private const int DistanceUnits = 2;

        /// <summary>Display text to canonical text; empty when the text is not a value or a range.</summary>
        public static void SystemRangeToCanonical(int units, string text, out string canonical)
        {
            canonical = Convert(units, text, true);
        }

        /// <summary>Canonical text to display text; text that is not canonical comes back unchanged.</summary>
        public static void CanonicalToSystemRange(int units, string canonical, out string text)
        {
            text = Convert(units, canonical, false);
            if (text.Length == 0)
            {
                text = canonical ?? string.Empty;
            }
        }

        private static string Convert(int units, string text, bool toCanonical)
        {
            string s = (text ?? string.Empty).Trim();
            if (s.Length == 0)
            {
                return string.Empty;
            }
            try
            {
                char first = s[0];
                char last = s[s.Length - 1];
                if ((first == '[' || first == '(') && (last == ']' || last == ')'))
                {
                    string[] bounds = s.Substring(1, s.Length - 2).Split(',');
                    if (bounds.Length != 2)
                    {
                        return string.Empty;
                    }
                    string lo = bounds[0].Trim();
                    string hi = bounds[1].Trim();
                    if (lo.Length == 0 && hi.Length == 0)
                    {
                        return string.Empty;
                    }
                    double dLo = lo.Length == 0 ? double.NegativeInfinity : Parse(units, lo, toCanonical);
                    double dHi = hi.Length == 0 ? double.PositiveInfinity : Parse(units, hi, toCanonical);
                    if (dLo > dHi)
                    {
                        return string.Empty;
                    }
                    return first
                        + (lo.Length == 0 ? string.Empty : Format(units, dLo, toCanonical)) + ","
                        + (hi.Length == 0 ? string.Empty : Format(units, dHi, toCanonical)) + last;
                }
                return Format(units, Parse(units, s, toCanonical), toCanonical);
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (OverflowException)
            {
                return string.Empty;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return string.Empty;
            }
        }

        // Reads a number: display text in the current units, canonical text as an invariant number.
        private static double Parse(int units, string s, bool fromDisplay)
        {
            if (!fromDisplay)
            {
                return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            switch (units)
            {
                case DistanceUnits:
                    return Converter.StringToDistance(s);
                case AngularUnits:
                    return Converter.StringToAngle(s);
                default:
                    return double.Parse(s, NumberStyles.Float, CultureInfo.CurrentCulture);
            }
        }

        private static string Format(int units, double d, bool toCanonical)
        {
            if (toCanonical)
            {
                return d.ToString("R", CultureInfo.InvariantCulture);
            }
            switch (units)
            {
                case DistanceUnits:
                    return Converter.DistanceToString(d);
                case AngularUnits:
                    return Converter.AngleToString(d);
                default:
                    return d.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}

/*
 * Works on step-keyed density lists with red, green, blue and density channels. It evaluates
 * control-strip formulas against measured densities, subtracts aim values, and copies values
 * between lists. GetResults runs the private CalculateItem parser once per channel for every
 * formula row, and GetResult turns calculated values into offsets from aims. Lists are paired by
 * Step, not by position. SetResultValues and the SetDensityValues overloads change the target
 * lists' existing entries in place, mostly through the Combine extensions, and differ in whether
 * an unmatched step is skipped or throws.
 */
using DataValues.Extensions;
using DataValues.Observables;
using DataValues.Records;

namespace DataValues.Calculation
{
    public static class CalcResults
    {
        /// <summary>
        /// Calculate the offsets between calculated values and aim values.
        /// </summary>
        /// <param name="calcs">Source values</param>
        /// <param name="aims">Aim values</param>
        public static IList<DensitySettingValue> GetResult(IList<DensitySettingValue> calcs,
            IList<DensitySettingValue> aims)
        {
            // Calc entries whose Step has no aim are dropped, so the result can be shorter than
            // calcs; order follows calcs.
            var returns = new List<DensitySettingValue>();
            foreach (var calc in calcs)
            {
                // Only the first aim with a matching Step is used; later duplicates are ignored.
                var aim = aims.FirstOrDefault(p => p.Step == calc.Step);
                if (aim != null)
                {
                    // Each channel is calc minus aim; e.g. calc B 1.20 and aim B 1.05 give 0.15.
                    // The channels are nullable, so a null on either side gives null for that
                    // channel. Step and Parameter come from calc.
                    returns.Add(new DensitySettingValue(calc.Step, calc.Parameter)
                    {
                        BDensityValue = calc.BDensityValue - aim.BDensityValue,
                        GDensityValue = calc.GDensityValue - aim.GDensityValue,
                        RDensityValue = calc.RDensityValue - aim.RDensityValue,
                        DDensityValue = calc.DDensityValue - aim.DDensityValue
                    });
                }
            }

            // Returned as an array, so the IList is fixed-size and Add or Remove on it throws
            // NotSupportedException.
            return returns.ToArray();
        }

        /// <summary>
        /// Copies the four densities of each entry in value onto the resultValue entry with the
        /// same Step and leaves back-brush statuses untouched; resultValue entries with no
        /// counterpart in value keep their values.
        /// </summary>
        public static void SetResultValues(IList<DensitySettingValue> value, IList<DensitySettingValue> resultValue)
        {
            foreach (var paperValues in value)
            {
                // First throws InvalidOperationException when resultValue has no entry for the
                // step, which stops the copy part way with earlier entries already written.
                var controlStripValues = resultValue.First(p => p.Step == paperValues.Step);
                controlStripValues.BDensityValue = paperValues.BDensityValue;
                controlStripValues.GDensityValue = paperValues.GDensityValue;
                controlStripValues.RDensityValue = paperValues.RDensityValue;
                controlStripValues.DDensityValue = paperValues.DDensityValue;
            }
        }

        /// <summary>
        /// Calculate densities from control formula and measured densities.
        /// </summary>
        /// <param name="controlFormula">Control strip calculation formula to use</param>
        /// <param name="inputDensities">Input densities to over to calculations</param>
        /// <returns>list of density readings from formula</returns>
        public static IList<DensityReading> GetResults(IList<ControlResult> controlFormula,
            IList<DensitySettingValue> inputDensities)
        {
            var data = new List<DensityReading>();
            // One reading per formula row, in formula order; Step comes from the formula, not from
            // inputDensities.
            foreach (var control in controlFormula)
            {
                // Each channel's formula string is evaluated on its own; an empty formula leaves
                // that channel null.
                var r = CalculateItem(control.Red, inputDensities);
                var g = CalculateItem(control.Green, inputDensities);
                var b = CalculateItem(control.Blue, inputDensities);
                var d = CalculateItem(control.Density, inputDensities);
                data.Add(new DensityReading { Step = control.Step, RDensityValue = r, GDensityValue = g, BDensityValue = b, DDensityValue = d });
            }

            return data;
        }

        /// <summary>
        /// Set densities back into list.
        /// </summary>
        /// <param name="densityReadings">densities to copy from</param>
        /// <param name="densitySettingCalcValuesTarget">densities to copy into</param>
        public static void SetDensityValues(IList<DensityReading> densityReadings,
            IList<DensitySettingValue> densitySettingCalcValuesTarget)
        {
            // Delegates to the list Combine, which copies only the four densities and skips target
            // entries that have no reading with the same Step.
            densitySettingCalcValuesTarget.Combine(densityReadings);
        }

        /// <summary>
        /// Set densities back into list.
        /// </summary>
        /// <param name="densitySettingCalcValuesTarget">densities to copy into</param>
        /// <param name="densityReadings">densities to copy from</param>
        public static void SetDensityValues(this IList<DensitySettingValue> densitySettingCalcValuesTarget,
            IList<DensityReading> densityReadings)
        {
            // Same as the static overload above with the arguments in extension order; brush
            // statuses are not copied.
            densitySettingCalcValuesTarget.Combine(densityReadings);
        }

        /// <summary>
        /// Set densities back into list.
        /// </summary>
        /// <param name="densitySettingCalcValuesSource">densities to copy from</param>
        /// <param name="densitySettingCalcValuesTarget">densities to copy into</param>
        public static void SetDensityValues(IList<DensitySettingValue> densitySettingCalcValuesSource,
            IList<DensitySettingValue> densitySettingCalcValuesTarget)
        {
            // Source and target share a type here, so swapped arguments still compile and copy the
            // other way.
            foreach (var densitySettingTarget in densitySettingCalcValuesTarget)
            {
                // First throws InvalidOperationException when the source lacks a target's Step;
                // targets already visited stay updated.
                var densitySettingSource =
                    densitySettingCalcValuesSource.First(p => p.Step == densitySettingTarget.Step);
                // This Combine also copies back-brush statuses, except where the target's status
                // is Ignore.
                densitySettingTarget.Combine(densitySettingSource);
            }
        }

        /// <summary>
        /// Convert calculations into Reading List
        /// </summary>
        public static IList<DensityReading> GetDensityResult(IList<DensitySettingValue> densitySettingValue)
        {
            // All is true on an empty list, so an empty input yields null, as does a list whose
            // entries have no densities at all.
            if (IsDensityMissing(densitySettingValue))
                return null;
            // Copies by index, so order and any duplicate steps are kept as they are.
            var densityReadings = new DensityReading[densitySettingValue.Count];
            for (int index = 0; index < densitySettingValue.Count; index++)
            {
                densityReadings[index] = new DensityReading();
                densityReadings[index].Step = densitySettingValue[index].Step;
                densityReadings[index].BDensityValue = densitySettingValue[index].BDensityValue;
                densityReadings[index].GDensityValue = densitySettingValue[index].GDensityValue;
                densityReadings[index].RDensityValue = densitySettingValue[index].RDensityValue;
                densityReadings[index].DDensityValue = densitySettingValue[index].DDensityValue;
            }

            return densityReadings;
        }

        /// <summary>
        /// True only when every entry has all four channels null; a single value in any entry makes
        /// it false.
        /// </summary>
        static bool IsDensityMissing(IList<DensitySettingValue> densityReadings)
        {
            return densityReadings.All(p => p.BDensityValue == null && p.GDensityValue == null &&
                                            p.RDensityValue == null
                && p.DDensityValue == null);
        }

        /// <summary>
        /// Evaluates one formula token against inputDensities. A two-character token is a channel
        /// letter R, G, B or D followed by a one-digit step, a one-character token is a decimal
        /// constant, and a longer token is up to three parts joined by '-' and subtracted left to
        /// right. Empty formulas, unknown letters and steps with no entry give null.
        /// </summary>
        static decimal? CalculateItem(string calc, IList<DensitySettingValue> inputDensities)
        {
            if (string.IsNullOrWhiteSpace(calc))
                return null;
            decimal? retVal = null;
            if (calc.Length == 2)
            {
                var colour = calc.Substring(0, 1);
                // Only one digit is read, so steps run from 0 to 9; a non-digit here makes
                // int.Parse throw FormatException.
                var step = int.Parse(calc.Substring(1, 1));
                // An unrecognised letter matches no case, and retVal stays null.
                switch (colour)
                {
                    case "R":
                        // FirstOrDefault on the nullable channel gives null when no entry has the
                        // step.
                        retVal = inputDensities.Where(p => p.Step == step).Select(p => p.RDensityValue).FirstOrDefault();
                        break;
                    case "G":
                        retVal = inputDensities.Where(p => p.Step == step).Select(p => p.GDensityValue).FirstOrDefault();
                        break;
                    case "B":
                        retVal = inputDensities.Where(p => p.Step == step).Select(p => p.BDensityValue).FirstOrDefault();
                        break;
                    case "D":
                        retVal = inputDensities.Where(p => p.Step == step).Select(p => p.DDensityValue).FirstOrDefault();
                        break;
                }
            }
            else if (calc.Length == 1)
            {
                // TryParse leaves value at 0 on failure, so a non-numeric single character returns
                // 0, not null; e.g. "5" gives 5 and "x" gives 0.
                decimal.TryParse(calc, out var value);
                return value;
            }
            else
            {
                // E.g. "D4-D1" splits into D4 and D1, and with D4 = 1.50 and D1 = 0.20 the result
                // is 1.30. Parts after the third are ignored. A longer token with no '-' yields
                // one part, so split[1] throws IndexOutOfRangeException.
                var split = calc.Split('-');
                var value1 = CalculateItem(split[0], inputDensities);
                var value2 = CalculateItem(split[1], inputDensities);
                decimal? value3 = null;
                if (split.Length > 2)
                {
                    value3 = CalculateItem(split[2], inputDensities);
                }

                // The third part is subtracted only when it evaluates to a value; a null third
                // part falls back to the two-part difference.
                if (value3 != null)
                {
                    return value1 - value2 - value3;
                }
                else if (value1 != null)
                {
                    // If value2 is null, the nullable subtraction gives null; if value1 is null,
                    // neither branch runs and the still-null retVal is returned.
                    return value1 - value2;
                }
            }

            return retVal;
        }
    }
}

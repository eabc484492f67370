/*
 * Drives the visual state of density rows. One method moves a single highlight to a given row and
 * passes that row to the densitometer. The other colours each colour and density cell by comparing
 * its value with the limits for the row's step, leaving any cell whose brush is Disabled
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DataValues.Interfaces;
using DataValues.Observables;
using DensitometerInput;
using Microsoft.Extensions.Logging;
using Serilog.Extensions.Logging;

namespace PhotoLabQc.Input
{
    public static class StatusHelper
    {
        /// <summary>
        /// Every row is cleared first, so at most one row stays highlighted. An out-of-range row
        /// throws when indexed; that is caught, which leaves nothing highlighted and skips the
        /// densitometer update.
        /// </summary>
        public static void SetHighlight(Densitometer.Densitometer? densitometerInput,
            IList<DensitySettingValue> densitySettingInputValues, int row)
        {
            // Clear previous highlight
            foreach (var densitySettingValue in densitySettingInputValues)
                densitySettingValue.IsHighlighted = false;

            // Rehighlight
            try
            {
                densitySettingInputValues[row].IsHighlighted = true;
            }
            catch (Exception)
            {
                return;
            }


            // The densitometer only receives the row after the highlight succeeded, and a null
            // densitometer is skipped.
            densitometerInput?.SetRow(row);
        }

        public static void SetLimitStatus(IList<DensitySettingValue> densitySettingResultValues,
            IList<LimitData> limits)
        {
            foreach (var densitySettingResultValue in densitySettingResultValues)
            {
                // The first limit with the same step is used; rows with no matching limit keep
                // their current brushes.
                var limit = limits.FirstOrDefault(p => p.Step == densitySettingResultValue.Step);
                if (limit != null) SetLimitStatus(densitySettingResultValue, limit);
            }
        }

        private static void SetLimitStatus(DensitySettingValue densitySettingResultValue, LimitData limit)
        {
            if (densitySettingResultValue.BackBrushBlu != BrushStatus.Disabled)
                densitySettingResultValue.BackBrushBlu =
                    SetLimitStatus(densitySettingResultValue.BDensityValue, limit);
            if (densitySettingResultValue.BackBrushGrn != BrushStatus.Disabled)
                densitySettingResultValue.BackBrushGrn =
                    SetLimitStatus(densitySettingResultValue.GDensityValue, limit);
            if (densitySettingResultValue.BackBrushRed != BrushStatus.Disabled)
                densitySettingResultValue.BackBrushRed =
                    SetLimitStatus(densitySettingResultValue.RDensityValue, limit);
            if (densitySettingResultValue.BackBrushDen != BrushStatus.Disabled)
                densitySettingResultValue.BackBrushDen =
                    SetLimitStatus(densitySettingResultValue.DDensityValue, limit);
        }

        private static BrushStatus SetLimitStatus(double? densityValue, LimitData limit)
        {
            if (densityValue == null) return BrushStatus.Neutral;
            if (limit.UControl != null && densityValue > limit.UControl) return BrushStatus.CriticalLimit;
            if (limit.LControl != null && densityValue < limit.LControl) return BrushStatus.CriticalLimit;
            if (limit.UAction != null && densityValue > limit.UAction) return BrushStatus.CautionaryLimit;
            if (limit.LAction != null && densityValue < limit.LAction) return BrushStatus.CautionaryLimit;

            return BrushStatus.Normal;
        }


        /// <summary>
        /// Control limits are tested before action limits, so a value beyond both gets the critical
        /// status. Comparisons are strict, so a value equal to a bound counts as inside, and a null
        /// bound is skipped. Example: with UControl 1.2 and UAction 1.1, 1.15 is cautionary, 1.25
        /// is critical and 1.05 is normal; a missing value is neutral.
        /// </summary>
        private static BrushStatus SetLimitStatus(decimal? densityValue, LimitData limit)
        {
            if (densityValue == null) return BrushStatus.Neutral;
            if (limit.UControl != null && densityValue > (decimal)limit.UControl) return BrushStatus.CriticalLimit;
            if (limit.LControl != null && densityValue < (decimal)limit.LControl) return BrushStatus.CriticalLimit;
            if (limit.UAction != null && densityValue > (decimal)limit.UAction) return BrushStatus.CautionaryLimit;
            if (limit.LAction != null && densityValue < (decimal)limit.LAction) return BrushStatus.CautionaryLimit;

            return BrushStatus.Normal;
        }
    }
}

/*
 * Copies density channel values from a source onto existing target objects in place. List entries
 * are paired by Step, and each pair is handed to a per-item Combine. Only the
 * DensitySettingValue-to-DensitySettingValue form also copies the four back-brush statuses; the
 * reading-based forms copy densities alone. The list forms differ on an unmatched step: a
 * DensitySettingValue source throws, while a DensityReading source skips the entry.
 */
using DataValues.Observables;

namespace DataValues.Extensions
{
    public static class DensitySettingExtensions
    {
        public static void Combine(this DensitySettingValue me, DensitySettingValue densitySettingValue)
        {
            me.BDensityValue = densitySettingValue.BDensityValue;
            me.GDensityValue = densitySettingValue.GDensityValue;
            me.RDensityValue = densitySettingValue.RDensityValue;
            me.DDensityValue = densitySettingValue.DDensityValue;
            // A target brush set to Ignore is never overwritten, so Ignore persists across copies;
            // any other status takes the source's status, which may itself be Ignore.
            if (me.BackBrushRed != BrushStatus.Ignore)
                me.BackBrushRed = densitySettingValue.BackBrushRed;
            if (me.BackBrushGrn != BrushStatus.Ignore)
                me.BackBrushGrn = densitySettingValue.BackBrushGrn;
            if (me.BackBrushBlu != BrushStatus.Ignore)
                me.BackBrushBlu = densitySettingValue.BackBrushBlu;
            if (me.BackBrushDen != BrushStatus.Ignore)
                me.BackBrushDen = densitySettingValue.BackBrushDen;
        }

        /// <summary>
        /// Only the four densities are copied; the target's brush statuses are left as they were.
        /// </summary>
        static void Combine(this DensitySettingValue me, DensityReading densityReading)
        {
            me.BDensityValue = densityReading.BDensityValue;
            me.GDensityValue = densityReading.GDensityValue;
            me.RDensityValue = densityReading.RDensityValue;
            me.DDensityValue = densityReading.DDensityValue;
        }

        /// <summary>
        /// Private, so it is reachable only through the reading-list overload below.
        /// </summary>
        static void Combine(this DensityReading me, DensityReading densityReading)
        {
            me.BDensityValue = densityReading.BDensityValue;
            me.GDensityValue = densityReading.GDensityValue;
            me.RDensityValue = densityReading.RDensityValue;
            me.DDensityValue = densityReading.DDensityValue;
        }

        public static void Combine(this IList<DensitySettingValue> me,
            IList<DensitySettingValue> densitySettingValues)
        {
            foreach (var settingValue in me)
            {
                // First throws InvalidOperationException if the source has no entry for this Step;
                // with duplicate steps, the first source entry wins.
                var densitySettingValue = densitySettingValues.First(p => p.Step == settingValue.Step);
                Combine(settingValue, densitySettingValue);
            }
        }

        public static void Combine(this IList<DensitySettingValue> me,
            IList<DensityReading> densityReadings)
        {
            foreach (var settingValue in me)
            {
                // Targets with no matching reading are left unchanged rather than cleared.
                var densityReading = densityReadings.FirstOrDefault(p => p.Step == settingValue.Step);
                if (densityReading != null)
                {
                    Combine(settingValue, densityReading);
                }
            }
        }

        public static void Combine(this IList<DensityReading> me, IList<DensityReading> densityReadings)
        {
            foreach (var reading in me)
            {
                // Unmatched readings keep their current values; on duplicate steps the first match
                // is used.
                var densityReading = densityReadings.FirstOrDefault(p => p.Step == reading.Step);
                if (densityReading != null)
                {
                    Combine(reading, densityReading);
                }
            }
        }
    }
}

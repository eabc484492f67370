/*
 * Routes readings from a densitometer into a list of density rows, writing each reading into the
 * red, green, blue or density field of the current row and advancing a shared row index. The
 * public entry point first compares the batch's distinct header letters with the process type. On
 * a mismatch it asks once whether to use the data and keeps the answer in a static flag until a
 * matching batch arrives. Each reading then goes to a per-type writer, and a static column counter
 * cycles the three colour fields for readings with an empty header, so that counter and the
 * caller's row carry over between calls. Once every row is set, the rows are reversed unless the
 * lowest green reading already sits on the row flagged IsDMin.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DataValues;
using DataValues.Observables;
using DensitometerInput;

namespace PhotoLabQc.Input;

public static class ProcessDensities
{
    /// <summary>
    /// Column counter for readings without a header: 0, 1 and 2 select the first, second and third
    /// colour field. It is static, so it persists across calls and is shared by every process type
    /// and every list.
    /// </summary>
    static int col;
    /// <summary>
    /// Remembered answer to the mismatch prompt: null means ask, true means use the data as untyped
    /// readings, false means drop it. It stays set across calls until a batch whose headers match
    /// resets it to null.
    /// </summary>
    private static bool? ignoreProcessType = null;

    /// <summary>
    /// The caller's row is read and advanced in place, so consecutive calls continue where the last
    /// one stopped. Example: with processType "N", a list of five rows and headers c, m, y arriving
    /// on row 2, the three readings fill R, G and B of row 2, and row becomes 3.
    /// </summary>
    public static void UpdateDensities(this IList<DensitySettingValue> densitySettingInputValues,
        IList<DensData> densityvalues, string processType, ref int row)
    {
        // Only distinct headers are compared, so one matching letter anywhere in the batch is
        // enough to accept the whole batch.
        if (!CheckType(densityvalues.Select(p => p.Header).Distinct().ToList(), processType))
        {
            if (ignoreProcessType == null)
            {
                if (MessageBox.Show("Density readings do not match process type, Ok to use this data?",
                        "Mismatch", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    // Cancel drops this batch and every later mismatching batch without asking
                    // again, until a matching batch clears the flag.
                    ignoreProcessType = false;
                    return;
                }

                ignoreProcessType = true;
                // An empty process type sends every reading to the header-less writer, which fills
                // R, G and B purely in arrival order.
                processType = "";
            }
            else
            {
                if (ignoreProcessType == true)
                    processType = "";
                else return;
            }
        }
        else
            ignoreProcessType = null;

        foreach (var data in densityvalues)
        {
            var dens = data.Data;
            var hdr = data.Header;
            switch (processType)
            {
                case "N":
                    densitySettingInputValues.UpdateNDensities(hdr: hdr, dens, ref row);
                    break;
                case "P":
                    densitySettingInputValues.UpdatePDensities(hdr: hdr, dens, ref row);
                    break;
                case "R":
                    densitySettingInputValues.UpdateRDensities(hdr: hdr, dens, ref row);
                    break;
                case "V":
                    densitySettingInputValues.UpdateVDensities(hdr, dens, ref row);
                    break;
                case "W":
                    densitySettingInputValues.UpdateWDensities(hdr, dens, ref row);
                    break;
                default:
                    densitySettingInputValues.UpdateDensities(dens, ref row);
                    break;
            }
        }

        // Inversion is only considered once every row reports AllSet.
        if (densitySettingInputValues.All(p => p.AllSet)) CheckInvert(densitySettingInputValues);
    }

    /// <summary>
    /// Returns true when any header belongs to the process type: lower-case c, m, y, p for N;
    /// upper-case C, M, Y, P for P; lower-case r, g, b, v for R; p for V; and P for W. A batch
    /// whose only distinct header is null passes without a check. Any other process type, including
    /// an empty string, fails.
    /// </summary>
    private static bool CheckType(IList<string> hdrs, string processType, bool acceptNonAid = false)
    {
        if (hdrs.Count == 1 && hdrs.FirstOrDefault() == null)
            return true; // If no headers ignore type check

        if (acceptNonAid)
        {
            if (hdrs.Contains("R") || hdrs.Contains("G") || hdrs.Contains("B") || hdrs.Contains("V")) return true;
          }

        switch (processType)
        {
            case "N":
                if (hdrs.Contains("c") || hdrs.Contains("m") || hdrs.Contains("y") || hdrs.Contains("p")) return true;
                break;
            case "P":
                if (hdrs.Contains("C") || hdrs.Contains("M") || hdrs.Contains("Y") || hdrs.Contains("P")) return true;
                break;
            case "R":
                if (hdrs.Contains("r") || hdrs.Contains("g") || hdrs.Contains("b") || hdrs.Contains("v")) return true;
                break;
            case "V" :
                if (hdrs.Contains("p")) return true;
                break;
            case "W" :
                if (hdrs.Contains("P")) return true;
                break;
        }

        return false;
    }

    /// <summary>
    /// Ignores the reading's header: hdr starts empty, so the colour field always comes from the
    /// static counter. Example: starting at col 0, three calls write R, G, then B and advance the
    /// row, leaving col at 0 for the next triple.
    /// </summary>
    private static void UpdateDensities(this IList<DensitySettingValue> densitySettingInputValues, string densdata,
        ref int row)
    {
        var hdr = "";
        if (hdr.Equals(""))
        {
            if (col == 0) hdr = "c";
            if (col == 1) hdr = "m";
            if (col == 2)
            {
                hdr = "y";
                col = 0;
            }
            else
                col++;
        }

        switch (hdr)
        {
            case "c":
                densitySettingInputValues[row].RDensity = densdata;
                break;
            case "m":
                densitySettingInputValues[row].GDensity = densdata;
                break;
            case "y":
                densitySettingInputValues[row].BDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
        }
    }

    /// <summary>
    /// An empty header falls back to the shared counter, a null header fills the first blank colour
    /// field of the row, and c, m and y pick R, G and B directly. Any other header, such as an
    /// upper-case letter, writes nothing and leaves row and col unchanged.
    /// </summary>
    private static void UpdateNDensities(this IList<DensitySettingValue> densitySettingInputValues, string hdr,
        string densdata, ref int row)
    {
        if (hdr == "")
        {
            if (col == 0) hdr = "c";
            if (col == 1) hdr = "m";
            if (col == 2)
            {
                hdr = "y";
                col = 0;
            }
            else
                col++;
        }

        switch (hdr)
        {
            case "c":
                densitySettingInputValues[row].RDensity = densdata;
                break;
            case "m":
                densitySettingInputValues[row].GDensity = densdata;
                break;
            case "y":
                densitySettingInputValues[row].BDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
            case null:
            {
                UpdateGenericRgbData(densitySettingInputValues, ref row, densdata);
                break;
            }
        }
    }

    /// <summary>
    /// Fills the first of R, G and B that is null or whitespace, and advances the row after B. If
    /// all three are already filled, the reading is dropped and the row stays put.
    /// </summary>
    private static void UpdateGenericRgbData(IList<DensitySettingValue> densitySettingInputValues, ref int row,
        string densdata)
    {
        if (string.IsNullOrWhiteSpace(densitySettingInputValues[row].RDensity))
            densitySettingInputValues[row].RDensity = densdata;
        else if (string.IsNullOrWhiteSpace(densitySettingInputValues[row].GDensity))
            densitySettingInputValues[row].GDensity = densdata;
        else if (string.IsNullOrWhiteSpace(densitySettingInputValues[row].BDensity))
        {
            densitySettingInputValues[row].BDensity = densdata;
            AddRow(densitySettingInputValues.Count, ref row);
        }
    }

    /// <summary>
    /// Moves to the next row, wrapping to 0 after the last. Example: with 5 rows, row 3 becomes 4
    /// and row 4 becomes 0.
    /// </summary>
    private static void AddRow(int count, ref int row)
    {
        if (row < count - 1)
            row++;
        else
            row = 0;
    }

    /// <summary>
    /// Same scheme as the N writer, but keyed on upper-case C, M and Y headers.
    /// </summary>
    private static void UpdatePDensities(this IList<DensitySettingValue> densitySettingInputValues, string hdr,
        string densdata, ref int row)
    {
        if (hdr == "")
        {
            if (col == 0) hdr = "C";
            if (col == 1) hdr = "M";
            if (col == 2)
            {
                hdr = "Y";
                col = 0;
            }
            else
                col++;
        }

        switch (hdr)
        {
            case "C":
                densitySettingInputValues[row].RDensity = densdata;
                break;
            case "M":
                densitySettingInputValues[row].GDensity = densdata;
                break;
            case "Y":
                densitySettingInputValues[row].BDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
            case null:
            {
                UpdateGenericRgbData(densitySettingInputValues, ref row, densdata);
                break;
            }
        }
    }

    /// <summary>
    /// Same scheme with lower-case r, g and b headers; a v header passes the type check but writes
    /// nothing here.
    /// </summary>
    private static void UpdateRDensities(this IList<DensitySettingValue> densitySettingInputValues, string hdr,
        string densdata, ref int row)
    {
        if (hdr == "")
        {
            if (col == 0) hdr = "r";
            if (col == 1) hdr = "g";
            if (col == 2)
            {
                hdr = "b";
                col = 0;
            }
            else
                col++;
        }

        switch (hdr)
        {
            case "r":
                densitySettingInputValues[row].RDensity = densdata;
                break;
            case "g":
                densitySettingInputValues[row].GDensity = densdata;
                break;
            case "b":
                densitySettingInputValues[row].BDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
            case null:
            {
                UpdateGenericRgbData(densitySettingInputValues, ref row, densdata);
                break;
            }
        }
    }
    
    /// <summary>
    /// Single-channel writer: each reading with header p, empty or null goes to the density field
    /// and advances one row, so one reading fills one row. Other headers are ignored.
    /// </summary>
    private static void UpdateVDensities(this IList<DensitySettingValue> densitySettingInputValues, string hdr,
        string densdata, ref int row)
    {
        if (hdr == "")
        {
            hdr = "p";
        }
        switch (hdr)
        {
            case "p":
                densitySettingInputValues[row].DDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
            case null:
                densitySettingInputValues[row].DDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
        }
    }

    /// <summary>
    /// Same as the V writer, but keyed on upper-case P.
    /// </summary>
    private static void UpdateWDensities(this IList<DensitySettingValue> densitySettingInputValues, string hdr,
        string densdata, ref int row)
    {
        if (hdr == "")
        {
            hdr = "P";
        }
        switch (hdr)
        {
            case "P":
                densitySettingInputValues[row].DDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
            case null:
                densitySettingInputValues[row].DDensity = densdata;
                AddRow(densitySettingInputValues.Count, ref row);
                break;
        }
    }
    
    


    /// <summary>
    /// Reverses the order of the four density values across the rows while the rows themselves stay
    /// in place. Values are copied into arrays first because swapping in place would overwrite
    /// entries not yet read. Example: densities 0.1, 0.5, 1.2 on rows 0 to 2 become 1.2, 0.5, 0.1.
    /// A null list or a list with one row is left alone.
    /// </summary>
    public static void InvertDensities(IList<DensitySettingValue> densitySettingValues)
    {
        if (densitySettingValues == null || densitySettingValues.Count <= 1)
            return;
        var count = densitySettingValues.Count;
        var b = new decimal?[count];
        var g = new decimal?[count];
        var r = new decimal?[count];
        var d = new decimal?[count];

        for (var i = 0; i < count; i++)
        {
            b[i] = densitySettingValues[i].BDensityValue;
            g[i] = densitySettingValues[i].GDensityValue;
            r[i] = densitySettingValues[i].RDensityValue;
            d[i] = densitySettingValues[i].DDensityValue;
        }

        for (var i = 0; i < count; i++)
        {
            densitySettingValues[i].BDensityValue = b[count - i - 1];
            densitySettingValues[i].GDensityValue = g[count - i - 1];
            densitySettingValues[i].RDensityValue = r[count - i - 1];
            densitySettingValues[i].DDensityValue = d[count - i - 1];
        }
    }

    /// <summary>
    /// Picks the lowest green value among rows whose green cell is not Disabled, with null values
    /// sorting ahead of any number. If that row is flagged IsDMin the order already holds and
    /// nothing changes; otherwise all rows are reversed. Returns whether an inversion happened.
    /// </summary>
    private static bool CheckInvert(IList<DensitySettingValue> densitySettingValues)
    {
        if (densitySettingValues.Count < 2)
            return false; // nothing to invert
        if (densitySettingValues.Where(p => p.BackBrushGrn != BrushStatus.Disabled).OrderBy(p => p.GDensityValue)
            .First().IsDMin)
            return false;
        InvertDensities(densitySettingValues);
        return true;
    }
}

/*
 * Turns raw densitometer text into a list of readings, each made of a letter header and the rest
 * as data. Newlines, carriage returns, tabs and spaces become a marker character, each run of them
 * collapses to one, and '*' becomes '0'. Text after the last marker is an unfinished reading. It
 * stays in the static InputData and is put in front of the next call's input, so a reading split
 * across two calls is parsed once both halves arrive. That buffer is shared by every caller of
 * ParseDens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DensitometerInput;

namespace PhotoLabQc.Densitometer;

public static class DensParse
{
    /// <summary>
    /// Holds only the text after the last marker from earlier calls, so it never contains a marker
    /// itself.
    /// </summary>
    private static string InputData { get; set; } = string.Empty;
    private const char marker = '\u0003';

    public static List<DensData> ParseDens(string newInput)
    {
        // Adds the cleaned new text to the leftover, then swaps in the new leftover that
        // ParseInput returns.
        InputData += GetMarkedInput(newInput);
        InputData = ParseInput(InputData.AsSpan(), out var parsed);
        return ParseList(parsed);
    }

    private static string GetMarkedInput(string newInput)
    {
        var chars = newInput.ToCharArray().AsSpan();
        chars.Replace('\n', marker);
        chars.Replace('\r', marker);
        chars.Replace('\t', marker);              
        chars.Replace(' ', marker);
        chars.Replace('*', '0');
        // Example: "R1\r\n G2" becomes R1, three markers, G2, and is then reduced to R1, one
        // marker, G2.
        return ProcessInput(chars);
    }
    private static string ProcessInput(ReadOnlySpan<char> input)
    {
        var sb = new StringBuilder();

        foreach (var c in input)
        {
            // Check if the character is the target
            if (c == marker)
            {
                // If the StringBuilder is empty or the last character is not the target, append the character
                if (sb.Length == 0)
                {
                    sb.Append(c);
                    continue;
                }
                else
                {
                    var lastIndex = sb.Length - 1;
                    if (sb[lastIndex] == marker)
                        continue;
                }
            }

            // Append all other characters
            sb.Append(c);
        }

        return sb.ToString();
    }

    private static string ParseInput(ReadOnlySpan<char> input, out List<string> parsed)
    {
        parsed = new List<string>();

        if (input.IsEmpty)
            return string.Empty;

        // One past the last marker, or 0 when there is no marker. In that case nothing is parsed
        // and the whole input is kept. Example: "D12", marker, "0.5" gives 4: "D12" is parsed and
        // "0.5" is kept.
        int lastMarkerIndex = input.LastIndexOf(marker) + 1;
        ReadOnlySpan<char> relevantInput = input.Slice(0, lastMarkerIndex);
        var ranges = relevantInput.Split(marker);
        foreach (var range in ranges)
         {
             var piece = relevantInput[range].ToString();
             // The slice ends with a marker, so Split yields an empty last piece, which is dropped
             // here.
             if (!string.IsNullOrEmpty(piece))
             {
                 parsed.Add(piece);
             }
         }
         return input.Slice(lastMarkerIndex).ToString();
    }

    private static List<DensData> ParseList(List<string> parsed)
    {
        var outList = new List<DensData>();
        foreach (var piece in parsed)
        {
            var densData = new DensData();
            outList.Add(densData);
            var index = 0;
            foreach (var c in piece)
            {
                if (char.IsLetter(c))
                {
                    // Builds the header from the leading letters only.
                    densData.Header = $"{densData.Header}{c}";
                }
                else
                {
                    // Every earlier character is a letter and c is not, so the first occurrence of
                    // c is this position. Example: "R1.23" gives index 1, Header "R" and Data
                    // "1.23". A piece made only of letters leaves index at 0, so Header and Data
                    // both hold the whole piece.
                    index = Array.IndexOf(piece.ToCharArray(), c);
                    break;
                }
            }

            densData.Data = piece.Substring(index);
        }

        return outList;
    }
}

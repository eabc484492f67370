/*
 * Maintains an XML file that lists charts to be sent by email. SaveEmail reads any existing file
 * through XmlData.ReadEmail and finds or adds the chart entry for the given equipment. It then
 * updates that entry, wraps all the charts with freshly built lab data in an email object, and
 * writes the result back through XmlData.Save. The email, Labdata and chart classes define the
 * serialized shape; Labdata and chart use lowercase element names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PhotoLabQc.ChartHelper;

public static class ChartDataHelper
{
    #region Methods

    public static bool SaveEmail(string fileName, string chartFileName, string emailAddress, string subject, string labName, string labFileName,
        string comment, string csname, string equipment, string lastDate)
    {
        // If the file is missing or cannot be read, the saved file holds only this one chart.
        var charts = new List<chart>();
        chart chart = null;
        if (System.IO.File.Exists(fileName))
        {
            // The message is ignored and null data leaves the list empty; ReadEmail may block
            // while it retries.
            var (data, message) = XmlData.ReadEmail(fileName);
            if (data != null) { charts = data.Charts; }
            if (charts.Any())
            {
                // Entries are matched by equipment; if several match, the first one is updated.
                chart = charts.FirstOrDefault(p => p.Equipment == equipment);
            }
        }
        if (chart == null)
        {
            chart = new chart();
            charts.Add(chart);
        }

        // A null comment keeps the existing comment, while an empty string replaces it.
        if (comment != null)
        {
            chart.Comment = comment;
        }
        chart.Csname = csname;
        chart.Equipment = equipment;
        chart.Lastdate = lastDate;
        chart.Filename = chartFileName;

        // The lab data is always rebuilt from the arguments; the other charts are written back
        // exactly as they were read.
        var email = GetEmail(emailAddress, subject, labName, labFileName, charts);
        try
        {
            XmlData.Save(email, fileName);
            return true;
        }
        catch (Exception)
        {
            // Any failure while writing shows a message box and returns false instead of throwing.
            System.Windows.MessageBox.Show("Could not save!");
            return false;
        }
    }

    private static email GetEmail(string emailAddress, string subject, string labName, string labFileName, List<chart> charts)
    {
        var labdata = GetLabdata(emailAddress, subject, labName, labFileName);
        return new email()
        {
            LabData = labdata,
            Charts = charts
        };
    }

    private static Labdata GetLabdata(string email, string subject, string labName, string labFileName)
    {
        return new Labdata()
        {
            Emailaddress = email,
            Subject = subject,
            Labfilename = labFileName,
            Labname = labName
        };
    }

    /// <summary>
    /// Builds a chart entry from the four values, with no file name.
    /// </summary>
    private static chart GetChart(string comment, string csname, string equipment, string lastDate)
    {
        return new chart()
        {
            Comment = comment,
            Csname = csname,
            Equipment = equipment,
            Lastdate = lastDate
        };
    }

    /// <summary>
    /// Public overload that wraps lab data the caller has already built.
    /// </summary>
    public static email GetEmail(Labdata labdata, List<chart> charts)
    {
        return new email()
        {
            LabData = labdata,
            Charts = charts
        };
    }

    #endregion Methods
}

/// <summary>
/// The fields have no XmlElement attributes, so they serialize under their own names, LabData and
/// Charts.
/// </summary>
[Serializable]
public class email
{
    #region Fields

    public Labdata LabData;
    public List<chart> Charts = new();

    #endregion Fields
}

#region Classes

[Serializable]
public class Labdata
{
    #region Properties

    [XmlElement(ElementName = "labname")]
    public string Labname { get; set; }

    [XmlElement(ElementName = "labfilename")]
    public string Labfilename { get; set; }

    [XmlElement(ElementName = "subject")]
    public string Subject { get; set; }

    [XmlElement(ElementName = "emailaddress")]
    public string Emailaddress { get; set; }

    #endregion Properties
}

[Serializable]
public class chart
{
    #region Properties

    [XmlElement(ElementName = "equipment")]
    public string Equipment { get; set; }

    [XmlElement(ElementName = "csname")]
    public string Csname { get; set; }

    [XmlElement(ElementName = "filename")]
    public string Filename { get; set; }

    [XmlElement(ElementName = "comment")]
    public string Comment { get; set; }

    [XmlElement(ElementName = "lastdate")]
    public string Lastdate { get; set; }

    #endregion Properties
}

#endregion Classes

/*
 * Writes an email object to an XML file and reads it back. Save overwrites the file without
 * namespace declarations. ReadEmail reads the whole file into memory and deserializes it, retrying
 * other read failures once a second.
 */
using PhotoLabQc.ChartHelper;
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace PhotoLabQc.ChartHelper;

public static class XmlData
{
    #region Methods

    public static void Save(email data, string path)
    {
        XmlSerializerNamespaces emptyNamespaces = new XmlSerializerNamespaces();
        // Mapping the empty prefix to an empty namespace keeps the xsi and xsd declarations out of
        // the root element.
        emptyNamespaces.Add("", "");
        // File.Create truncates an existing file.
        using (var createfile = File.Create(path))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(email));
            serializer.Serialize(createfile, data, emptyNamespaces);
        }
    }

    public static (email? data, string message) ReadEmail(string file, int count = 5)
    {
        try
        {
            // Creating an instance of XmlSerializer
            XmlSerializer serializer = new XmlSerializer(typeof(email));

            // used deserialization

            using (var fileStream = new FileStream(file, FileMode.Open))
            {
                byte[] bytes = new Byte[fileStream.Length];
                fileStream.ReadExactly(bytes, 0, (int)fileStream.Length);

                using (var memoryStream = new MemoryStream(bytes))
                {
                    return ((email)serializer.Deserialize(memoryStream), string.Empty);
                }
            }
        }
        catch (InvalidOperationException e)
        {
            // Deserialization errors, which XmlSerializer reports as InvalidOperationException,
            // are returned at once without a retry.
            return (null, e.Message);
        }
        catch (Exception e)
        {
            // With the default count of 5, the calls run with 5, 4, 3, 2, 1, 0 and -1, which is
            // seven attempts and six sleeps before giving up.
            if (count < 0)
            {
                return (null, e.Message);
            }

            // Sleep blocks the calling thread, so a caller on the UI thread freezes for up to six
            // seconds.
            System.Threading.Thread.Sleep(1000);
            return ReadEmail(file, --count);
        }
    }

    #endregion Methods
}

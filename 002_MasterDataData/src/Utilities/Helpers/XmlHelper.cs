/*
 * Loads an XML document from a path written with '\' separators, and writes a DataTable as a flat
 * XML file whose name gets a millisecond timestamp and, if that name is taken, a counter. The two
 * methods share nothing but FileHelper.LocalPath.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;

namespace MasterData.Utilities.Helpers
{
    public static class XmlHelper
    {
        public static XmlDocument ReadXml(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(FileHelper.LocalPath(fileName));
            return doc;
        }

        /// <summary>
        /// Writes table as &lt;prefix:name xmlns:prefix="ns"&gt; with one &lt;tableName&gt; element
        /// per row and one child per column, into the new file folder/fileName + timestamp + .xml;
        /// returns its path.
        /// </summary>
        public static string WriteXmlFromObject(string fileName, string folder, DataTable table, string name, string ns, string tableName, string prefix)
        {
            folder = FileHelper.LocalPath(folder);
            Directory.CreateDirectory(folder);
            var stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var path = Path.Combine(folder, fileName + stamp + ".xml");
            // If the timestamped name already exists, this tries name_1, then name_2 and so on,
            // until a name is free.
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, fileName + stamp + "_" + i + ".xml");
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                // Only the root carries the prefix and namespace; the row and column elements are
                // written unprefixed, so they are in no namespace.
                writer.WriteStartElement(prefix, name, ns);
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteStartElement(tableName);
                    foreach (DataColumn column in table.Columns)
                        writer.WriteElementString(column.ColumnName, Convert.ToString(row[column]));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return path;
        }
    }
}

/*
 * Base class for the XML-backed data objects, with static helpers that read from a file path, a
 * URL or a memory stream and write back to a file. Loading from a path or URL records the source
 * in Path, which Store later uses as its write target. An object should therefore be loaded, or
 * given a Path, before Store is called. File reads and writes use UTF-8 without a byte order mark.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Windows;

namespace Dorvoza
{
    public abstract class Serializable
    {
        protected readonly string SECRET_KEY = "YOUR_SECRET_KEY";

        /// <summary>
        /// XmlIgnore keeps the storage location out of the written XML; Load fills it and Store
        /// reads it.
        /// </summary>
        [XmlIgnore]
        public string Path { get; set; }
        protected Serializable()
        {

        }
        public static Serializable Load(string path, Type type_of_tag)
        {
            StreamReader reader = new StreamReader(path, new UTF8Encoding(false));
            XmlSerializer serial = new XmlSerializer(type_of_tag);
            object obj;
            // The reader is closed in finally even when Deserialize throws, releasing the file
            // handle.
            try { obj = serial.Deserialize(reader); }
            finally { reader.Close(); }
            Serializable result = obj as Serializable;
            result.Path = path;
            return result;
        }

        /// <summary>
        /// Reads the file twice, first to deserialize it and then with an XmlReader to pick up the
        /// first XML comment in the document. The comment-writing StoreAs places such a comment
        /// before the root. If the file has no comment, comment keeps the value the caller passed
        /// in.
        /// </summary>
        public static Serializable Load(string path, Type type_of_tag, ref string comment)
        {
            StreamReader reader = new StreamReader(path, new UTF8Encoding(false));
            XmlSerializer serial = new XmlSerializer(type_of_tag);
            object obj;
            try { obj = serial.Deserialize(reader); }
            finally { reader.Close(); }
            Serializable result = obj as Serializable;
            result.Path = path;

            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(path);
            try
            {
                while(xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Comment)
                    {
                        comment = xmlReader.Value;
                        break;
                    }
                }
            }
            finally { xmlReader.Close(); }

            return result;
        }

        public static Serializable Load(Uri uri, Type type_of_tag)
        {
            // ServicePointManager is process-wide, so setting TLS 1.2 here affects every later
            // request made through it, not only this one.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12; //TLS1.2を使用する

            HttpWebRequest wreq = WebRequest.Create(uri) as HttpWebRequest;
            // HttpWebRequest.Timeout is in milliseconds; a request that runs past it throws
            // WebException to the caller.
            wreq.Timeout = 300;
            wreq.UserAgent = "Dorvoza";

            HttpWebResponse res = wreq.GetResponse() as HttpWebResponse;
            StreamReader reader = new StreamReader(res.GetResponseStream());

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // Prohibiting DTDs and clearing the resolver stops the downloaded XML from pulling in
            // external entities or documents.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(reader, readerSettings);

            XmlSerializer serial = new XmlSerializer(type_of_tag);
            object obj;
            try { obj = serial.Deserialize(xmlReader); }
            finally { reader.Close(); }
            Serializable result = obj as Serializable;
            // For this overload Path holds the URL text rather than a file path.
            result.Path = uri.ToString();
            return result;
        }
        /// <summary>
        /// Path is not set here, so an object loaded this way has no store target until one is
        /// assigned. Closing the reader also closes ms.
        /// </summary>
        public static Serializable Load(MemoryStream ms, Type type_of_tag)
        {
            StreamReader reader = new StreamReader(ms, new UTF8Encoding(false));
            XmlSerializer serial = new XmlSerializer(type_of_tag);
            object obj = serial.Deserialize(reader);
            reader.Close();
            Serializable result = obj as Serializable;
            return result;
        }

        public static void Store(Type type_of_tag, Serializable obj)
        {
            StoreAs(obj.Path, type_of_tag, obj);
        }
        public static void StoreAs(string path, Type type_of_tag, Serializable obj)
        {
            // The false argument overwrites any existing file instead of appending. The serializer
            // writes its default layout.
            StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(false));
            XmlSerializer serial = new XmlSerializer(type_of_tag);
            try { serial.Serialize(writer, obj); }
            finally { writer.Close(); }
        }

        public static void Store(Type type_of_tag, Serializable obj, string comment)
        {
            StoreAs(obj.Path, type_of_tag, obj, comment);
            
        }
        /// <summary>
        /// Writes an XML declaration, then the comment, then the indented root element, which the
        /// comment overload of Load reads back.
        /// </summary>
        public static void StoreAs(string path, Type type_of_tag, Serializable obj, string comment)
        {
            StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(false));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.Replace;
            XmlWriter xmlWriter = XmlWriter.Create(writer, settings);


            xmlWriter.WriteStartDocument();
            xmlWriter.WriteComment(comment);

            XmlSerializer serial = new XmlSerializer(type_of_tag);
            try { serial.Serialize(xmlWriter, obj); }
            finally { writer.Close(); }
        }

    }
}

/*
 * Saves and restores objects as XML with XmlSerializer. Targets include files (plain,
 * gzip-compressed, or one named section of a shared Settings file), streams, byte arrays and
 * strings, plus a per-type store of XML strings in the MementoData dictionary of
 * DataSettings<IPtxUtilsSettings>.Default. Every path builds its serializer through
 * CreateXmlSerializer, and most writers pass the shared xsn table so the root carries no xsi/xsd
 * declarations. Readers handle failure in two ways: GetXml(TextReader) turns parse errors into
 * CorruptXMLException, while the byte, string and section readers swallow errors and return null
 * or a new T. The keyed store creates its dictionary on first use and saves settings after each
 * change, all under one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using PtxUtils.Files;
using JetBrains.Annotations;

namespace PtxUtils
{
    public static class Memento
    {
        /// <summary>
        /// Sets up the lock object and a namespace table that maps the empty prefix to the empty
        /// namespace. Passing that table to Serialize keeps the default xsi and xsd declarations
        /// off the root element.
        /// </summary>
        static Memento()
        {
            mementoSyncObj = new object();
            xsn = new XmlSerializerNamespaces();
            xsn.Add(string.Empty, string.Empty);
        }

        #region Xml

        /// <summary>
        /// If building the serializer fails with an ExternalException, this changes the
        /// process-wide current directory to the user's personal folder and tries once more. A
        /// second failure propagates, and the directory change stays in effect for the rest of the
        /// process.
        /// </summary>
        [NotNull]
        public static XmlSerializer CreateXmlSerializer(Type type)
        {
            try
            {
                return new XmlSerializer(type);
            }
            catch (ExternalException)
            {
                Environment.CurrentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return new XmlSerializer(type);
            }
        }

        /// <summary>
        /// Returns null only when the file does not exist. Otherwise it reads through the
        /// TextReader overload, so corrupt content throws CorruptXMLException rather than returning
        /// null.
        /// </summary>
        [CanBeNull]
        public static T GetXml<T>(string path) where T : class
        {
            if (!File.Exists(path))
                return null;
            using (var sr = new StreamReader(path))
            {
                return GetXml<T>(sr, path);
            }
        }

        /// <summary>
        /// XmlException and the InvalidOperationException that XmlSerializer raises for bad content
        /// are both rewrapped as CorruptXMLException with the file name. Any other exception is
        /// traced with the file name and rethrown unchanged. A result that is not a T raises
        /// ArgumentException outside the try, so it is not wrapped.
        /// </summary>
        [NotNull]
        public static T GetXml<T>(TextReader stream, string fileName) where T : class
        {
            var ser = CreateXmlSerializer(typeof(T));
            T obj;
            try
            {
                using (var xmlreader = XmlReader.Create(stream))
                {
                    obj = ser.Deserialize(xmlreader) as T;
                }
            }
            catch (XmlException e)
            {
                throw new CorruptXMLException(string.Format("The XML in a file ({0}) is corrupted.",
                                                            fileName), fileName, e);
            }
            catch (InvalidOperationException e)
            {
                throw new CorruptXMLException(string.Format("The XML in a file ({0}) is corrupted.",
                                                            fileName), fileName, e);
            }
            catch (Exception)
            {
                Trace.TraceError(string.Format("The filename for this error is: {0}", fileName));
                throw;
            }

            if (obj == null)
                throw new ArgumentException("Deserializer returned wrong type");

            return obj;
        }


        /// <summary>
        /// Swallows every failure, including bad XML and a result that is not a T, and returns null
        /// instead.
        /// </summary>
        [CanBeNull]
        public static T GetXml<T>(byte[] data) where T : class, new()
        {
            try
            {
                using (var ms = new MemoryStream(data))
                {
                    return Deserialize<T>(ms);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Unlike the GetXml overloads, this lets every exception escape. A result of another type
        /// fails the cast with InvalidCastException.
        /// </summary>
        [NotNull]
        public static T Deserialize<T>(Stream stream) where T : class
        {
            var ser = CreateXmlSerializer(typeof (T));
            using (var xmlreader = XmlReader.Create(stream))
            {
                return (T)ser.Deserialize(xmlreader);
            }
        }

        /// <summary>
        /// Deep-copies through an XML round trip, so only what XmlSerializer writes survives the
        /// copy. Returns null if reading back fails. ToArray copies the whole buffer regardless of
        /// Position, so the stream needs no rewind.
        /// </summary>
        [CanBeNull]
        public static T Clone<T>(T obj) where T : class, new()
        {
            var ms = new MemoryStream();
            SetXml(obj, ms);
            ms.Flush();
            return GetXml<T>(ms.ToArray());
        }


        /// <summary>
        /// Writes indented XML with CRLF line breaks. The save action serializes to whatever path
        /// it is handed, and the backup action parses every node of the file it is handed, so
        /// malformed XML throws. Both actions go to BackupFileUtils.WriteFileCreatingBackup, which
        /// chooses the paths they receive.
        /// </summary>
        public static void SetXml<T>(T t, string path) where T: class, new()
        {
            var ser = CreateXmlSerializer(typeof(T));
            var xws = new XmlWriterSettings {Indent = true, NewLineChars = "\r\n"};

            Action<string> save = newPath =>
                                      {
                                          using (
                                              FlushingStream fs =
                                                  new FlushingStream(newPath))
                                          using (var xmlwriter = XmlWriter.Create(fs, xws))
                                          {
                                              ser.Serialize(xmlwriter, t, xsn);
                                              xmlwriter.Flush();
                                          }
                                      };
            Action<string> doBackup = newPath =>
                {
                    using (FileStream fs = new FileStream(newPath, FileMode.Open))
                    using (var xmlReader = XmlReader.Create(fs))
                        while (xmlReader.Read())
                        {
                        };
                };
            BackupFileUtils.WriteFileCreatingBackup(path, save, doBackup);
        }

        [NotNull]
        public static string ToXmlString<T>(T t, bool indent = true,  bool omitXmlDeclaration = false) where T : class
        {
            // Uses the static type T, not the runtime type of t, so a derived instance must be one
            // that the serializer for T knows.
            return ToXmlString(typeof(T), t, indent, omitXmlDeclaration );
        }

        /// <summary>
        /// A null type throws ArgumentNullException. The object is written into a MemoryStream with
        /// the chosen indentation and declaration setting, then decoded as UTF-8.
        /// </summary>
        [NotNull]
        public static string ToXmlString(Type type, object obj, bool indent = true,  bool omitXmlDeclaration = false)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            
            var ser = CreateXmlSerializer(type);
            var xws = new XmlWriterSettings {Indent = indent, OmitXmlDeclaration = omitXmlDeclaration, NewLineChars = "\r\n"};
            using (var ms = new MemoryStream())
            {
                using (var xmlwriter = XmlWriter.Create(ms, xws))
                {
                    ser.Serialize(xmlwriter, obj, xsn);
                    xmlwriter.Flush();
                }
                string ret = Encoding.UTF8.GetString(ms.ToArray());
                // With or without the declaration, the UTF-8 preamble decodes to a leading U+FEFF,
                // so it is removed and the string starts with the declaration or the root element.
                // An empty result would throw on ret[0].
                return ret[0] == '\uFEFF' ? ret.Substring(1) : ret;
            }

        }
        /// <summary>
        /// Returns new T() whenever the non-generic overload gives null or a value that is not a T.
        /// For example, data "" or XML that fails to parse both end up as new T().
        /// </summary>
        [NotNull]
        public static T FromXmlString<T>(string data) where T : class, new()
        {
            return FromXmlString(typeof (T), data) as T ?? new T();
        }

        /// <summary>
        /// Null or empty data returns null without building a serializer. Any exception from
        /// building the serializer or reading the XML also yields null, so callers cannot tell bad
        /// XML from no data.
        /// </summary>
        [CanBeNull]
        public static object FromXmlString(Type type, string data)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (String.IsNullOrEmpty(data))
                return null;

            try
            {
                var xs = CreateXmlSerializer(type);
                using (var xr = XmlReader.Create(new StringReader(data)))
                {
                    return xs.Deserialize(xr);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The serializer is built before the existence check, so a type it cannot handle throws
        /// even when the file is missing. A missing file otherwise returns null.
        /// </summary>
        [CanBeNull]
        public static T GetGZipXml<T>(string path) where T : class 
        {
            var ser = CreateXmlSerializer(typeof(T));
            if (!File.Exists(path))
                return null;

            try
            {
                using (var fstream = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var zstream = new GZipStream(fstream, CompressionMode.Decompress))
                using (var xmlreader = XmlReader.Create(zstream))
                {
                    // This ArgumentException is neither an IOException nor an
                    // InvalidDataException, so it escapes without the plain-XML fallback.
                    var obj = ser.Deserialize(xmlreader) as T;
                    if (obj == null)
                        throw new ArgumentException("Deserializer returned wrong type");

                    return obj;
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException)
            {
                // Not compressed: fall back to reading plain XML (Mono reports this as an
                // IOException)
                return GetXml<T>(path);
            }
        }

        /// <summary>
        /// Writes XmlSerializer's own output for t straight into a gzip stream, without the
        /// XmlWriterSettings that SetXml uses. The backup action checks a file by loading it with
        /// GetGZipXml, which also accepts uncompressed XML.
        /// </summary>
        public static void SetGZipXml<T>(T t, String path) where T: class, new()
        {
            var ser = CreateXmlSerializer(typeof(T));
            Action<string> save = newPath =>
            {
                using (var fstream = new FileStream(newPath, FileMode.Create))
                using (var zstream = new GZipStream(fstream, CompressionMode.Compress))
                {
                    ser.Serialize(zstream, t, xsn);
                    zstream.Flush();
                }
            };
            Action<string> doBackup = newPath => GetGZipXml<T>(newPath);
            BackupFileUtils.WriteFileCreatingBackup(path, save, doBackup);
        }

        /// <summary>
        /// Disposing the XmlWriter does not close the stream, because CloseOutput defaults to
        /// false. The caller keeps ownership and must rewind the stream before reading it back.
        /// </summary>
        public static void SetXml<T>(T t, Stream stream) where T : class, new()
        {
            var ser = CreateXmlSerializer(typeof(T));
            var xws = new XmlWriterSettings {Indent = true, NewLineChars = "\r\n"};

            using (var xmlwriter = XmlWriter.Create(stream, xws))
            {
                ser.Serialize(xmlwriter, t, xsn);
                xmlwriter.Flush();
            }
        }

        #endregion

        #region XML to Section of XML

        /// <summary>
        /// Finds /Settings/section and deserializes the first element inside it. A missing file,
        /// section or child, or any exception, yields new T(). The section text is pasted into an
        /// XPath expression, so it must be a plain element name. Example: for
        /// &lt;Settings&gt;&lt;Layout&gt;&lt;Foo/&gt;&lt;/Layout&gt;&lt;/Settings&gt; and section
        /// "Layout", the Foo subtree is read.
        /// </summary>
        [NotNull]
        public static T GetXml<T>(string path, string section) where T : class, new()
        {
            XmlSerializer ser = CreateXmlSerializer(typeof(T));
            if (!File.Exists(path))
                return new T();

            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                var node = doc.CreateNavigator().SelectSingleNode("/Settings/" + section);

                if (node == null)
                    return new T();

                var child = node.SelectSingleNode("*");

                if (child == null)
                    return new T();

                // SelectSingleNode returns only one, but Serializer uses the next also if not in different namespace...and adds an empty setting...

                XmlReader reader = child.ReadSubtree();

                var result = ser.Deserialize(reader) as T;

                if (result != null)
                    return result;
            }
            catch
            {
            }

            return new T();
        }

        /// <summary>
        /// A missing file starts from a new, empty Settings root, and a failed load also falls back
        /// to adding one. The section is then looked up, or created, under /Settings.
        /// </summary>
        public static void SetXml<T>(T t, string path, string section) where T : class, new()
        {
            var ser = CreateXmlSerializer(typeof(T));

            var doc = new XmlDocument();
            try
            {
                if (File.Exists(path))
                {
                    doc.Load(path);
                }
                else
                {
                    doc.AppendChild(doc.CreateElement("Settings"));
                }
            }
            catch
            {
                doc.AppendChild(doc.CreateElement("Settings"));
            }

            var node = doc.CreateNavigator().SelectSingleNode("/Settings/" + section);

            if (node == null)
            {
                // The section goes into the root element, after any XML declaration or comment.
                doc.DocumentElement.CreateNavigator().AppendChildElement("", section, "", "");
                node = doc.CreateNavigator().SelectSingleNode("/Settings/" + section);
            }
            // Delete the existing subtree

            XPathNavigator deleteNav;
            // "*" matches only element children, so text or comments directly inside the section
            // stay. The loop re-selects after each delete instead of iterating a node set that the
            // deletes would change.
            while ((deleteNav = node.SelectSingleNode("*")) != null)
                deleteNav.DeleteSelf();


            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);

            ser.Serialize(writer, t, xsn);
            writer.Close();

            XPathDocument x = new XPathDocument(new StringReader(sb.ToString()));
            node.AppendChild(x.CreateNavigator().SelectSingleNode("/*"));

            // Saves straight to the path with no backup step, unlike SetXml(t, path).
            doc.Save(path);
        }

        #endregion


        #region Type and T to String

        /// <summary>
        /// Keys the store by the type's full name, and the keyed overloads append "(key)". For
        /// example, typeof(A.B) with key "x" gives "A.B(x)". Get and Set must use the same type and
        /// key to reach the same entry.
        /// </summary>
        [NotNull]
        public static T Get<T>(Type type) where T : class, new()
        {
            return Get<T>(type.FullName);
        }

        [NotNull]
        public static T Get<T>(Type type, string key) where T : class, new()
        {
            return Get<T>(type.FullName + "(" + key + ")");
        }


        public static void Set<T>(Type type, T t) where T : class, new()
        {
            Set(type.FullName, t);
        }

        public static void Set<T>(Type type, string key, T t) where T : class, new()
        {
            Set(type.FullName + "(" + key + ")", t);
        }
        #endregion

        /// <summary>
        /// Compares the indented XML of both objects byte for byte after a length check. Members
        /// that XmlSerializer skips never affect the result.
        /// </summary>
        public static bool DeepCompare<T>(T a, T b) where T : class, new()
        {
            MemoryStream aStream = new MemoryStream(), bStream = new MemoryStream();
            SetXml(a, aStream);
            SetXml(b, bStream);
            aStream.Flush();
            bStream.Flush();
            if (aStream.Length != bStream.Length)
                return false;
            var bufferA = aStream.ToArray();
            var bufferB = bStream.ToArray();

            for (int i = 0; i < bufferA.Length; i++)
            {
                if (bufferA[i] != bufferB[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the stored string under the lock but deserializes outside it. An absent key leaves
        /// data null, which FromXmlString&lt;T&gt; turns into new T().
        /// </summary>
        [NotNull]
        private static T Get<T>(string key) where T : class, new()
        {
            EnsureMementoDataCreated();
            string data;
            lock (mementoSyncObj)
                DataSettings<IPtxUtilsSettings>.Default.MementoData.TryGetValue(key, out data);
            return FromXmlString<T>(data);
        }

        /// <summary>
        /// A null value removes the key; otherwise the object is stored as XML text. This Serialize
        /// call passes no namespace table, so stored text keeps the xsi/xsd declarations. Settings
        /// are saved on every call, inside the lock.
        /// </summary>
        private static void Set<T>(string key, T t) where T : class, new()
        {
            EnsureMementoDataCreated();
            lock (mementoSyncObj)
            {
                if (t == null)
                {
                    DataSettings<IPtxUtilsSettings>.Default.MementoData.Remove(key);
                }
                else
                {
                    var ser = CreateXmlSerializer(typeof(T));

                    var writer = new StringWriter();
                    ser.Serialize(writer, t);
                    writer.Flush();
                    if (Platform.IsMono)
                    {
                        // Reassign the dictionary so the change is noticed on Mono
                        SerializableStringDictionary temp = DataSettings<IPtxUtilsSettings>.Default.MementoData;
                        temp[key] = writer.GetStringBuilder().ToString();
                        DataSettings<IPtxUtilsSettings>.Default.MementoData = temp;
                    }
                    else
                    {
                        DataSettings<IPtxUtilsSettings>.Default.MementoData[key] = writer.GetStringBuilder().ToString();
                    }
                }

                DataSettings<IPtxUtilsSettings>.Default.SafeSave();
            }
        }

        /// <summary>
        /// The unlocked test skips the lock once the dictionary exists. The repeat inside the lock
        /// stops two threads from both creating and saving a new dictionary.
        /// </summary>
        private static void EnsureMementoDataCreated()
        {
            if (DataSettings<IPtxUtilsSettings>.Default.MementoData != null) 
                return;

            lock (mementoSyncObj)
            {
                if (DataSettings<IPtxUtilsSettings>.Default.MementoData != null) 
                    return;

                DataSettings<IPtxUtilsSettings>.Default.MementoData = new SerializableStringDictionary();
                DataSettings<IPtxUtilsSettings>.Default.SafeSave();
            }
        }
        /// <summary>
        /// Built once in the static constructor and shared by every writer that passes it to
        /// Serialize.
        /// </summary>
        private static readonly XmlSerializerNamespaces xsn;
        /// <summary>
        /// Guards every read, write and creation of MementoData in this class.
        /// </summary>
        private static readonly object mementoSyncObj;
    }
}

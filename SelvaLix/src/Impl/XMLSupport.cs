/*
 * Static helpers for reading, writing, validating, saving and transforming XML with XmlDocument,
 * XmlWriter and XSLT, plus converters between .NET values and XML-style number, date and time
 * strings. The ReadAttribute and ReadNode overloads funnel into one full version each, which
 * either returns an existing value, creates the missing attribute or element, falls back to a
 * default, or throws. The WriteData and WriteAttribute families update a value in place when it
 * exists and create it otherwise; their IfNotEmpty variants skip null or empty values. ValidateXML
 * and its event handler share the static Valid flag, and every method logs through the shared
 * log4net logger.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace SelvaLix.Impl
{
    public static class XMLSupport
    {
        /// <summary>
        /// Result of the latest ValidateXML run: reset to true at the start of each run and cleared
        /// by ValidationEventHandler or by a parse error, so it is shared by every call.
        /// </summary>
        public static bool Valid;

        // 进行一个Attribute的读取动作，如果该Attribute不存在就发出异常 
        // Do an Attribute reading move，if the Attribute doesn't exist,throw a exception 
        public static string ReadAttribute(XmlDocument doc, XmlNode node, string name, string defaultValue)
        {
            // Receives the created flag, which callers of this overload cannot see.
            var dummy = false;
            return ReadAttribute(doc, node, name, defaultValue, false, false, ref dummy);
        }

        // 进行一个Attribute的读取动作，如果该Attribute不存在就依据optional的值来处理 
        // Do an Attribute reading move，if the Attribute doesn't exist,handle it depnet on the value of optional. 
        public static string ReadAttribute(XmlDocument doc, XmlNode node, string name, string defaultValue, bool optional)
        {
            var dummy = false;
            return ReadAttribute(doc, node, name, defaultValue, optional, false, ref dummy);
        }

        // 进行一个Attribute的读取动作，如果该Attribute不存在就依据optional的值与initialize的值来处理 
        // Do an Attribute reading move，if the Attribute doesn't exist,handle it depnet on the value of optional and initialize value 
        public static string ReadAttribute(XmlDocument doc, XmlNode node, string name, string defaultValue, bool optional, bool initialize, ref bool nodeAdded)
        {
            // 读取Attribute的实际值
            // get the Attribute actual vale
            var value = node.Attributes[name];

            // 判断该Attribute是否存在
            // judge whether this Attribute exists
            if (value == null)
            {
                // With initialize set, the optional flag is ignored: the attribute is created
                // holding defaultValue, and that value is returned.
                if (initialize)
                {
                    // 如果不存在，创建该Attribute
                    // if doesn't exist, add this Attribute
                    log.Debug(name + " attribute doesn't exist...create it!");
                    value = doc.CreateAttribute(name);
                    value.Value = defaultValue;
                    node.Attributes.Append(value);

                    // Only ever set to true, never reset, so the caller must pass in false and can
                    // test it afterwards to decide whether the document needs saving.
                    nodeAdded = true;
                }
                else
                {
                    if (optional)
                    {
                        return defaultValue;
                    }

                    // Unlike ReadNode, an attribute value is returned as stored, without trimming
                    // or quote handling.
                    throw new Exception(name + " attribute doesn't exist!");
                }
            }

            // 返回该Attribute的值
            // return the actual vale
            return (value.Value);
        }


        /// <summary>
        /// Here name is an XPath expression evaluated relative to parent; a prefixed name such as
        /// "p:tag" needs its prefix registered in nsManager.
        /// </summary>
        public static string ReadNode(XmlDocument doc, XmlNode parent, string name, string defaultValue, XmlNamespaceManager nsManager)
        {
            var dummy = false;
            return ReadNode(doc, parent, name, defaultValue, nsManager, false, false, ref dummy);
        }

        public static string ReadNode(XmlDocument doc, XmlNode parent, string name, string defaultValue, XmlNamespaceManager nsManager, bool optional)
        {
            var dummy = false;
            return ReadNode(doc, parent, name, defaultValue, nsManager, optional, false, ref dummy);
        }

        /// <summary>
        /// Found and newly created elements both go through Normalise, but the optional fallback
        /// returns defaultValue untouched.
        /// </summary>
        public static string ReadNode(XmlDocument doc, XmlNode parent, string name, string defaultValue, XmlNamespaceManager nsManager, bool optional, bool initialize, ref bool nodeAdded)
        {
            // 读取Node的实际值
            // get the Node actual vale
            XmlNode child = parent.SelectSingleNode(name, nsManager);

            // 判断Node是否存在
            // judge whether this Node exists
            if (child == null)
            {
                if (initialize)
                {
                    // 如果不存在，创建该Node
                    // if doesn't exist, add this Node
                    if (name.IndexOf(":") != -1)
                    {
                        // Only the first two parts of the split are used as prefix and local name,
                        // and the namespace URI comes from nsManager for that prefix.
                        string[] tmp = name.Split(':');
                        log.Debug(tmp[1] + " node doesn't exist...create it!");
                        child = doc.CreateElement(tmp[0], tmp[1], nsManager.LookupNamespace(tmp[0]));
                    }
                    else
                    {
                        log.Debug(name + " node doesn't exist...create it!");
                        child = doc.CreateElement(name);
                    }

                    // The new element is appended as the last child of parent, so a later ReadNode
                    // call finds it instead of creating a second one.
                    child.InnerText = defaultValue;
                    parent.AppendChild(child);

                    nodeAdded = true;
                }
                else
                {
                    if (optional)
                    {
                        return defaultValue;
                    }

                    throw new Exception(name + " node doesn't exist!");
                }
            }

            // 对返回的字符串进行去空格并替换其中的单引号
            // the returned String is trimmed and its single quote marks are replaced
            return Normalise(child.InnerText);
        }

        /// <summary>
        /// Makes text safe for single-quoted string literals by doubling each quote, then dropping
        /// backslash-quote pairs. For example, it's becomes it''s, while a\'b becomes a\''b after
        /// the first step and a'b after the second.
        /// </summary>
        private static string Normalise(String value)
        {
            value = value.Trim().Replace("'", "''");
            value = value.Trim().Replace("\\'", String.Empty);
            return value;
        }

        // 依据XmlSchema验证XML文件，传入XML文件和promotion.xsd位置
        // verify XML file under XmlSchema，input the XML file and promotion.xsd position
        public static bool ValidateXML(string xmlFile, string schemaFile)
        {
            // Reads the file only to drive schema validation; the content itself is discarded by
            // the empty read loop.
            var xmlReader = new XmlTextReader(xmlFile);
            // Mono's validating reader finds no schema information without a resolver, so both readers keep the default one.
            var vr = new XmlValidatingReader(xmlReader);
            vr.ValidationType = ValidationType.Schema;
            var xxs = new XmlSchemaCollection();
            // A null target namespace makes the collection take it from the schema file itself; a
            // schema load failure here happens before the try block and propagates to the caller.
            xxs.Add(null, schemaFile);
            vr.Schemas.Add(xxs);
            vr.ValidationEventHandler += ValidationEventHandler;
            // Must be reset before reading, because the handler only ever clears it.
            Valid = true;

            try
            {
                while (vr.Read())
                {
                }
            }
            catch (XmlException e)
            {
                // Only XmlException is caught here, so well-formedness errors yield false, while
                // other exception types still pass to the caller after the reader is closed.
                log.Error("A critical error occurs: ", e);
                Valid = false;
            }
            finally
            {
                vr.Close();
            }

            return Valid;
        }

        /// <summary>
        /// Clears Valid for every event raised, regardless of its severity, so warnings also make
        /// the document invalid.
        /// </summary>
        private static void ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            Valid = false;
            log.Error("validation error: " + args.Message);
        }

        public static void WriteData(string prefix, string tag, string val, XmlDocument doc, XmlElement parent, string elementNamespace)
        {
            WriteData(prefix, tag, val, doc, parent, elementNamespace, -1);
        }

        /// <summary>
        /// Looks up prefix:tag under parent and overwrites its text if present. Otherwise it
        /// creates the element, inserting it at position index among the parent's child nodes when
        /// that position exists, and appending it when index is -1 or beyond the last child.
        /// </summary>
        public static void WriteData(string prefix, string tag, string val, XmlDocument doc, XmlElement parent, string elementNamespace, int index)
        {
            XmlNode child;

            // A fresh namespace manager maps prefix to elementNamespace just for this lookup, so
            // the XPath prefix must match the one passed in.
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace(prefix, elementNamespace);
            child = parent.SelectSingleNode(prefix + ":" + tag, nsmgr);
            if (child == null)
            {
                child = doc.CreateNode(XmlNodeType.Element, prefix, tag, elementNamespace);
                child.InnerText = val;

                if (index != -1 && parent.ChildNodes.Count > index)
                {
                    // A copy of the new node is inserted; with three existing children, index 1
                    // places it second, while index 3 or more falls through to AppendChild.
                    parent.InsertBefore(child.Clone(), parent.ChildNodes.Item(index));
                }
                else
                {
                    parent.AppendChild(child.Clone());
                }
            }
            else
            {
                child.InnerText = val;
            }
        }

        public static void WriteData(string prefix, string tag, string val, XmlDocument doc, XmlNode parent, string elementNamespace)
        {
            WriteData(prefix, tag, val, doc, parent, elementNamespace, -1);
        }

        public static void WriteData(string prefix, string tag, string val, XmlDocument doc, XmlNode parent, string elementNamespace, int index)
        {
            // A parent that is not an XmlElement arrives in the element overload as null.
            WriteData(prefix, tag, val, doc, parent as XmlElement, elementNamespace, index);
        }

        public static void WriteData(string prefix, string tag, string val, string elementNamespace, XmlWriter writer)
        {
            // With a writer there is no lookup, so each call emits a new element at the writer's
            // current position.
            writer.WriteElementString(prefix, tag, elementNamespace, val);
        }

        /// <summary>
        /// A null or empty value leaves any existing element, and its old text, unchanged.
        /// </summary>
        public static void WriteDataIfNotEmpty(string prefix, string tag, string val, XmlDocument doc, XmlElement parent, string elementNamespace)
        {
            if (!string.IsNullOrEmpty(val))
            {
                WriteData(prefix, tag, val, doc, parent, elementNamespace);
            }
        }

        public static void WriteDataIfNotEmpty(string prefix, string tag, string val, string elementNamespace, XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(val))
            {
                WriteData(prefix, tag, val, elementNamespace, writer);
            }
        }

        /// <summary>
        /// Reuses an existing attribute of that name, so repeated calls overwrite rather than
        /// duplicate; new attributes get no namespace.
        /// </summary>
        public static void WriteAttribute(string name, string val, XmlDocument doc, XmlElement parent)
        {
            XmlAttribute attr;

            attr = parent.Attributes[name];
            if (attr == null)
            {
                attr = doc.CreateAttribute(name);
                parent.Attributes.Append(attr);
            }
            attr.Value = val;
        }

        public static void WriteAttribute(string name, string val, XmlWriter writer)
        {
            writer.WriteAttributeString(name, val);
        }

        public static void WriteAttributeIfNotEmpty(string name, string val, XmlDocument doc, XmlElement parent)
        {
            if (!string.IsNullOrEmpty(val))
            {
                WriteAttribute(name, val, doc, parent);
            }
        }

        public static void WriteAttributeIfNotEmpty(string name, string val, XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(val))
            {
                WriteAttribute(name, val, writer);
            }
        }

        /// <summary>
        /// Returns 0 on success and -1 if any exception occurred; the error is logged instead of
        /// thrown.
        /// </summary>
        public static int SaveXMLWithoutWhitespaces(string filename, XmlDocument doc)
        {
            var retValue = 0;
            XmlWriter xmlWriter = null;
            var writerSettings = new XmlWriterSettings();

            try
            {
                log.Debug("Store xml file without whitespaces: " + filename);

                // Without indenting and newline handling, the saved file contains no formatting
                // whitespace added by the writer.
                writerSettings.Indent = false;
                writerSettings.NewLineHandling = NewLineHandling.None;

                xmlWriter = XmlWriter.Create(filename, writerSettings);
                doc.Save(xmlWriter);
            }
            catch (Exception e)
            {
                log.Error("XMLSupport.SaveXMLWithoutWhitespaces causes an exception: ", e);
                retValue = -1;
            }
            finally
            {
                // Closing here flushes the output and releases the file even when Save threw.
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Adds the XML declaration to doc and builds the root element, returning it through main.
        /// The root is not appended to doc here, so the caller must attach it after the
        /// declaration.
        /// </summary>
        public static void CreateXMLHeader(XmlDocument doc, ref XmlElement main, string mainTag, string xmlNamespace, string xmlSchema, string xmlPrefix)
        {
            XmlAttribute attr;

            // 创建XML文件头
            // create XML file header
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));

            // 创建主Tag
            // create main Tag
            main = doc.CreateElement(xmlPrefix, mainTag, xmlNamespace);

            // Explicit xmlns attributes declare the prefix and the xsi namespace on the root
            // element.
            attr = doc.CreateAttribute("xmlns:" + xmlPrefix);
            attr.Value = xmlNamespace;
            main.Attributes.Append(attr);

            attr = doc.CreateAttribute("xmlns:xsi");
            attr.Value = "http://www.w3.org/2001/XMLSchema-instance";
            main.Attributes.Append(attr);
        }

        /// <summary>
        /// Returns targetFile on success. It returns an empty string when the stylesheet file does
        /// not exist, with nothing written or logged as an error, and also when any step throws.
        /// </summary>
        public static string TransformXSLT(string xsltFile, string sourceFile, string targetFile, bool replace, XsltArgumentList argumentList)
        {
            var returnFile = "";
            string tempFile;
            var xt = new XslCompiledTransform();

            try
            {
                if (File.Exists(xsltFile))
                {
                    log.Debug("using xslt file");
                    xt.Load(xsltFile);

                    returnFile = targetFile;
                    if (argumentList != null)
                    {
                        // The overload with arguments needs an XmlWriter, which the using block
                        // closes so the output is flushed before any replace step.
                        using (var writer = XmlWriter.Create(returnFile))
                        {
                            xt.Transform(sourceFile, argumentList, writer);
                        }
                    }
                    else
                    {
                        xt.Transform(sourceFile, returnFile);
                    }

                    if (replace)
                    {
                        tempFile = sourceFile + ".tmp";
                        // Moves the transformed file over sourceFile, backing the old source up to
                        // source.tmp and then deleting it. Afterwards the output lives at
                        // sourceFile and no file remains at the returned targetFile path.
                        File.Replace(returnFile, sourceFile, tempFile);
                        File.Delete(tempFile);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("XMLSupport.TransformXSLT causes an exception: ", ex);
                returnFile = "";
            }

            return returnFile;
        }

        /// <summary>
        /// Null or empty input becomes "0". Otherwise commas turn into dots, and all but the last
        /// dot are removed, so 1.234,56 becomes 1.234.56 and then 1234.56.
        /// </summary>
        public static string ToXMLDoubleString(string value)
        {
            string returnValue;

            if (string.IsNullOrEmpty(value))
            {
                returnValue = "0";
            }
            else
            {
                returnValue = value.Replace(',', '.');
                while (returnValue.IndexOf(".") != returnValue.LastIndexOf("."))
                {
                    returnValue = returnValue.Substring(0, returnValue.IndexOf(".")) + returnValue.Substring(returnValue.IndexOf(".") + 1);
                }
            }

            return returnValue;
        }

        public static string ToXMLDateString(DateTime value)
        {
            // Month and day are zero-padded to two digits, giving year-03-07 for the third month's
            // seventh day; the year is written unpadded.
            var retValue = value.Year.ToString() + "-";

            if (value.Month < 10)
            {
                retValue = retValue + "0";
            }
            retValue = retValue + value.Month.ToString() + "-";

            if (value.Day < 10)
            {
                retValue = retValue + "0";
            }
            retValue = retValue + value.Day.ToString();

            return retValue;
        }

        public static string ToXMLDateTimeString(DateTime value)
        {
            // The sortable "s" pattern gives yyyy-MM-ddTHH:mm:ss with no offset or fraction.
            return value.ToString("s");
        }

        public static double ToDouble(string xmlDouble)
        {
            // Commas become dots before parsing with the invariant culture, so 3,5 and 3.5 both
            // yield 3.5; a value with both separators, such as 1.234,5, becomes 1.234.5 and does
            // not parse.
            return Convert.ToDouble(xmlDouble.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateTime(string xmlDateTime)
        {
            // Parses using the current culture's conventions.
            return Convert.ToDateTime(xmlDateTime);
        }

        /// <summary>
        /// Takes a time of day and puts it on today's date. Strings shorter than eight characters
        /// are first rebuilt with each one-digit part zero-padded, so 9:5 becomes 09:05, while
        /// longer strings pass through as given.
        /// </summary>
        public static DateTime ToDateTime2(string xmlTime)
        {
            if (xmlTime.Length < 8)
            {
                var timeAry = xmlTime.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                xmlTime = string.Empty;
                foreach (var tmpTime in timeAry)
                {
                    if (xmlTime != string.Empty)
                    {
                        xmlTime = xmlTime + ":";
                    }

                    if (tmpTime.Length == 1)
                    {
                        xmlTime = xmlTime + "0" + tmpTime;
                    }
                    else
                    {
                        xmlTime = xmlTime + tmpTime;
                    }
                }
            }

            // Builds a string such as year-M-DTHH:mm with unpadded month and day, then parses it
            // with the current culture.
            return
                Convert.ToDateTime(DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + "T" + xmlTime);
        }

        /// <summary>
        /// Static initializers run in textual order, so this field is set when the class is
        /// initialized, before any method can run; the logger is named after XMLSupport.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

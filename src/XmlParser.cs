using System;
using System.Xml;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// This class is used for all XML parser helping methods. Auxiliary class.
    /// </summary>
    internal abstract class XmlParser
    {
        /// <summary>
        /// Private constructor
        /// </summary>
        private XmlParser()
        {
        }

        /// <summary>
        /// Tries to find the xml element with the name and reads the value returned in the result parameter.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="name"></param>
        /// <param name="result"></param>
        /// <returns>True if the element has been found.</returns>
        public static bool FindElement(XmlTextReader reader, string name, out string result)
        {
            bool found = false;
            result = string.Empty;

            try
            {
                // The reader moves forward only. A later call on the same reader continues after
                // the element matched here, and elements already passed cannot be found again.
                while (!found && reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
                    {
                        found = true;
                        // ReadString returns the element's text content and moves the reader past
                        // it. An element with no text gives an empty string.
                        result = reader.ReadString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from malformed XML are traced and not rethrown. The caller sees only
                // the return value, and result may still be empty.
                ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", ex); //$NON-NLS-1$
            }

            return found;
        }

        /// <summary>
        /// Tries to find the xml element with the name and reads the value returned in the result parameter.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="names"></param>
        /// <param name="result"></param>
        /// <returns>True if the element has been found.</returns>
        public static bool FindElement(XmlTextReader reader, string[] names, out string result)
        {
            bool found = false;
            result = string.Empty;

            try
            {
                while (!found && reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        foreach (string name in names)
                        {
                            if (reader.Name == name)
                            {
                                // The break leaves only the inner name loop. The outer loop then
                                // stops because found is true, so the first element in document
                                // order that matches any of the names wins.
                                found = true;
                                result = reader.ReadString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", ex); //$NON-NLS-1$
            }

            return found;
        }

        /// <summary>
        /// Tries to find the xml element with the name and reads the attribute value returned in the result parameter.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="name"></param>
        /// <param name="result"></param>
        /// <returns>True if the element has been found.</returns>
        public static bool FindElement(XmlTextReader reader, string name, string attribute, out string result)
        {
            bool found = false;
            result = string.Empty;

            try
            {
                while (!found && reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
                    {
                        found = true;
                        // GetAttribute returns null when the element lacks that attribute, so
                        // result can be null even though the method returns true.
                        result = reader.GetAttribute(attribute);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", ex); //$NON-NLS-1$
            }

            return found;
        }

        /// <summary>
        /// Tries to find the xml element with the name and reads the attribute value returned in the result parameter.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="names"></param>
        /// <param name="result"></param>
        /// <returns>True if the element has been found.</returns>
        public static bool FindElement(XmlTextReader reader, string[] names, string attribute, out string result)
        {
            bool found = false;
            result = string.Empty;

            try
            {
                while (!found && reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        foreach (string name in names)
                        {
                            if (reader.Name == name)
                            {
                                found = true;
                                result = reader.GetAttribute(attribute);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", ex); //$NON-NLS-1$
            }

            return found;
        }

        /// <summary>
        /// Creates a reader from the xmlFragment.
        /// </summary>
        /// <param name="xmlfragment">The xml sequence.</param>
        /// <returns>A new instance of XmlTextReader class.</returns>
        public static XmlTextReader CreateReader(string xmlfragment)
        {
            XmlTextReader xmlReader = null;
            try
            {
                // A null fragment throws inside the try and is traced, so both null and empty
                // input return a null reader.
                if (xmlfragment.Length > 0)
                {
                    XmlParserContext xmlContext = new XmlParserContext(null, null, null, XmlSpace.None);
                    xmlReader = new XmlTextReader(xmlfragment, XmlNodeType.Document, xmlContext);
                    if (xmlReader != null)
                    {
                        // Whitespace-only nodes are skipped, so Read lands directly on the
                        // elements.
                        xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                        // With no resolver, external DTDs and entities referenced by the fragment
                        // are not fetched.
                        xmlReader.XmlResolver = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "CreateReader", ex); //$NON-NLS-1$
            }
            return xmlReader;
        }

        /// <summary>
        /// Get the element.
        /// </summary>
        /// <param name="info">The element's parent info.</param>
        /// <param name="name">The element name.</param>
        /// <returns>Returns the element string.</returns>
        public static string GetElement(string info, string name)
        {
            string result = string.Empty;
            // The reader is created here and always closed in finally, so the result string is the
            // only thing that outlives this call.
            XmlTextReader reader = CreateReader(info);
            try
            {
                if (reader != null)
                    FindElement(reader, name, out result);
            }
            catch (Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "GetElement", ex); //$NON-NLS-1$
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return result;
        }
    }
}

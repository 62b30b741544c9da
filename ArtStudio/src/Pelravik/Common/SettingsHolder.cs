/*
 * Saves the public instance properties that a subclass marks with StorePropertyAttribute to an XML
 * file, and reads them back using reflection. Load sets the file path under the local application
 * data folder and fills each marked property from the child element of the config root that has
 * the same name. Save rewrites the whole file from the current values, but only while m_bDirty is
 * true, which this class itself never sets. Save needs Load to have set the path first, and both
 * return false on any exception.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.IO;
using System.Reflection;
using System.ComponentModel;

namespace Pelravik.Common
{
    public class SettingsHolder
    {
        /// <summary>
        /// Marks a public instance property for storage; a property without it is neither read nor
        /// written.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
        public class StorePropertyAttribute : Attribute
        {
            public StorePropertyAttribute()
            {
            }
        }

        protected bool m_bDirty;
        protected string m_strSettingsFile;

        private bool PropertyIsStored(PropertyInfo pi)
        {
            foreach (object attr in pi.GetCustomAttributes(true))
            {
                if (attr is StorePropertyAttribute)
                    return true;
            }

            return false;
        }

        List<PropertyInfo> GetStoredPropertiesList()
        {
            List<PropertyInfo> plist = new List<PropertyInfo>();
            PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            for (int i = 0; i < props.Length; i++)
            {
                if (PropertyIsStored(props[i]))
                    plist.Add(props[i]);
            }

            return plist;
        }

        /// <summary>
        /// A missing element leaves the property's current value untouched. Strings take the text
        /// as is; other types are trimmed and parsed by their TypeConverter, so &lt;Width&gt; 800
        /// &lt;/Width&gt; becomes the int 800, and text that fails to parse throws.
        /// </summary>
        void ReadProperty(XmlNode root, PropertyInfo pi)
        {
            XmlNode pnode = root.SelectSingleNode(pi.Name);
            if (pnode != null)
            {
                if (pi.PropertyType == typeof(string))
                {
                    pi.SetValue(this, pnode.InnerText, null);
                }
                else
                {
                    object val = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFromString(pnode.InnerText.Trim());
                    pi.SetValue(this, val, null);
                }
            }
        }

        void LoadProperties()
        {
            XmlDocument doc = new XmlDocument();
            // Keeps the document from fetching external resources, such as a referenced DTD, while
            // loading.
            doc.XmlResolver = null;

            // If the file does not exist yet, properties keep their defaults and Load still
            // reports success.
            if (File.Exists(m_strSettingsFile))
            {
                doc.Load(m_strSettingsFile);
                XmlNode root = doc.SelectSingleNode("config");

                List<PropertyInfo> plist = GetStoredPropertiesList();

                for (int i = 0; i < plist.Count; i++)
                {
                    ReadProperty(root, plist[i]);
                }
            }
        }

        void SaveProperties(XmlDocument doc, XmlElement root)
        {
            List<PropertyInfo> plist = GetStoredPropertiesList();

            for (int i = 0; i < plist.Count; i++)
            {
                XmlElement pnode = doc.CreateElement(plist[i].Name);
                // Each value is written with ToString, so a null property value throws and the
                // save fails.
                pnode.InnerText = plist[i].GetValue(this, null).ToString();
                root.AppendChild(pnode);
            }
        }

        protected virtual bool Save()
        {
            try
            {
                if (m_bDirty == true)
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement root = doc.CreateElement("config");

                    SaveProperties(doc, root);

                    doc.AppendChild(root);

                    // Creates the company and product folders on the first save, since doc.Save
                    // cannot write into a folder that does not exist.
                    Directory.CreateDirectory(Path.GetDirectoryName(m_strSettingsFile));
                    doc.Save(m_strSettingsFile);

                    // Cleared only after a successful write, so a failed save leaves the settings
                    // dirty for another attempt.
                    m_bDirty = false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        protected SettingsHolder()
        {
            m_bDirty = false;
            m_strSettingsFile = string.Empty;
        }

        protected virtual bool Load(string CompanyName, string ProductName)
        {
            try
            {
                // Per-user location: LocalApplicationData, then CompanyName, then ProductName,
                // then Settings.xml.
                string basepath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyName), ProductName);
                m_strSettingsFile = Path.Combine(basepath, "Settings.xml");

                LoadProperties();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}

/*
 * Keeps one configuration value in settings.xml under Product.hiddenAppDataPath, through the
 * shared static ProductConfig. Serialize writes ProductConfig out, and DeSerialize reloads it from
 * that file. Product.RefreshConfigurationData must set hiddenAppDataPath first: while it is null,
 * Path.Combine throws and the empty catch means nothing is read or written. Errors are swallowed,
 * so callers never see an exception.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MailSuite.Support;
namespace MailSuite.Support
{
    public class Configuration
    {
        /// <summary>
        /// The XmlElement attribute fixes the element name in the file, so renaming the field does
        /// not change the stored format.
        /// </summary>
        [XmlElement("CommonAppDataPath")]
        public string CommonAppDataPath;
    }
}
namespace MailSuite.Support
{
    public class ProductConfiguration
    {
        #region ConfigurationManagerClass

        /// <summary>
        /// ConfigurationManager class
        /// </summary>
        public sealed class ConfigurationManager
        {
            public static Configuration ProductConfig = new Configuration();

            #region public "Serialize" && "DeSerialize" methods

            /// <summary>
            /// "Serializes" the product configuration
            /// </summary>        
            public static void Serialize()
            {
                string xmlPath = string.Empty;
                try
                {
                    if (ProductConfig != null)
                    {
                        xmlPath = System.IO.Path.Combine(Product.hiddenAppDataPath, "settings.xml");
                        // FileMode.Create replaces any existing settings.xml instead of appending
                        // to it.
                        FileStream fileStream = new FileStream(xmlPath, FileMode.Create);
                        XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                        serializer.Serialize(fileStream, ProductConfig);
                        fileStream.Close();
                    }
                }
                catch (Exception)
                {

                }
            }

            /// <summary>
            /// "DeSerializes" the product configuration
            /// </summary>            
            public static void DeSerialize()
            {
                string xmlPath = string.Empty;
                try
                {
                    // Resetting first means a missing or unreadable file leaves an empty
                    // Configuration rather than the previous values.
                    ProductConfig = new Configuration();
                    xmlPath = System.IO.Path.Combine(Product.hiddenAppDataPath, "settings.xml");
                    if (File.Exists(xmlPath))
                    {
                        FileStream fileStream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
                        try
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                            ProductConfig = (Configuration)serializer.Deserialize(fileStream);
                            fileStream.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
            #endregion

        }
        #endregion
    }
}

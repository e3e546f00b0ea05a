using MailSuite.Support;

namespace IxneVio
{
    /// <summary>
    /// The product's names, version and copyright as the about dialog and the licence evaluator
    /// show them.
    /// </summary>
    public static class AppUtil
    {
        public static class AttributeHelper
        {
            public static string ProductLongName => Product.ProductLongName;
            public static string ProductShortname => Product.ProductShortName;
            public static string ProductVersion => Valuestore.Version;
            public static string ProductCopyRight => Valuestore.CopyrightString;
        }
    }

    /// <summary>
    /// The product image the about dialog shows: the program's own icon.
    /// </summary>
    public class ImgList
    {
        public System.Drawing.Image showImgList()
        {
            return System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath).ToBitmap();
        }
    }
}

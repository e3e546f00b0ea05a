using System;
using System.Collections.Generic;

namespace App.CheckNames
{
    /// <summary>
    /// The product and module details the licence evaluator was given, shared with the licensing
    /// and name-picking dialogs.
    /// </summary>
    internal static class ActivationInfo
    {
        public static string gstrProductLongName;
        public static string gstrProductShortName;
        public static string gstrProductVersion;
        public static string gstrModuleName;
        public static string gstrModuleVersion;
        public static string gstrProductLogFilePath;
        public static string gstrCopyright;
    }
}

using System;
using System.Reflection;
using System.IO;
namespace galvevik.device.reg.aadhaar.driver
{
    /// <summary>
    /// The library information
    /// </summary>
    public static class AvdmInfo
    {
        /// <summary>
        /// Gets a version of the library
        /// </summary>
        public static Version Version => Assembly.GetAssembly(typeof(AvdmInfo)).GetName().Version;

        /// <summary>
        /// Gets the assembly name
        /// </summary>
        public static  string ApplicationName => Assembly.GetAssembly(typeof(AvdmInfo)).GetName().Name;

        /// <summary>
        /// Gets assembly title
        /// </summary>
        public static string Title
        {
            get
            {
                object[] attributes =
                    Assembly.GetAssembly(typeof(AvdmInfo)).GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // Only the first entry is read; an assembly can carry only one
                // AssemblyTitleAttribute, so the array holds zero or one element.
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute) attributes[0];
                    // An empty title counts as absent and also falls through to the file name.
                    if (titleAttribute.Title.Length > 0)
                        return titleAttribute.Title;
                }

                // GetExecutingAssembly is this same assembly here; CodeBase is a URI string, and
                // stripping the folder and extension leaves the bare name, for example a CodeBase
                // ending in Foo.dll gives Foo.
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Gets product name as defined in package
        /// </summary>
        public static string ProductName
        {
            get
            {
                object[] attributes =
                    Assembly.GetAssembly(typeof(AvdmInfo)).GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyProductAttribute) attributes[0]).Product;
            }
        }

        /// <summary>
        /// Gets assembly description
        /// </summary>
        public static string Description
        {
            get
            {
                object[] attributes =
                    Assembly.GetAssembly(typeof(AvdmInfo)).GetCustomAttributes(typeof(AssemblyDescriptionAttribute),
                        false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyDescriptionAttribute) attributes[0]).Description;
            }
        }

        /// <summary>
        /// Gets assembly copyright holder
        /// </summary>
        public static string CopyrightHolder
        {
            get
            {
                object[] attributes =
                    Assembly.GetAssembly(typeof(AvdmInfo)).GetCustomAttributes(typeof(AssemblyCopyrightAttribute),
                        false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCopyrightAttribute) attributes[0]).Copyright;
            }
        }

        /// <summary>
        /// Gets assembly company name
        /// </summary>
        public static string CompanyName
        {
            get
            {
                object[] attributes =
                    Assembly.GetAssembly(typeof(AvdmInfo)).GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCompanyAttribute) attributes[0]).Company;
            }
        }
    }
}

using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// An application file.
    /// </summary>
    public class ApplicationFile
    {
        /// <summary>
        /// The available types.
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// The cab type. K7! format. Usually stocksRF versions.
            /// </summary>
            cab = 0,

            /// <summary>
            /// The apk type. Used for udpdating.
            /// </summary>
            apk = 1
        }
        #region Properties

        /// <summary>
        /// The type.
        /// ex : cab or apk.
        /// </summary>
        public virtual Types Type { get; set; }

        /// <summary>
        /// The vertical name.
        /// </summary>
        public virtual string VerticalName { get; set; }

        /// <summary>
        /// The specific name.
        /// ex: stocksrfNL - stocksrfdoublescanning
        /// </summary>
        public virtual string SpecificName { get; set; }

        /// <summary>
        /// The folder name.
        /// </summary>
        public virtual string FolderName { get; set; }

        /// <summary>
        /// The version.
        /// ex: 10.0.0 - 10.0.0.?
        /// </summary>
        public virtual System.Version VerticalVersion { get; set; }

        /// <summary>
        /// The specific version.
        /// ex : 004
        /// </summary>
        public virtual System.Version SpecificVersion { get; set; }

        /// <summary>
        /// True if an error occurred while trying to retrieve data from the file.
        /// </summary>
        public virtual bool HasError { get; set; }

        /// <summary>
        /// True if it is a specific version.
        /// </summary>
        public virtual bool IsSpecificVersion
        {
            get
            {
                return GetIsSpecificVersion();
            }
        }

        /// <summary>
        /// The full name.
        /// </summary>
        public virtual string FullName
        {
            get
            {
                return GetFullName();
            }
        }

        /// <summary>
        /// The full version.
        /// </summary>
        public virtual string FullVersion
        {
            get
            {
                return GetFullVersion();
            }
        }

        /// <summary>
        /// Gets the type string of the vertical.
        /// ex: apk - cab
        /// </summary>
        public virtual string TypeString
        {
            get
            {
                return GetTypeString();
            }
        }

        #endregion
        /// <summary>
        /// Initialize a new instance of the ApplicationFile class. The file is in the folder specified.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="verticalName">The vertical name.</param>
        /// <param name="specificName">The specific name.</param>
        /// <param name="folderName">The folder name.</param>
        public ApplicationFile(Types type, string verticalName, string specificName, string folderName)
        {
            Type = type;
            VerticalName = verticalName;
            SpecificName = specificName;
            FolderName = folderName;
            HasError = false;
            // A new Version() prints as "0.0", so a file whose versions are never set still builds
            // names such as "app_0.0.cab".
            VerticalVersion = new Version();
            SpecificVersion = new Version();
        }

        /// <summary>
        /// Constructs the full name of the file.
        /// </summary>
        /// <returns>The full name of the file.</returns>
        protected virtual string GetFullName()
        {
            // Example: VerticalName "app", VerticalVersion 10.0.0, apk type and no specific name
            // gives "app_10.0.0.apk". With SpecificName "nl" and SpecificVersion 4.0 it gives
            // "app_10.0.0_nl_4.0.apk".
            if (IsSpecificVersion)
            {
                return VerticalName + '_' + VerticalVersion.ToString() + '_' + SpecificName + '_' + SpecificVersion.ToString() + '.' + TypeString;
            }
            else
            {
                return VerticalName + '_' + VerticalVersion.ToString() + '.' + TypeString;
            }

        }

        /// <summary>
        /// Tells whether the file is a specific version, i.e. has a specific name.
        /// </summary>
        /// <returns>True if it is a specific version.</returns>
        protected virtual bool GetIsSpecificVersion()
        {
            // A null or empty SpecificName both count as not specific, so the specific parts are
            // left out of the full name and the full version.
            return !String.IsNullOrEmpty(SpecificName);
        }

        /// <summary>
        /// Constructs the full version, adding the specific name and the specific version to the vertical version if it's a specific version.
        /// </summary>
        /// <returns>The full version of the file.</returns>
        protected virtual string GetFullVersion()
        {
            if (IsSpecificVersion)
            {
                // Example: 10.0.0 with SpecificName "nl" and SpecificVersion 4.0 gives
                // "10.0.0_nl_4.0". This matches the part of the full name between the vertical
                // name and the extension.
                return VerticalVersion.ToString() + '_' + SpecificName + '_' + SpecificVersion.ToString();
            }
            else
            {
                return VerticalVersion.ToString();
            }
        }

        /// <summary>
        /// Gets the type string.
        /// </summary>
        /// <returns>The type string.</returns>
        protected virtual string GetTypeString()
        {
            // The enum member names are written in lower case so they can serve as file extensions
            // as they are. Renaming a member changes every generated file name. A value outside
            // the enum gives null.
            return Enum.GetName(typeof(Types), Type);
        }
    }
}

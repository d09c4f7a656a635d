namespace OGImportAPXInstallUtility
{
    /// <summary>
    /// Constants used by the install utility
    /// </summary>
    public class OGConstans
    {
        /// <summary>
        /// This is relative to HKEY_CURRENT_USER. Version subkey names are appended directly, so
        /// the trailing separator is needed.
        /// </summary>
        public const string RegKey_ArchiCAD_Root = "SOFTWARE\\Graphisoft\\ArchiCAD\\";
        public const string OGAddonFolder = "Add-Ons\\";
        public const string OGAddonFileName = "OrthoGraphImport.apx";
    }
}

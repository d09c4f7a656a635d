using System.Windows.Forms;

namespace OGImportAPXInstallUtility
{
    /// <summary>
    /// Language parameter, the manager is using this 
    /// parameter for select the utility language.
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// Explicit values keep the numbering fixed if members are reordered or stored as integers.
        /// </summary>
        International = 0,
        Hungarian = 1,
        German = 2,
    }

    /// <summary>
    /// Operation mode. Possible operations in the OGInstallUtility
    /// </summary>
    public enum OperationMode
    {
        None,
        Install,
        Unisntall
    }



}

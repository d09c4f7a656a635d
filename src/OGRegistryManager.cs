/*
 * Finds ArchiCAD versions under the current user's registry and adds or removes the
 * OrthoGraphImport.apx entry in each version's Add-On Manager Include list. OGInstallDirectory
 * must be set before registering or unregistering, because AddOnSourcePath builds the add-on file
 * location from it. RegisterOGAddon repoints entries that already end with the add-on file name,
 * appends a new numbered "#n." value and raises "Include Number", or creates the Add-On Manager
 * and Include keys when they are missing. UnregisterOGAddon walks every version's Include list,
 * deletes matching entries and shifts later ones down so the numbering stays contiguous.
 * Exceptions caught in the registry-writing steps are shown in a message box rather than rethrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace OGImportAPXInstallUtility
{
    /// <summary>
    /// Utility class for the ArchiCAD registry infromation manipulation
    /// </summary>

    public class OGRegistryManager
    {
        /// <summary>
        /// Shared static state read by AddOnSourcePath. Left empty, AddOnSourcePath yields
        /// "\Add-Ons\".
        /// </summary>
        public static string OGInstallDirectory = "";


        /// <summary>
        /// Property which return the proeper Add-on path. It is the
        /// Add-Ons folder inside OGInstallDirectory
        /// </summary>
        /// 
        public static string AddOnSourcePath
        {
            get
            {
                string path = OGRegistryManager.OGInstallDirectory;

                // Avoids a doubled or missing separator: "C:\OG" and "C:\OG\" both give
                // "C:\OG\Add-Ons\".
                if (path.EndsWith("\\"))
                    path = path + OGConstans.OGAddonFolder;
                else
                    path = path + "\\" + OGConstans.OGAddonFolder;
                return path;
            }
        }
        /// <summary>
        /// This method returns the list of the registryKeys connected to the installed ArchiCAD versions
        /// If the ArchiCAD is not registered, returns NULL reference
        /// </summary>
        public static string[] GetInstalledArchiCADVersions()
        {
            // Opened read-only. Each subkey name is later appended to the root path as a version
            // key by the other methods.
            RegistryKey hiveAC = Registry.CurrentUser.OpenSubKey(OGConstans.RegKey_ArchiCAD_Root);

            if (hiveAC != null)
            {
                string[] versions = hiveAC.GetSubKeyNames();
                hiveAC.Close();
                return versions;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the Add-Ons folder for a version key, or "" when the key is null or empty.
        /// </summary>
        public static string AddOnPath(string archiCADRegistryKey)
        {
            string path = "";

            if ((archiCADRegistryKey != null) && (archiCADRegistryKey != ""))
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(OGConstans.RegKey_ArchiCAD_Root + archiCADRegistryKey);


                if (regKey != null)
                {
                    // The key's default value is cast to string and treated as a file path.
                    // GetDirectoryName drops the file name. The folder name appended is chosen
                    // from a tag in the key name, with " HUN" checked first. A key with none of
                    // the listed tags gets the bare directory.
                    path = Path.GetDirectoryName((string)regKey.GetValue(""));
                    if (archiCADRegistryKey.IndexOf(" HUN") >= 0)
                        path = path + "\\Kiegészítök";
                    else if ((archiCADRegistryKey.IndexOf(" INT") >= 0) || (archiCADRegistryKey.IndexOf(" USA") >= 0) ||
                         (archiCADRegistryKey.IndexOf(" ENU") >= 0) || (archiCADRegistryKey.IndexOf(" GER") >= 0))
                        path = path + "\\Add-Ons";
                    regKey.Close();
                }
                else
                {
                    // When the version key is missing, the user picks the folder instead.
                    // Cancelling gives "".
                    FolderBrowserDialog FD = new FolderBrowserDialog();

                    FD.Description = "Select folder for ArchiCAD Add-Ons.";

                    FD.RootFolder = System.Environment.SpecialFolder.ProgramFiles;

                    if (FD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        path = FD.SelectedPath;
                    else
                        path = "";
                }
            }
            return path;
        }

        /// <summary>
        /// Register a new add-on path based on the installation directory and the number of the
        /// including add-on
        /// </summary>
        /// <param name="key"> the RegistryKey where the path is registered</param>
        /// <param name="num"> the number of the add-on</param>
        private static void RegisterAddOnPath(RegistryKey key, int num)
        {
            try
            {
                // The full add-on path is passed through Uri, and its LocalPath form is what gets
                // stored.
                string path = Path.Combine(AddOnSourcePath, OGConstans.OGAddonFileName);
                Uri uri = new Uri(path);

                // Value names have the form "#3.". Include Number is stored as a string, e.g. "3",
                // and RegisterOGAddon reads it back with Convert.ToInt32.
                key.SetValue("#" + num.ToString() + ".", uri.LocalPath);
                key.SetValue("Include Number", num.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Update data of an existing key which contaisn the name of the addon
        /// </summary>
        private static void UpdateAddOnPath(RegistryKey key, string valuename)
        {
            try
            {
                string path = Path.Combine(AddOnSourcePath, OGConstans.OGAddonFileName);
                Uri uri = new Uri(path);

                // Overwrites the data of an existing value name in place. Include Number is left
                // unchanged.
                key.SetValue(valuename, uri.LocalPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// This method registras the current pathctl to the ArcCAD's registry
        /// </summary>
        /// <param name="archiCADKey"> registry key for the installed  ArchiCAD version</param>
        /// <returns> true if a new registration finished successfuly, false otherwise</returns>
        public static bool RegisterOGAddon(string archiCADKey)
        {
            bool result = false;

            // Opened writable because values are added or rewritten under Include.
            RegistryKey manager = Registry.CurrentUser.OpenSubKey(OGConstans.RegKey_ArchiCAD_Root + archiCADKey +
                                                                  "\\Add-On Manager\\Include", true);

            if (manager != null)
            {

                // If Add-On manager exists, get the last Include key
                try
                {
                    // Include Number holds the number of the last "#n." entry.
                    object keyVal = manager.GetValue("Include Number");

                    if (keyVal != null)
                    {
                        int num = Convert.ToInt32(keyVal);
                        bool existed = false;
                        // Every "#" value ending with the add-on file name is repointed to the
                        // current path. This makes a repeated install move the entry instead of
                        // duplicating it.
                        string[] names = manager.GetValueNames();

                        foreach (string name in names)
                        {
                            if (name.StartsWith("#"))
                            {
                                string data = (string)manager.GetValue(name);
                                if (data.EndsWith(OGConstans.OGAddonFileName))
                                {
                                    UpdateAddOnPath(manager, name);
                                    existed = true;
                                }
                            }
                        }

                        // Only a newly added entry makes the method return true; updating existing
                        // entries returns false. Example: with Include Number "4" and no match,
                        // "#5." is written and Include Number becomes "5".
                        if (!existed)
                        {
                            ++num; // Increment the last one
                            RegisterAddOnPath(manager, num); // Register the path
                            result = true;
                        }

                    }
                    else // There aren't any listed add-ons
                    {
                        // A missing Include Number is treated as an empty list, so numbering
                        // starts at #1.
                        RegisterAddOnPath(manager, 1); // Register the path
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                manager.Close();
            }
            else // Add-On manager doesn't exist
            {
                // Opened writable so the Add-On Manager subkey can be created under it.
                RegistryKey archiCAD = Registry.CurrentUser.OpenSubKey(OGConstans.RegKey_ArchiCAD_Root + archiCADKey, true);

                if (archiCAD != null)
                {

                    try
                    {
                        RegistryKey newManager = archiCAD.CreateSubKey("Add-On Manager");

                        if (newManager != null)
                        {
                            // These are the initial values for a freshly created Add-On Manager.
                            // Actual Path comes from AddOnPath for the same version key.
                            newManager.SetValue("Default Location", "%DEFAULT%");
                            newManager.SetValue("Actual Path", AddOnPath(archiCADKey));
                            newManager.SetValue("Use Default Location", 1);

                            // Keeps the Add-On Manager handle so it can be closed once newManager
                            // has been reassigned to its Include subkey.
                            RegistryKey addOnManager = newManager;
                            newManager = newManager.CreateSubKey("Include");
                            addOnManager.Close();

                            if (newManager != null)
                            {
                                RegisterAddOnPath(newManager, 1);
                                newManager.Close();
                                result = true;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    archiCAD.Close();
                }

            }

            return result;
        }
        /// <summary>
        /// Unregisters OrthoGRAF Import add-on from every installed ArchiCAD version
        /// </summary>
        public static void UnregisterOGAddon()
        {
            // This target path is compared against every Include entry of every version.
            string path = Path.Combine(AddOnSourcePath, OGConstans.OGAddonFileName);
            Uri uri = new Uri(path);

            string[] archicadVersions = GetInstalledArchiCADVersions();

            if (archicadVersions != null)
            {
                for (int i = 0; i < archicadVersions.Length; i++)
                {
                    RegistryKey hiveACinclude;

                    hiveACinclude = Registry.CurrentUser.OpenSubKey(OGConstans.RegKey_ArchiCAD_Root +
                                                                              archicadVersions[i] + "\\Add-On Manager\\Include", true);

                    if (hiveACinclude != null)
                    {
                        try
                        {
                            object numval = hiveACinclude.GetValue("Include Number");

                            if (numval != null)
                            {
                                int num = Convert.ToInt32(numval);
                                for (int j = 1; j <= num; j++)
                                {
                                    // Entry names are rebuilt from the counter, so entries are
                                    // expected to be numbered contiguously from #1 to Include
                                    // Number.
                                    string key = (string)hiveACinclude.GetValue("#" + j + ".");

                                    // Entries stored with the "lan.flat:" prefix are rewritten to
                                    // the "file:" scheme before parsing. Plain absolute paths
                                    // parse as they are.
                                    key = key.Replace("lan.flat:", "file:");
                                    Uri acUri = new Uri(key);

                                    // Compares trimmed, lower-cased local paths, so differences in
                                    // case or surrounding spaces still count as a match.
                                    if (uri.LocalPath.Trim().ToLower() == acUri.LocalPath.Trim().ToLower())
                                    {
                                        hiveACinclude.DeleteValue("#" + j + ".");   // Delete the value

                                        // Shifts each later entry down one slot. Example: num 4
                                        // and a match at #2 move #3 to #2 and #4 to #3, delete #4
                                        // and leave num at 3.
                                        for (int k = j + 1; k <= num; k++)
                                        {
                                            hiveACinclude.SetValue("#" + (k - 1) + ".", hiveACinclude.GetValue("#" + k + "."));
                                            hiveACinclude.DeleteValue("#" + k + ".");
                                        }
                                        --num;
                                        --j; // The next entry now stands at #j. and is checked again
                                    }
                                }
                                // Rewritten even when nothing was removed, so the stored count
                                // always matches the final num.
                                hiveACinclude.SetValue("Include Number", num.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        hiveACinclude.Close();
                    }
                }
            }

        }
    }
}

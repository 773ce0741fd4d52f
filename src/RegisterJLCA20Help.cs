using System;
using System.Diagnostics;
using System.Configuration.Install;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Text;
using MSHelpServices;
using Microsoft.Win32;

namespace JLCA20HelpRegistration
{
    [RunInstaller(true)]
    public class RegisterJLCA20Help : Installer
    {
        /// <summary>
        /// These statics hold state for the whole process. The locale, resource manager and log
        /// path are each set once and shared by install, uninstall and rollback.
        /// </summary>
        static private ResourceManager  resManager = null;
        static private string           s_LogPath = null;
        static private int              s_Locale = -1;

        ///<summary>
        /// Constants used in this assembly
        ///</summary>
        private const string BASE_HELP_COLLECTION_2003FEB         = "MS.MSDNQTR.2003FEB";
        private const string BASE_HELP_COLLECTION_2003APR         = "MS.MSDNQTR.2003APR";
        private const string KEY_VS_INSTALL_LOCATION              = @"SOFTWARE\Microsoft\VisualStudio\7.1\Setup\VS";
        private const string KEY_VALUE_PRODUCT_DIR                = "ProductDir";
        private const string KEY_JLCA20                           = @"SOFTWARE\Microsoft\VisualStudio\7.1\JavaLanguageConversionAssistant2.0";
        private const string KEY_VALUE_MSDN_HELP_LOCALE           = "MSDNHelpLocale";
        private const string DICT_VALUE_MSDN_HELP_LOCALE          = "MSDNHelpLocale";
        private const string VSNET_2003_JLCA20_DIR                = "JavaLanguageConversionAssistant";
        private const string VSNET_2003_JLCA20_DOC_DIR            = "Documentation";
        private const string VSNET_2003_JLCA20_SETUP_DIR          = "Setup";
        private const string SETTINGS_FILE_2003FEB                = "UninstallFEB.txt";
        private const string SETTINGS_FILE_2003APR                = "UninstallAPR.txt";
        private const string ERROR_LOG                            = "SetupErrors.log";
        ///<summary>
        /// required designer variable
        ///</summary>
        private System.ComponentModel.Container components = null;

        static void Main()
        {
        }

        public RegisterJLCA20Help()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.BeforeUninstall += new InstallEventHandler(JLCA20_BeforeUninstall);
            this.AfterInstall += new InstallEventHandler(JLCA20_AfterInstall);
            this.BeforeRollback += new InstallEventHandler(JLCA20_BeforeRollback);
        }
        #endregion //  Designer generated code


        ///<summary>
        /// Implementation of installer events which drive the actual calls into MS Help 2.0 APIs
        ///</summary>

        // MS Help 2.0 API calls should be made here
        private void JLCA20_AfterInstall(object sender, InstallEventArgs e)
        {
            int         locale = 0;
            string      errorLog = "";
            bool        fFatalErrorOccurred = false;

            try
            {
                // The locale must be settled before any directory helper runs.
                // GetJLCA20SetupDirectory and GetJLCA20DocumentationDirectory append s_Locale to
                // their paths, so calling them first would build a path ending in "-1".
                locale = GetLocale(e.SavedState);

                // Set CultureInfo to the one we just determined.
                System.Threading.Thread.CurrentThread.CurrentUICulture =
                    new CultureInfo(locale);
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    new CultureInfo(locale);

                // Since this is a new installation, delete the old error log
                DeleteErrorLog();

                // This call passes false, so nothing is written to the log. GetLocale above has
                // already used SavedState.
                if (e.SavedState == null)
                {
                    LogError("JLCA20_AfterInstall",
                        LoadString("ID_PARAM_IS_NULL", "e.SavedState"), false);   
                }

                // Each base collection is handled on its own. Both can be registered in one run,
                // and a failure in the first does not skip the second.
                if (Is2003FEBMSDNInstalled())
                {
                    // Create the same setting file used in the 
                    // 2003FEB version(non-incremental).
                    if (SaveHelpSettings(GetJLCA20SetupDirectory(),
                        SETTINGS_FILE_2003FEB, BASE_HELP_COLLECTION_2003FEB,
                        "dv_jlca", locale))
                    {
                        // A rollback undoes only the settings files that this install wrote.
                        e.SavedState.Add(SETTINGS_FILE_2003FEB, true);
                        // The same .hxs and .hxi files from the per-locale documentation folder
                        // are used for both collections.
                        if (false == RegisterHelp(BASE_HELP_COLLECTION_2003FEB,
                            "dv_jlca",
                            Path.Combine(GetJLCA20DocumentationDirectory(),
                            "dv_jlca.hxs"),
                            Path.Combine(GetJLCA20DocumentationDirectory(),
                            "dv_jlca.hxi"), "", "", locale))
                        {
                            LogError("JLCA20_AfterInstall", LoadString("ID_REGISTERHELP_FAILED"), false);
                            fFatalErrorOccurred = true;
                        }
                    }
                    else
                    {
                        LogError("JLCA20_AfterInstall", LoadString("ID_SAVEHELPSETTINGS_FAILED"), false);
                        fFatalErrorOccurred = true;
                    }
                }

                if (Is2003APRMSDNInstalled())
                {
                    // Create the same setting file used in the 
                    // 2003APR version(non-incremental).
                    if (SaveHelpSettings(GetJLCA20SetupDirectory(),
                        SETTINGS_FILE_2003APR, BASE_HELP_COLLECTION_2003APR,
                        "dv_jlca", locale))
                    {
                        // A rollback undoes only the settings files that this install wrote.
                        e.SavedState.Add(SETTINGS_FILE_2003APR, true);
                        // Now add the help files for 2003APR MSDN
                        if (false == RegisterHelp(BASE_HELP_COLLECTION_2003APR,
                            "dv_jlca",
                            Path.Combine(GetJLCA20DocumentationDirectory(),
                            "dv_jlca.hxs"),
                            Path.Combine(GetJLCA20DocumentationDirectory(),
                            "dv_jlca.hxi"), "", "", locale))
                        {
                            LogError("JLCA20_AfterInstall", LoadString("ID_REGISTERHELP_FAILED"), false);
                            fFatalErrorOccurred = true;
                        }
                    }
                    else
                    {
                        LogError("JLCA20_AfterInstall", LoadString("ID_SAVEHELPSETTINGS_FAILED"), false);
                        fFatalErrorOccurred = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogException("JLCA20_AfterInstall", ex);
                fFatalErrorOccurred = true;
            }
            finally
            {
                // Check for fatal errors
                if (fFatalErrorOccurred)
                {
                    try
                    {
                        // The log path is resolved on a best-effort basis. If it fails, errorLog
                        // stays empty and the message below is formatted with an empty path.
                        errorLog = Path.Combine(GetJLCA20SetupDirectory(), ERROR_LOG);
                        errorLog = Path.GetFullPath(errorLog);
                    }
                    catch (System.Exception ex)
                    {
                        LogException("JLCA20_AfterInstall", ex);
                    }

                    // Throwing an exception will cause rollback to kick in.
                    throw new System.Exception(
                        LoadString("ID_SETUP_ERROR", errorLog)
                        );
                }
            }
        }

        private void JLCA20_BeforeUninstall(object sender, InstallEventArgs e)
        {
            // Don't bother logging any errors or reverting in a failure case
            try
            {
                // Uninstall catches its own exceptions, so this catch covers only anything thrown
                // around it. The uninstall itself never fails because of help cleanup.
                Uninstall(e.SavedState, false);
            }
            catch (System.Exception ex)
            {
                LogException("JLCA20_BeforeUninstall", ex);
            }
        }

        private void JLCA20_BeforeRollback(object sender, InstallEventArgs e)
        {
            // We will log any errors that occur while we're rolling back the failed setup.
            // Then we'll pop-up the error log if we encountered any errors.
            string      errorLog = "";

            try
            {
                // In rollback mode, errors about missing settings are suppressed and the error log
                // is kept, so the user can open it just below.
                Uninstall(e.SavedState, true);

                // Show the user what they need to fix before trying to setup again
                errorLog = Path.Combine(GetJLCA20SetupDirectory(), ERROR_LOG);
                // The log is opened only if something was written to it. LogError with false never
                // creates it.
                if (File.Exists(errorLog))
                {
                    // Pop-up error log
                    Shell("Notepad.exe", errorLog);
                }
            }
            catch (System.Exception ex)
            {
                LogException("JLCA20_BeforeRollback", ex);
            }
        }

        ///<summary>
        /// Private utility functions and helper methods that encapsulate the MS Help API calls
        ///</summary>
        private void Uninstall(IDictionary SavedState, bool fRollback)
        {
            string      file = "";
            string      hxsTitleFile = "";
            string      hxiIndexFile = "";
            string      hxqQueryFile = "";
            string      hxrAttrFile = "";
            int         locale = 0;

            try
            {
                locale = GetLocale(SavedState);

                // Set CultureInfo to the one we just determined.
                System.Threading.Thread.CurrentThread.CurrentUICulture =
                    new CultureInfo(locale);
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    new CultureInfo(locale);

                // Only collections that have a settings file are processed, in a rollback only
                // those whose file this install wrote. The file was written during install and
                // holds the exact paths that were registered.
                if (Is2003FEBMSDNUninstallFilePresent()
                    && (!fRollback || SavedState.Contains(SETTINGS_FILE_2003FEB)))
                {
                    // The outputs are cleared before each collection so paths from the other
                    // collection cannot leak in.
                    hxsTitleFile = "";
                    hxiIndexFile = "";
                    hxqQueryFile = "";
                    hxrAttrFile = "";
                    // The paths come from the saved settings rather than being rebuilt from the
                    // documentation folder.
                    if (GetHelpSettings(GetJLCA20SetupDirectory(), SETTINGS_FILE_2003FEB, ref hxsTitleFile, ref hxiIndexFile, ref hxqQueryFile, ref hxrAttrFile))
                    {
                        // Now remove the help files from the help collection
                        if (RegisterHelp(BASE_HELP_COLLECTION_2003FEB, "dv_jlca", hxsTitleFile, hxiIndexFile, hxqQueryFile, hxrAttrFile, locale))
                        {
                            // Delete the configuration file. It's not needed anymore.
                            file = Path.Combine(GetJLCA20SetupDirectory(), SETTINGS_FILE_2003FEB);
                            file = Path.GetFullPath(file);
                            // The settings file is deleted only after the RegisterHelp call
                            // succeeds. If that call fails, the file stays, so a later uninstall
                            // finds it again.
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }
                            else
                            {
                                LogError("JLCA20_AfterInstall", LoadString("ID_FILE_DOESNOT_EXIST", file), true);
                            }
                        }
                    }
                    else
                    {
                        // Settings file was already not there (either because it's never been installed
                        // or it's been uninstalled already).
                        // Since it was there because our Is2003FEBMSDNUninstallFilePresent()
                        // call returned TRUE.
                        if (!fRollback)
                        {
                            LogError("JLCA20_AfterInstall", LoadString("ID_GETHELPSETTINGS_FAILED"), false);
                        }
                    }
                }

                if (Is2003APRMSDNUninstallFilePresent()
                    && (!fRollback || SavedState.Contains(SETTINGS_FILE_2003APR)))
                {
                    hxsTitleFile = "";
                    hxiIndexFile = "";
                    hxqQueryFile = "";
                    hxrAttrFile = "";
                    if (GetHelpSettings(GetJLCA20SetupDirectory(), SETTINGS_FILE_2003APR, ref hxsTitleFile, ref hxiIndexFile, ref hxqQueryFile, ref hxrAttrFile))
                    {
                        // Now remove the help files from the help collection
                        if (RegisterHelp(BASE_HELP_COLLECTION_2003APR, "dv_jlca", hxsTitleFile, hxiIndexFile, hxqQueryFile, hxrAttrFile, locale))
                        {
                            // Delete the configuration file. It's not needed anymore.
                            file = Path.Combine(GetJLCA20SetupDirectory(), SETTINGS_FILE_2003APR);
                            file = Path.GetFullPath(file);
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }
                            else
                            {
                                LogError("JLCA20_AfterInstall", LoadString("ID_FILE_DOESNOT_EXIST", file), true);
                            }
                        }
                    }
                    else
                    {
                        // Settings file was already not there (either because it's never been installed
                        // or it's been uninstalled already).
                        // Since it was there because our Is2003APRMSDNUninstallFilePresent()
                        // call returned TRUE.
                        if (!fRollback)
                        {
                            LogError("JLCA20_AfterInstall", LoadString("ID_GETHELPSETTINGS_FAILED"), false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogException("JLCA20_AfterInstall", ex);
            }
            // Don't delete the ERRLOG in a rollback case (fRollback==true),
            // because we'll pop-up the file in the BeforeRollback handler.
            if (!fRollback)
            {
                DeleteErrorLog();
            }
        }

        private void DeleteErrorLog()
        {
            string      file = "";

            try
            {
                file = Path.Combine(GetJLCA20SetupDirectory(), ERROR_LOG);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (System.Exception ex)
            {
                LogException("JLCA20_AfterInstall", ex);
            }
        }

        /// <summary>
        /// SaveHelpSettings()
        /// Retrieves the setting names and values for the HelpEntry
        /// in the Base Help Collection of the registered MSDN and outputs
        /// them to the SettingsPath directory under the SettingsFile name.
        /// </summary>
        static private bool SaveHelpSettings(
            string  SettingsPath,
            string  SettingsFile,
            string  BaseHelpCollection,
            string  HelpEntry,
            int     locale
            )
        {
            string      SettingsPathAndFile = null;
            StreamWriter   fileSettings = null;
            bool        fSucceeded = false;
            string      hxsTitleFile = null;
            string      hxiIndexFile = null;
            string      hxqQueryFile = null;
            string      hxrAttrFile = null;

            // Verify input parameters
            if ((SettingsPath == null) || (SettingsPath.Length == 0))
            {
                LogError("SaveHelpSettings",
                    LoadString("ID_PARAM_IS_NULL", "SettingsPath"), false);
                return false;
            }
            if ((BaseHelpCollection == null) || (BaseHelpCollection.Length == 0))
            {
                LogError("SaveHelpSettings",
                    LoadString("ID_PARAM_IS_NULL", "BaseHelpCollection"), false);
                return false;
            }
            if ((HelpEntry == null) || (HelpEntry.Length == 0))
            {
                LogError("SaveHelpSettings",
                    LoadString("ID_PARAM_IS_NULL", "HelpEntry"), false);
                return false;
            }

            // Output the setting names and values
            try
            {
                // Ensure that we have a valid path into which we can output the settings file
                SettingsPath = Path.GetFullPath(SettingsPath);
                if (!Directory.Exists(SettingsPath))
                {
                    try
                    {
                        Directory.CreateDirectory(SettingsPath);
                    }
                    catch (System.Exception ex)
                    {
                        LogException("SaveHelpSettings", ex);
                    }

                    // The existence check is repeated because a CreateDirectory failure is caught
                    // and only logged above.
                    if (!Directory.Exists(SettingsPath))
                    {
                        // If we didn't create the location of our settings files, then we can't proceed.
                        // We didn't fail writing the help settings though (no help registration calls were
                        // made yet), so there is nothing that we'll need to roll back.
                        LogError("SaveHelpSettings",
                            LoadString("ID_DIR_CREATE_FAILED", SettingsPath), true);
                        return false;
                    }
                }

                SettingsPathAndFile = Path.Combine(SettingsPath, SettingsFile);
                // An existing settings file makes this return false. AfterInstall treats that as a
                // fatal error and rolls the install back, and the existing file is left untouched.
                if (File.Exists(SettingsPathAndFile))
                {
                    // We are already installed.
                    // We're done.
                    LogError("SaveHelpSettings", LoadString("ID_HELPSETTINGS_ALREADY_EXISTS", SettingsPathAndFile), true);
                    return false;
                }
                
                if (GetRegisteredHelpFiles(
                    BaseHelpCollection,
                    HelpEntry,
                    locale,
                    ref hxsTitleFile,
                    ref hxiIndexFile,
                    ref hxqQueryFile,
                    ref hxrAttrFile))
                {
                    // Note that title and index files are not optional - 
                    // there is no help registered without those two.
                    if ((hxsTitleFile == null) || (hxsTitleFile.Length == 0))
                    {
                        LogError("SaveHelpSettings", LoadString("ID_HELPFILE_IS_NULL", "hxsTitleFile"), true);
                        return false;
                    }
                    if ((hxiIndexFile == null) || (hxiIndexFile.Length == 0))
                    {
                        LogError("SaveHelpSettings", LoadString("ID_HELPFILE_IS_NULL", "hxiIndexFile"), true);
                        return false;
                    }

                    try
                    {
                        fileSettings = File.CreateText(SettingsPathAndFile);
                        // The write order here is the read order in GetHelpSettings: title, index,
                        // query, attribute. Changing one order without the other breaks every
                        // uninstall.
                        fileSettings.WriteLine("hxsTitleFile=" + hxsTitleFile);
                        fileSettings.WriteLine("hxiIndexFile=" + hxiIndexFile);
                        fileSettings.WriteLine("hxqQueryFile=" + hxqQueryFile);
                        fileSettings.WriteLine("hxrAttrFile=" + hxrAttrFile);
                        fSucceeded = true;
                    }
                    catch (System.Exception ex)
                    {
                        LogException("SaveHelpSettings", ex);
                    }
                    finally
                    {
                        // The writer is flushed and closed even when a write fails. In that case a
                        // partly written file can remain, but fSucceeded stays false.
                        if (fileSettings != null)
                        {
                            fileSettings.Flush();
                            fileSettings.Close();
                            fileSettings = null;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogException("SaveHelpSettings", ex);
            }
            return fSucceeded;
        }

        static private bool GetHelpSettings(
            string  SettingsPath,
            string  SettingsFile,
            ref string  hxsTitleFile,
            ref string  hxiIndexFile,
            ref string  hxqQueryFile,
            ref string  hxrAttrFile
            )
        {
            string      SettingsPathAndFile = null;
            StreamReader   fileSettings = null;
            bool        fSucceeded = false;

            // Verify input parameters
            if ((SettingsPath == null) || (SettingsPath.Length == 0))
            {
                LogError("GetHelpSettings",
                    LoadString("ID_PARAM_IS_NULL", "SettingsPath"), false);
                return false;
            }
            if ((SettingsFile == null) || (SettingsFile.Length == 0))
            {
                LogError("GetHelpSettings",
                    LoadString("ID_PARAM_IS_NULL", "SettingsFile"), false);
                return false;
            }

            // The outputs are reset before reading, so a failed read never returns stale paths
            // from an earlier call.
            hxsTitleFile = "";
            hxiIndexFile = "";
            hxqQueryFile = "";
            hxrAttrFile = "";

            try
            {
                SettingsPathAndFile = Path.Combine(SettingsPath, SettingsFile);
                SettingsPathAndFile = Path.GetFullPath(SettingsPathAndFile);
                if (!File.Exists(SettingsPathAndFile))
                {
                    // Settings file was already not there (either because it's never been installed
                    // or it's been uninstalled already)
                    LogError("GetHelpSettings", LoadString("ID_FILE_DOESNOT_EXIST", SettingsPathAndFile), true);
                    return false;
                }

                try
                {
                    fileSettings = File.OpenText(SettingsPathAndFile);

                    // The title and index settings are critical, meaning they must have a value.
                    // The query and attribute settings may be empty but must still appear on their
                    // own lines in this order.
                    if (ReadSetting(fileSettings, SettingsPathAndFile, "hxsTitleFile", ref hxsTitleFile, true) == false)
                    {
                        return false;
                    }
                    if (ReadSetting(fileSettings, SettingsPathAndFile, "hxiIndexFile", ref hxiIndexFile, true) == false)
                    {
                        return false;
                    }
                    if (ReadSetting(fileSettings, SettingsPathAndFile, "hxqQueryFile", ref hxqQueryFile, false) == false)
                    {
                        return false;
                    }
                    if (ReadSetting(fileSettings, SettingsPathAndFile, "hxrAttrFile", ref hxrAttrFile, false) == false)
                    {
                        return false;
                    }

                    fSucceeded = true;
                }
                catch (System.Exception ex)
                {
                    LogException("GetHelpSettings", ex);
                }
                finally
                {
                    if (fileSettings != null)
                    {
                        fileSettings.Close();
                        fileSettings = null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogException("GetHelpSettings", ex);
            }
            return fSucceeded;
        }

        static private bool ReadSetting(
            StreamReader   streamSettingsFile,
            string      SettingsPathAndFilename,
            string      SettingName,
            ref string  SettingValue,
            bool        fCriticalSetting
            )
        {
            string[]    settingsString = null;
            string      line = null;
            string      SettingNameFromFile = null;
            string      SettingValueFromFile = null;

            // Verify input parameters
            if (streamSettingsFile == null)
            {
                LogError("ReadSettings",
                    LoadString("ID_PARAM_IS_NULL", "streamSettingsFile"), false);
                return false;
            }
            if ((SettingsPathAndFilename == null) || (SettingsPathAndFilename.Length == 0))
            {
                LogError("ReadSettings",
                    LoadString("ID_PARAM_IS_NULL", "SettingsPathAndFilename"), false);
                return false;
            }
            if ((SettingName == null) || (SettingName.Length == 0))
            {
                LogError("ReadSettings",
                    LoadString("ID_PARAM_IS_NULL", "SettingName"), false);
                return false;
            }

            SettingValue = "";
            try
            {
                // Each call consumes exactly one line. Settings are therefore matched by position,
                // not looked up by name, and the order of calls in GetHelpSettings must match the
                // order in which SaveHelpSettings writes them.
                line = streamSettingsFile.ReadLine();
                char[] separator = { '=' };
                // Splitting into at most two parts keeps any later '=' inside the value. For
                // example, "hxsTitleFile=C:\a=b.hxs" yields the value "C:\a=b.hxs". A line with no
                // '=' has no second element, so reading it throws, and the catch returns false.
                // The same happens at end of file, when ReadLine returns null.
                settingsString = line.Split(separator, 2);
                SettingNameFromFile = settingsString[0];
                if (SettingNameFromFile == null || SettingNameFromFile.Length == 0)
                {
                    // We found a badly formed setting - log it and fail.
                    LogError("ReadSetting", LoadString("ID_EMPTYSETTING", SettingName, SettingsPathAndFilename), true);
                    return false;
                }
                // The setting name is compared ignoring case. Only the name on the current line is
                // checked, so a missing or reordered line fails the read.
                if (SettingNameFromFile.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                    SettingName.ToLower(CultureInfo.InvariantCulture))
                {
                    SettingValueFromFile = settingsString[1];
                    if (fCriticalSetting)
                    {
                        if (SettingValueFromFile == null || SettingValueFromFile.Length == 0)
                        {
                            // We are missing a critical setting
                            LogError("ReadSetting", LoadString("ID_HELPSETTING_NO_VALUE", SettingName, SettingsPathAndFilename), true);
                            return false;
                        }
                    }
                    // Any non-empty value, critical or not, must name an existing file. An empty
                    // value is allowed only for non-critical settings.
                    if (SettingValueFromFile != null && SettingValueFromFile.Length > 0)
                    {
                        if (File.Exists(SettingValueFromFile) == false)
                        {
                            // We found a setting value that doesn't point to an existing file - log it and fail.
                            LogError("ReadSettings", LoadString("ID_HELPSETTING_FILE_NOT_EXIST", SettingName, SettingValueFromFile, SettingsPathAndFilename), true);
                            return false;
                        }
                    }
                }
                else
                {
                    // We didn't find the setting - log it and fail.
                    LogError("ReadSettings", LoadString("ID_HELPSETTING_NOT_FOUND", SettingName, SettingsPathAndFilename), true);
                    return false;
                }
                // All is good in the world.
                // We read the setting and it's value matches the setting pair.
                SettingValue = SettingValueFromFile;
            }
            catch (System.Exception ex)
            {
                LogException("ReadSettings", ex);
                return false;
            }
            return true;
        }

        static private bool GetRegisteredHelpFiles(
            string          BaseHelpCollection,
            string          HelpEntry,
            int             locale,
            ref string      hxsTitleFile,
            ref string      hxiIndexFile,
            ref string      hxqQueryFile,
            ref string      hxrAttrFile
            )
        {
            MSHelpServices.IHxRegistryWalker
                                        hxRegistry = null;
            string                      LanguageSpecificHelpCollection = null;
            MSHelpServices.IHxRegNamespaceList
                                        hxRegNamespaceList = null;
            MSHelpServices.IHxRegNamespace
                                        hxRegNamespace = null;
            int                         i = 0;
            MSHelpServices.IHxRegTitleList
                                        hxRegTitleList = null;
            MSHelpServices.IHxRegTitle
                                        hxRegTitle = null;
            int                         j = 0;
            bool                        fFoundHelpEntry = false;
            string                      currentHelpEntry;

            if ((BaseHelpCollection == null) || (BaseHelpCollection.Length == 0))
            {
                LogError("GetRegisteredHelpFiles", LoadString("ID_PARAM_IS_NULL", "BaseHelpCollection"), false);
                return false;
            }
            if ((HelpEntry == null) || (HelpEntry.Length == 0))
            {
                LogError("GetRegisteredHelpFiles", LoadString("ID_PARAM_IS_NULL", "HelpEntry"), false);
                return false;
            }
            if (locale <= 0)
            {
                LogError("GetRegisteredHelpFiles", LoadString("ID_INVALID_LOCALE", @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\VisualStudio\7.1\JavaLanguageConversionAssistant2.0", KEY_VALUE_MSDN_HELP_LOCALE), false);
                return false;
            }

            hxsTitleFile = "";
            hxiIndexFile = "";
            hxqQueryFile = "";
            hxrAttrFile = "";

            // The collection name is the base name plus the locale. For example,
            // "MS.MSDNQTR.2003APR" with 1033 gives "MS.MSDNQTR.2003APR.1033". Names are compared
            // ignoring case.
            LanguageSpecificHelpCollection = BaseHelpCollection + "." + locale.ToString();
            try
            {
                hxRegistry = new MSHelpServices.HxRegistryWalker();
                if (hxRegistry == null)
                {
                    LogError("GetRegisteredHelpFiles", LoadString("ID_VAR_IS_NULL", "hxRegNamespace"), true);
                    return false;
                }

                hxRegNamespaceList = hxRegistry.get_RegisteredNamespaceList("");
                // The list is indexed from 1. hxRegNamespace is cleared on each mismatch, so after
                // the loop it is non-null only if a match was found, which is what the next check
                // relies on.
                for (i = 1; i <= hxRegNamespaceList.Count; i++)
                {
                    hxRegNamespace = hxRegNamespaceList.ItemAt(i);
                    if (hxRegNamespace.Name.ToLower(CultureInfo.InvariantCulture) ==
                        LanguageSpecificHelpCollection.ToLower(CultureInfo.InvariantCulture))
                    {
                        break;  // matched the collection we're looking for
                    }
                    else
                    {
                        hxRegNamespace = null;
                    }
                }
                if (hxRegNamespace == null)
                {
                    LogError("GetRegisteredHelpFiles",
                        LoadString("ID_HELPCOLLECTION_NOT_FOUND", LanguageSpecificHelpCollection),
                        true);
                    return false;
                }
                
                hxRegTitleList = (MSHelpServices.IHxRegTitleList)(hxRegNamespace.GetProperty(
                    MSHelpServices.HxRegNamespacePropId.enum_HxRegNamespaceProp_TitleList));
                if (hxRegTitleList == null)
                {
                    LogError("GetRegisteredHelpFiles", LoadString("ID_VAR_IS_NULL", "hxRegNamespace"), true);
                    return false;
                }

                // For 2003 FEB release, there is only one HelpFile, but for future releases
                // there will be multiple help files that we'll need to list through to
                // pick out the specific title files we want to uninstall.
                // We list the possible set of files from the most specific file to the least
                // specific file - most of the time each enum of this list should be enough to
                // find the file we're looking for.
                for (j = 1; j <= hxRegTitleList.Count; j++)
                {
                    hxRegTitle = hxRegTitleList.ItemAt(j);

                    currentHelpEntry = (string)hxRegTitle.GetProperty(MSHelpServices.HxRegTitlePropId.enum_HxRegTitleProp_TitleName);
                    if (currentHelpEntry.ToLower(CultureInfo.InvariantCulture) ==
                        HelpEntry.ToLower(CultureInfo.InvariantCulture))
                    {
                        // A title registered under a different language is logged but still
                        // accepted. The file paths read below are returned regardless of the
                        // mismatch.
                        if ((int)(hxRegTitle.GetProperty(MSHelpServices.HxRegTitlePropId.enum_HxRegTitleProp_Language))
                            != locale)
                        {
                            LogError("GetRegisteredHelpFiles", LoadString("ID_INVALID_HELPTOPIC_LOCALE", HelpEntry), true);
                            // Recover from this by using the locale that came back from HxReg!
                            // At least we tried...for now.
                        }
                        // Found it.
                        hxsTitleFile = (string)(hxRegTitle.GetProperty(
                            MSHelpServices.HxRegTitlePropId.enum_HxRegTitleProp_TitleFile));
                        hxiIndexFile = (string)(hxRegTitle.GetProperty(
                            MSHelpServices.HxRegTitlePropId.enum_HxRegTitleProp_IndexFile));
                        hxqQueryFile = (string)(hxRegTitle.GetProperty(
                            MSHelpServices.HxRegTitlePropId.enum_HxRegTitleProp_QueryFile));
                        hxrAttrFile = (string)(hxRegTitle.GetProperty(
                            MSHelpServices.HxRegTitlePropId.enum_HxRegTitleProp_AttrIndexFile));

                        fFoundHelpEntry = true;
                        break;
                    }
                }

                if (!fFoundHelpEntry)
                {
                    LogError("GetRegisteredHelpFiles",
                        LoadString("ID_HELPFILES_NOT_FOUND", HelpEntry, LanguageSpecificHelpCollection),
                        true);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // An exception leaves fFoundHelpEntry false, so the method returns false while the
                // output paths may be partly filled.
                LogException("GetRegisteredHelpFiles", ex);
            }

            return fFoundHelpEntry;
        }

        static private bool RegisterHelp(
            string  BaseHelpCollection,
            string  HelpEntry,
            string  hxsTitleFile,
            string  hxiIndexFile,
            string  hxqQueryFile,
            string  hxrAttrFile,
            int     locale
            )
        {
            bool                        fSucceeded = false;
            string                      LanguageSpecificHelpCollection = null;
            MSHelpServices.IHxRegisterSession
                                        hxRegSession = null;
            MSHelpServices.IHxRegister  hxRegister = null;
            bool                        fTransactionStarted = false;

            LanguageSpecificHelpCollection = BaseHelpCollection + "." + locale.ToString();

            // Verify input parameters
            if ((BaseHelpCollection == null) || (BaseHelpCollection.Length == 0))
            {
                LogError("RegisterHelp",
                    LoadString("ID_PARAM_IS_NULL", "BaseHelpCollection"), false);
                return false;
            }
            if (locale <= 0)
            {
                LogError("RegisterHelp",
                    LoadString("ID_INVALID_LOCALE",
                        @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\VisualStudio\7.1\JavaLanguageConversionAssistant2.0",
                        KEY_VALUE_MSDN_HELP_LOCALE),
                    false);
                return false;
            }
            if ((HelpEntry == null) || (HelpEntry.Length == 0))
            {
                LogError("RegisterHelp",
                    LoadString("ID_PARAM_IS_NULL", "HelpFile"), false);
                return false;                
            }

            if ((hxsTitleFile == null) || (hxsTitleFile.Length == 0))
            {
                LogError("RegisterHelp",
                    LoadString("ID_PARAM_IS_NULL", "hxsTitleFile"), false);
                return false;          
            }
            // The extension is compared ignoring case. For example, "DV_JLCA.HXS" passes and
            // "dv_jlca.hxi" fails.
            if (Path.GetExtension(hxsTitleFile).ToLower(CultureInfo.InvariantCulture) != ".hxs")
            {
                LogError("RegisterHelp",
                    LoadString("ID_PARAM_HAS_UNEXPECTED_EXTENSION", "hxsTitleFile",
                    Path.GetExtension(hxsTitleFile).ToLower(CultureInfo.InvariantCulture)),
                    true);
                return false;          
            }

            if (!File.Exists(hxsTitleFile))
            {
                LogError("RegisterHelp",
                    LoadString("ID_FILE_DOESNOT_EXIST", hxsTitleFile),
                    true);
                return false;
            }

            if ((hxiIndexFile == null) || (hxiIndexFile.Length == 0))
            {
                LogError("RegisterHelp",
                    LoadString("ID_PARAM_IS_NULL", "hxiIndexFile"), false);
                return false;
            }
            if (Path.GetExtension(hxiIndexFile).ToLower(CultureInfo.InvariantCulture) != ".hxi")
            {
                LogError("RegisterHelp",
                    LoadString("ID_PARAM_HAS_UNEXPECTED_EXTENSION", "hxiIndexFile",
                    Path.GetExtension(hxiIndexFile).ToLower(CultureInfo.InvariantCulture)),
                    true);
                return false;          
            }

            if (!File.Exists(hxiIndexFile))
            {
                LogError("RegisterHelp",
                    LoadString("ID_FILE_DOESNOT_EXIST", hxiIndexFile),
                    true);
                return false;
            }

            // The optional query and attribute files are passed on as empty strings rather than
            // null. A non-empty value must have the expected extension and must exist.
            if (hxqQueryFile == null)
            {
                hxqQueryFile = "";
            }
            else
            {
                if (hxqQueryFile.Length > 0)
                {
                    if (Path.GetExtension(hxqQueryFile).ToLower(CultureInfo.InvariantCulture) != ".hxq")
                    {
                        LogError("RegisterHelp",
                            LoadString("ID_PARAM_HAS_UNEXPECTED_EXTENSION", "hxqQueryFile",
                            Path.GetExtension(hxqQueryFile).ToLower(CultureInfo.InvariantCulture)),
                            true);
                        return false;          
                    }
                    if (!File.Exists(hxqQueryFile))
                    {
                        LogError("RegisterHelp",
                            LoadString("ID_FILE_DOESNOT_EXIST", hxqQueryFile),
                            true);
                        return false;
                    }
                }
            }

            if (hxrAttrFile == null)
            {
                hxrAttrFile = "";
            }
            else
            {
                if (hxrAttrFile.Length > 0)
                {
                    if (Path.GetExtension(hxrAttrFile).ToLower(CultureInfo.InvariantCulture) != ".hxr")
                    {
                        LogError("RegisterHelp",
                            LoadString("ID_PARAM_HAS_UNEXPECTED_EXTENSION", "hxrAttrFile",
                            Path.GetExtension(hxrAttrFile).ToLower(CultureInfo.InvariantCulture)),
                            true);
                        return false;          
                    }
                    if (!File.Exists(hxrAttrFile))
                    {
                        LogError("RegisterHelp",
                            LoadString("ID_FILE_DOESNOT_EXIST", hxrAttrFile),
                            true);
                        return false;
                    }
                }
            }

            if (!File.Exists(hxsTitleFile))
            {
                LogError("RegisterHelp",
                    LoadString("ID_FILE_DOESNOT_EXIST", hxsTitleFile),
                    true);
                return false;
            }

            // Register the JLCA2.0 Help File
            try
            {
                hxRegSession = new MSHelpServices.HxRegisterSession();
                if (hxRegSession == null)
                {
                    LogError("RegisterHelp",
                        LoadString("ID_VAR_IS_NULL", "IHxRegSession"),
                        true);
                    return false;
                }

                // Begin transaction
                hxRegSession.CreateTransaction("");
                fTransactionStarted = true;

                hxRegister = (MSHelpServices.IHxRegister)(hxRegSession.GetRegistrationObject(
                    MSHelpServices.HxRegisterSession_InterfaceType.HxRegisterSession_IHxRegister));
                if (hxRegister == null)
                {
                    // Returning here leaves fTransactionStarted true, so the finally block still
                    // reverts the open transaction.
                    return false;
                }

                // Register the help file!
                hxRegister.RegisterHelpFileSet(
                    LanguageSpecificHelpCollection,
                    HelpEntry,
                    locale,
                    hxsTitleFile,
                    hxiIndexFile,
                    hxqQueryFile,
                    hxrAttrFile,
                    0, 0, 0, 0);
                // End transaction
                hxRegSession.CommitTransaction();
                // The flag is cleared only after a successful commit. That keeps the finally block
                // from reverting work that has already been committed.
                fTransactionStarted = false;
                fSucceeded = true;
            }
            catch (System.Exception ex)
            {
                LogException("RegisterHelp", ex);
            }
            finally
            {
                // This runs on an exception and on the early return above. In either case the
                // collection is left as it was before the call.
                if (fTransactionStarted && (hxRegSession != null))
                {
                    hxRegSession.RevertTransaction();
                    fTransactionStarted = false;
                }
            }

            return fSucceeded;
        }

        static private string LoadString(string id)
        {
            string str = "";
            try
            {
                // The resource manager is created on first use and shared by every later lookup.
                if (resManager == null)
                {
                    // Resources are found through this type's full name, so renaming the namespace
                    // or class breaks every message.
                    resManager = new ResourceManager(Type.GetType("JLCA20HelpRegistration.RegisterJLCA20Help"));
                }

                str = resManager.GetString(id);
                // A missing resource returns an empty string and writes a log entry. Because
                // LogError calls LoadString again, a missing "ID_ERROR" makes that log line start
                // with an empty prefix.
                if (str == null || str.Length == 0)
                {
                    LogError("LoadString", "Failed to load resource string for id = " + id, true);
                }
            }
            catch (System.Exception e)
            {
                LogException("LoadString", e);
            }
            return str;
        }

        static private string LoadString(string id, params object [] args)
        {
            string      str = "";
            try
            {
                str = LoadString(id);
                // Formatting is skipped for an empty template. For a non-empty one, a malformed
                // template throws, the exception is logged, and the unformatted text is returned.
                if ((str != null) && (str.Length > 0))
                {
                    str = String.Format(str, args);
                }
            }
            catch(System.Exception e)
            {
                LogException("LoadString (w/ multiple args)", e);
            }
            return str;
        }

        /// <summary>
        /// GetLocale()
        /// Returns the locale id of the user-selected
        /// version of MSDN to register for the JLCA help.
        /// Example: 1033 (English-US)
        /// Default value if no locale could be determined:
        /// 1033 (English-US)
        /// </summary>
        static private int GetLocale(IDictionary SavedState)
        {
            RegistryKey                 key = null;
            IDictionaryEnumerator       enumSavedState = null;

            // The locale is worked out once per process and cached in s_Locale, where -1 means not
            // yet known. Later calls, including the uninstall or rollback that follows
            // AfterInstall, reuse it. They also copy it into their own saved state, so the value
            // persists with the installer state.
            if (s_Locale >= 0)
            {
                if (!SavedState.Contains(DICT_VALUE_MSDN_HELP_LOCALE))
                {
                    SavedState.Add(DICT_VALUE_MSDN_HELP_LOCALE, s_Locale);
                }
                return s_Locale;
            }

            try
            {
                // A locale already in the saved state wins over the registry. This makes an
                // uninstall or rollback use the same locale that the install used, even if the
                // current user's registry value has since changed or is gone.
                if ((SavedState != null)
                    && (SavedState.Contains(DICT_VALUE_MSDN_HELP_LOCALE)))
                {
                    // If we added the value to the saved state in this session already,
                    // then use it rather than read it from the registry (which will fail)
                    enumSavedState = SavedState.GetEnumerator();
                    // The enumerator must be positioned with MoveNext before Key can be read. The
                    // loop then walks forward until it reaches the entry whose name matches,
                    // ignoring case.
                    enumSavedState.Reset();
                    enumSavedState.MoveNext();
                    while (enumSavedState.Key.ToString().ToLower(CultureInfo.InvariantCulture)
                        != DICT_VALUE_MSDN_HELP_LOCALE.ToLower(CultureInfo.InvariantCulture))
                    {
                        enumSavedState.MoveNext();
                    }
                    // If we found the key, then we can retrieve the MSDN locale value:
                    if (enumSavedState.Key.ToString().ToLower(CultureInfo.InvariantCulture)
                        == DICT_VALUE_MSDN_HELP_LOCALE.ToLower(CultureInfo.InvariantCulture))
                    {
                        s_Locale = (int)enumSavedState.Value;
                    }
                    else
                    {
                        s_Locale = 1033;
                        LogError("GetLocale", LoadString("ID_DICT_KEY_NOT_FOUND", DICT_VALUE_MSDN_HELP_LOCALE), false);    
                    }
                }
                else
                {
                    // The locale comes from HKEY_CURRENT_USER as a string and is parsed. A missing
                    // value or non-numeric text makes Int32.Parse throw. The catch below replaces
                    // the unset value with 1033 before it logs, as the log folder is named after
                    // the locale.
                    key = Registry.CurrentUser.OpenSubKey(KEY_JLCA20, false);

                    if (key != null)
                    {
                        s_Locale = Int32.Parse((string) key.GetValue(KEY_VALUE_MSDN_HELP_LOCALE));
                        key.Close();
                        if (SavedState != null)
                        {
                            // The locale is stored in the saved state so that a later uninstall or
                            // rollback reads it back from there instead of from the registry.
                            SavedState.Add(DICT_VALUE_MSDN_HELP_LOCALE, s_Locale);
                        }
                    }
                    else
                    {
                        // The key could not be opened - something bad happened and no value can be returned.
                        // Return the default value
                        s_Locale = 1033;
                        LogError("GetLocale", LoadString("ID_OPENKEY_FAILED", KEY_JLCA20), true);
                    }
                }
            }
            catch(System.Exception e)
            {
                if (s_Locale <= 0)
                {
                    s_Locale = 1033;
                }
                LogException("GetLocale", e);
            }

            finally
            {
                // This covers the initial -1, a zero or negative value from the registry, and a
                // parse failure. The result is always a positive locale, with 1033 as the
                // fallback.
                if (s_Locale <= 0)
                {
                    // No valid locale could be determined - use the default.
                    s_Locale = 1033;
                }
                // The key is closed again here, as Parse can throw before the first Close.
                if (key != null)
                {
                    key.Close();
                    key = null;
                }
            }

            return s_Locale;
        }

        static private string GetVS2003RootDirectory()
        {
            RegistryKey         key = null;
            string              str = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(
                    KEY_VS_INSTALL_LOCATION, false);
                // ProductDir under HKEY_LOCAL_MACHINE is the base of every path here. When it is
                // missing, all directory helpers return null.
                if (key != null)
                {
                    // The ProductDir value represents the installation location of VS.NET
                    str = (string) key.GetValue(KEY_VALUE_PRODUCT_DIR);
                    key.Close();

                    // A missing ProductDir value is null here. GetFullPath then throws, the
                    // exception is caught and logged, and the method returns null.
                    str = Path.GetFullPath(str);
                }
                else
                {
                    LogError("GetVS2003RootDirectory", LoadString("ID_OPENKEY_FAILED", KEY_VS_INSTALL_LOCATION), true);
                }
            }
            catch(System.Exception ex)
            {
               LogException("GetVS2003RootDirectory", ex);
            }
            finally
            {
                // The key is closed again on every path, including when GetValue throws before the
                // first Close.
                if (key != null)
                {
                    key.Close();
                    key = null;
                }
            }
            return str;
        }

        static private string GetJLCA20Directory()
        {
            string      VS2003RootDirectory = null;
            string      JLCA20Directory = null;

            VS2003RootDirectory = GetVS2003RootDirectory();
            // A null or empty root is logged and turned into a null result. Callers that combine
            // paths with it then throw, and those exceptions are caught.
            if ((VS2003RootDirectory != null) && (VS2003RootDirectory.Length > 0))
            {
                JLCA20Directory = Path.Combine(VS2003RootDirectory, VSNET_2003_JLCA20_DIR);
            }
            else
            {
                LogError("GetJLCA20Directory", LoadString("ID_VAR_IS_NULL", "VS2003RootDirectory"), true);
            }

            return JLCA20Directory;
        }

        static private string GetJLCA20DocumentationDirectory()
        {
            string      JLCA20Directory = null;
            string      JLCA20DocDirectory = null;

            JLCA20Directory = GetJLCA20Directory();
            if ((JLCA20Directory != null) && (JLCA20Directory.Length > 0))
            {
                JLCA20DocDirectory = Path.Combine(JLCA20Directory, VSNET_2003_JLCA20_DOC_DIR);
                // The documentation folder is per locale too. For example, with locale 1033 it is
                // <ProductDir>\JavaLanguageConversionAssistant\Documentation\1033, and the .hxs
                // and .hxi files are taken from it.
                JLCA20DocDirectory = Path.Combine(JLCA20DocDirectory, s_Locale.ToString());
            }
            else
            {
                LogError("GetJLCA20DocumentationDirectory", LoadString("ID_VAR_IS_NULL", "JLCA20Directory"), true);
            }

            return JLCA20DocDirectory;
        }

        static private string GetJLCA20SetupDirectory()
        {
            string      JLCA20Directory = null;
            string      JLCA20SetupDirectory = null;

            JLCA20Directory = GetJLCA20Directory();
            // Unlike the documentation variant, this logs nothing on failure. WriteToErrorLog
            // depends on this method, so logging here could call back into it.
            if ((JLCA20Directory != null) && (JLCA20Directory.Length > 0))
            {
                JLCA20SetupDirectory = Path.Combine(JLCA20Directory, VSNET_2003_JLCA20_SETUP_DIR);
                // The setup folder is per locale. For example, with locale 1033 it is
                // <ProductDir>\JavaLanguageConversionAssistant\Setup\1033. The settings files and
                // the error log both live here.
                JLCA20SetupDirectory = Path.Combine(JLCA20SetupDirectory, s_Locale.ToString());
            }

            return JLCA20SetupDirectory;
        }

        static private void LogError(string Location, string Message, bool fWriteToLog)
        {
            // We only write strings to the log which are fatal errors instead of informational messages.
            if (fWriteToLog)
            {
                WriteToErrorLog(LoadString("ID_ERROR") + ": " + Message);
            }
        }

        static private void LogException(string Location, System.Exception ex)
        {
            // Exceptions are always written, whatever the caller passed to LogError.
            WriteToErrorLog(LoadString("ID_ERROR") + ": " + LoadString("ID_UNEXPECTED_EXCEPTION") + ": " + ex.Message);
        }

        // Note [ConditionalAttribute("DEBUG")] means that this method will only get called
        // if the program was built in debug mode!
        [Conditional("DEBUG")]
        static private void Trace(string Location, string Message)
        {
        }

        static private void WriteToErrorLog(string Message)
        {
            string      LogPathAndFile = null;
            bool        fFileExists = false;
            DateTime    Now;
            StreamWriter   fileWriter = null;

            try
            {
                // The log folder is fixed by the first write and reused for the rest of the
                // process.
                if ((s_LogPath == null) || (s_LogPath.Length == 0))
                {
                    s_LogPath = GetJLCA20SetupDirectory();
                }
                LogPathAndFile = Path.Combine(s_LogPath, ERROR_LOG);
                Now = DateTime.Now;
                fFileExists = File.Exists(LogPathAndFile);
                // AppendText creates the file if needed. The title line is written only when the
                // file did not exist before this call.
                fileWriter = File.AppendText(LogPathAndFile);
                if (!fFileExists)
                {
                    // The error log file isn't there yet - add a title to the file
                    fileWriter.WriteLine(LoadString("ID_ERRLOG_TITLE") + " -- " + LogPathAndFile);
                    fileWriter.WriteLine();
                }
                // Each entry is one line: short date, short time and the message, separated by
                // tabs.
                fileWriter.WriteLine(
                    Now.ToShortDateString()
                    + "\t"
                    + Now.ToShortTimeString()
                    + "\t"
                    + Message
                    );
                fileWriter.Flush();
                fileWriter.Close();
            }
            catch (System.Exception)
            {
                // Do nothing
            }
        }

        private void Shell(string ShellEXE, string CommandLineOptions)
        {
            ProcessStartInfo    info = null;

            info = new ProcessStartInfo();
            // File.Exists checks the given path exactly as passed. A bare file name is looked for
            // relative to the current directory.
            if (File.Exists(ShellEXE))
            {
                if (CommandLineOptions != "")
                {
                    info.Arguments = CommandLineOptions;
                }
                else
                {
                    info.Arguments = "";
                }

                info.CreateNoWindow = false;
                info.FileName = ShellEXE;
                // Shell execute starts the program the same way Explorer would. ErrorDialog being
                // false means no system dialog appears if the start fails.
                info.UseShellExecute = true;
                info.ErrorDialog = false;
                info.RedirectStandardOutput = false;
                info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;

                // Process.Start can return null when no new process is started, and that case is
                // logged.
                Process p = Process.Start(info);
                if (p == null)
                {
                    LogError("Shell", LoadString("ID_APPLICATION_NOT_STARTED", ShellEXE), true);
                }
            }
            else
            {
                LogError("Shell", LoadString("ID_APPLICATION_NOT_FOUND", ShellEXE), true);
            }
        }

        /// <summary>
        /// NOTE: On Locale.
        /// We have only one locale as JLCA20HelpRegistration.msi. However,
        /// the same MSI installed on different machines can be installed 
        /// into different Locale folders.
        /// i.e. If there is English Locale 1033 on the first machine, JLCA20
        /// will be installed in the folder 1033. When we're trying to install
        /// JLCA20HelpRegistration.msi on 2nd machine, the installer needs to 
        /// predict how the JLCA20 was installed in the 1st machine and check
        /// the same Locale folder under JLCA20 on the 2nd machine.
        /// We don't allow to install if there is no matched folder under JLCA20 
        /// on the 2nd machine.
        /// The locale used to register JLCA20 MSDN contents needs to be available
        /// in both MSDN and JLCA20.
        /// MSDN:
        ///     NetFX-based MSDN combined with VS.NET has locales
        ///         0C09, 0407, 040C, 0411, and 0804
        ///     NetFX + VS 6.0 Italian MSDN has locale
        ///         0410
        ///     NetFX + VS 6.0 French MSDN has locale
        ///         0C0C
        ///     NetFX + VS 6.0 Brazilian Portuguese MSDN has locale
        ///         0416
        ///     NetFX + VS 6.0 Simplified Chinese MSDN has locale
        ///         0804
        ///     Others.
        ///         0407, 0409
        /// JLCA20:
        ///     0407, 0409, 040C, 0410, 0411, 0416, 0804, 0C09, 0C0C
        /// </summary>
        static private bool IsMSDNInstalled(string BaseHelpCollection)
        {
            string          LanguageSpecificHelpCollection = null;

            // This builds the same base-plus-locale name used for registration, so the check
            // matches the collection that will actually be registered.
            LanguageSpecificHelpCollection = BaseHelpCollection + "." + s_Locale.ToString();

            IHxRegistryWalker hxRegistry;
            IHxRegNamespaceList hxRegNamespaceList;
            IHxRegNamespace hxRegNamespace;
            int i = 0;

            try
            {
                hxRegistry = new HxRegistryWalker();
                hxRegNamespaceList = hxRegistry.get_RegisteredNamespaceList("");

                // Help 2.0 collections are indexed from 1 up to and including Count.
                for (i = 1; i <= hxRegNamespaceList.Count; i++)
                {
                    hxRegNamespace = hxRegNamespaceList.ItemAt(i);
                    if (hxRegNamespace.Name.ToLower(CultureInfo.InvariantCulture) ==
                        LanguageSpecificHelpCollection.ToLower(CultureInfo.InvariantCulture))
                    {
                        // Found it.
                        return true;
                    }
                    else
                    {
                        hxRegNamespace = null;
                    }
                }
            }
            catch(System.Exception e)
            {
                // 0x80070002 is the Win32 file-not-found code wrapped as an HRESULT. It is treated
                // as "no collections registered" and returns false without writing to the log. Any
                // other failure is logged and also returns false.
                if (((uint) e.GetBaseException().HResult) == 0x80070002)
                {
                    // This is not an error - this is expected to happen
                    // if there are no collections registered for this user.
                }
                else
                {
                    LogException("IsMSDNInstalled", e);
                }
            }
            return false;
        }

        /// <summary>
        /// This checks for the per-locale form of the FEB base collection.
        /// </summary>
        static private bool Is2003FEBMSDNInstalled()
        {
            return IsMSDNInstalled(BASE_HELP_COLLECTION_2003FEB);
        }

        /// <summary>
        /// This checks for the per-locale form of the APR base collection.
        /// </summary>
        static private bool Is2003APRMSDNInstalled()
        {
            return IsMSDNInstalled(BASE_HELP_COLLECTION_2003APR);
        }

        static private bool IsUninstallFilePresent(string SettingsFile)
        {
            string      SetupDirectory;

            SetupDirectory = GetJLCA20SetupDirectory();
            // The result depends on the locale already cached in s_Locale, because the setup
            // directory path includes it.
            SettingsFile = Path.Combine(SetupDirectory, SettingsFile);
            SettingsFile = Path.GetFullPath(SettingsFile);
            return File.Exists(SettingsFile);
        }

        static private bool Is2003FEBMSDNUninstallFilePresent()
        {
            return IsUninstallFilePresent(SETTINGS_FILE_2003FEB);
        }

        static private bool Is2003APRMSDNUninstallFilePresent()
        {
            return IsUninstallFilePresent(SETTINGS_FILE_2003APR);
        }
    }
}

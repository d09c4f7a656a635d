/*
 * A command-line helper that registers or unregisters an add-on for installed host application
 * versions and never displays its form. Main turns the arguments into the form's public fields,
 * checks that the install folder combined with the add-on file name forms an absolute path, and
 * then runs install or uninstall. Install reads version entries from OGRegistryManager and
 * registers those matching the requested version number and language. The registry work itself is
 * done by OGRegistryManager, whose static OGInstallDirectory is set from the -installdir argument
 * before any registration call.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace OGImportAPXInstallUtility
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public string ownFileName;
		public string installDir;
		/// <summary>
		/// Stays None unless -i or -u is given; with None, Main exits without registering or
		/// unregistering anything.
		/// </summary>
		public OperationMode opMode;		
		public int ACVersion;
		public Language InstallLanguage;
			
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ownFileName = "";
			installDir = "";
			this.opMode = OperationMode.None;
			// Default version, used when -version is missing or fails to parse.
			this.ACVersion = 13;
			this.InstallLanguage = Language.International;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			// 
			// MainForm
			// 
			this.Size = new System.Drawing.Size(300, 300);
			this.Text = "MainForm";

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			MainForm mainForm = new MainForm();
			if(Environment.GetCommandLineArgs().Length > 0)
			{
				// Element 0 of GetCommandLineArgs is the program itself, so option parsing starts
				// at index 1.
				mainForm.ownFileName = Environment.GetCommandLineArgs()[0];
				for(int i=1; i<Environment.GetCommandLineArgs().Length; i++)
				{
					// Options are matched case-insensitively, but their values keep the case they
					// were typed in.
					if(Environment.GetCommandLineArgs()[i].ToLower().StartsWith("-installdir="))
					{
						string ownAddonDir = Environment.GetCommandLineArgs()[i].Remove(0, "-installdir=".Length);
						mainForm.installDir = ownAddonDir;
						// Shared with OGRegistryManager, which works from this folder when
						// registering.
						OGRegistryManager.OGInstallDirectory = ownAddonDir;
					} // if(Environment.GetCommandLineArgs()[i] == "-installdir=")
		
					// If both -i and -u are given, the later one wins because each assignment
					// overwrites the mode.
					if(Environment.GetCommandLineArgs()[i].ToLower() == "-i")
					{
						mainForm.opMode = OperationMode.Install;
					}

					if(Environment.GetCommandLineArgs()[i].ToLower() == "-u")
					{
						mainForm.opMode = OperationMode.Unisntall;
					}

					if(Environment.GetCommandLineArgs()[i].ToLower().StartsWith("-version="))
					{
						try
						{
						mainForm.ACVersion = Int32.Parse(Environment.GetCommandLineArgs()[i].Remove(0, "-version=".Length));
						}
						catch
						{
						// A bad number only shows a message; ACVersion keeps its previous value
						// and parsing goes on.
						MessageBox.Show(string.Format("Wrong version number: ({0})", Environment.GetCommandLineArgs()[i].Remove(0, "-version=".Length)), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}

					if(Environment.GetCommandLineArgs()[i].ToLower().StartsWith("-lang="))
					{
						string packageLanguage = Environment.GetCommandLineArgs()[i].Remove(0, "-lang=".Length);
						// An unknown code leaves the language at its previous value, International
						// by default.
						switch(packageLanguage.ToUpper())
						{
							case "INT" :
								mainForm.InstallLanguage = Language.International; break;
							case "HUN" :
								mainForm.InstallLanguage = Language.Hungarian; break;
							case "GER" :
								mainForm.InstallLanguage = Language.German; break;
						}
					}

					// Help is shown each time the switch appears, and processing still continues
					// afterwards.
					if(Environment.GetCommandLineArgs()[i].ToLower() == "?" || Environment.GetCommandLineArgs()[i].ToLower() == "-?" || Environment.GetCommandLineArgs()[i].ToLower() == "/?") 
					{
						mainForm.ShowHelp();
					}
				}
			} // if(Environment.GetCommandLineArgs().Length > 0)
			
			try
			{
				string ownPath = Path.Combine(mainForm.installDir, OGConstans.OGAddonFileName);
				// The Uri constructor throws for a relative path, so an empty or relative install
				// folder ends the program here.
				Uri test = new Uri(ownPath);
			}
			catch
			{
				// Without a usable install folder there is nothing to install or uninstall.
				if(mainForm.opMode != OperationMode.None)
					MessageBox.Show(string.Format("Wrong install directory: ({0})", mainForm.installDir), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			switch(mainForm.opMode)
			{			
				case OperationMode.Install:
					mainForm.InstallOGImportAPX();
					break;
				case OperationMode.Unisntall:
					mainForm.UninstallOGImportAPX();
					break;
			} // switch(mainForm.opMode)
		}

		public void InstallOGImportAPX()
		{
			bool oneRegistered = false;
			string[] ACVersions = OGRegistryManager.GetInstalledArchiCADVersions();
			// The leading space makes the search look for " 13" within each entry rather than a
			// bare "13".
			string _ACVersion =	" " + ACVersion.ToString();
			if(ACVersions != null)
			{
				for(int i=0; i<ACVersions.Length; i++)
				{
					// Every entry containing the version is tested against the language, so
					// several entries can be registered in one run. For example, with version 13
					// and Hungarian, an entry containing both " 13" and " HUN" is registered.
					if(ACVersions[i].IndexOf(_ACVersion) >= 0)
					{
						// Ezt a verziot erdemes
						switch(InstallLanguage)
						{
							case Language.International :
								// International accepts any of three codes, so one run may
								// register several English-language entries.
								if(ACVersions[i].IndexOf(" INT") >= 0 || ACVersions[i].IndexOf(" USA") >= 0 || ACVersions[i].IndexOf(" ENU") >= 0)
								{
									OGRegistryManager.RegisterOGAddon(ACVersions[i]);
									oneRegistered = true;
								}
								break;
							case Language.Hungarian :
								if(ACVersions[i].IndexOf(" HUN") >= 0)
								{
									OGRegistryManager.RegisterOGAddon(ACVersions[i]);
									oneRegistered = true;
								}
								break;
							case Language.German :
								if(ACVersions[i].IndexOf(" GER") >= 0)
								{
									OGRegistryManager.RegisterOGAddon(ACVersions[i]);
									oneRegistered = true;
								}
								break;
						} // switch(InstallLanguage)
					}
				} // for(int i=0; i<ACVersions.Length; i++)

				// If no entry matched the language, only the first entry containing the version is
				// registered, whatever its language.
				if(!oneRegistered)
				{
					for(int i=0; i<ACVersions.Length; i++)
					{
						if(ACVersions[i].IndexOf(_ACVersion) >= 0)
						{
							OGRegistryManager.RegisterOGAddon(ACVersions[i]);
							break;
						}
					} // for(int i=0; i<ACVersions.Length; i++)
				}
			} // if(ACVersions != null)
		}

		public void UninstallOGImportAPX()
		{		
			// Takes no version or language, so the uninstall switch ignores -version and -lang.
			OGRegistryManager.UnregisterOGAddon();
		}

		public void ShowHelp()
		{
			// Builds the usage text that is shown in a message box for the ?, -? and /? switches.
			string helpString = "selbevik.exe {-i|-u} -installdir=\"Path\" [-version=\"vesrionNumber\"] [-lang=\"LanguageCode\"]\r\n\n";
			helpString += "-i\t\tInstall Orthograph Add-on to the ArchiCAD\r\n";
			helpString += "-u\t\tUninstall Orthograph Add-on from the ArchiCAD\r\n";
			helpString += "-installdir=\tPath: the full path of the folder containing OrthoGraph ArchiCAD Import Add-on.\r\n";
			helpString += "-version=\t\tvesrionNumber: The version number of the ArchiCAD to install the add-on beneath.\r\n";
			helpString += "-lang=\t\tLanguageCode: The language code for the OrthoGraph add-on (and for the ArchiCAD aswell).\r\n";
			helpString += "\t\t\tINT: for English\r\n";
			helpString += "\t\t\tHUN: for Hungarian\r\n";
			helpString += "\t\t\tGER: for German\r\n";
			MessageBox.Show(helpString, "Help", MessageBoxButtons.OK, MessageBoxIcon.Question);
		}
	}	
}

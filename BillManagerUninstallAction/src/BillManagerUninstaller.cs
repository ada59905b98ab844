using System;
using System.IO;
using System.Collections;
using System.Configuration.Install;
using System.Windows.Forms;
using System.ComponentModel;

namespace BillManagerUninstallAction
{
	/// <summary>
	/// Custom uninstall action that optionally removes the user's data folder.
	/// </summary>
	[RunInstaller(true)]
	public class BillManagerUninstaller : System.Configuration.Install.Installer
	{
		private const string AppName = "BillsManager";

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		public BillManagerUninstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		private void Erase()
		{
			// Documents folder of the user running the uninstaller.
			string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string myFolder = personalFolder + "\\" + AppName;
			// Recursive delete removes all contents; a missing folder is skipped, not an error.
			if(Directory.Exists(myFolder))
				Directory.Delete(myFolder, true);
		}

		public override void Uninstall(IDictionary stateSaver)
		{
			// Base uninstall runs first; if it throws, the user is never asked about their data.
			base.Uninstall(stateSaver);
			// No rethrow: a failed delete is shown but uninstall still completes.
			try
			{
				if(MessageBox.Show("Would you like to delete all the associated user's data?", "Delete", 
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					Erase();
			}
			catch(Exception exc)
			{
				MessageBox.Show("An error occured during personal data delete. Please delete it manually:" + exc.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;


namespace VmmsInstaller
{
    public class PlaceholderClass
    {
    }

    

    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        private System.ComponentModel.IContainer components;

        public Installer1()
        {
            InitializeComponent();

        }
        #region Install
        public override void Install(IDictionary stateSaver)
        {

            try
            {
                string Target = Context.Parameters["target"];
                string appdata = Context.Parameters["appdata"];
                try
                {
                    if (appdata.StartsWith(@"\") && Path.IsPathRooted(appdata) && (Path.GetPathRoot(appdata) == @"\"))
                    {
                        appdata = @"\" + appdata;

                    }
                    

                }
                catch
                {

                }
                
                stateSaver.Add("ProgramFiles", Target);
                stateSaver.Add("ProgramData", appdata);
            }
            catch (Exception ex)
            {
                throw new InstallException(ex.Message);
            }
            finally
            {
                base.Install(stateSaver);
            }
        }
        #endregion

        #region Commit
        public override void Commit(IDictionary savedState)
        {

            try
            {

                string FolderPath = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite");
              
                if (Directory.Exists(FolderPath))
                {
                    AddDirectorySecurity(FolderPath);
                }


            }
            catch (Exception ex)
            {
                throw new InstallException(ex.Message);
            }
            finally
            {
                base.Commit(savedState);
            }
        }
        #endregion

        #region Rollback
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
        #endregion

        #region Uninstall
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }
        #endregion

        #region AddDirectorySecurity

        public void AddDirectorySecurity(string folderPath)
        {
            try
            {
                
                DirectoryInfo dInfo = new DirectoryInfo(folderPath);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();

                FileSystemAccessRule fsRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                dSecurity.AddAccessRule(fsRule);
                dInfo.SetAccessControl(dSecurity);
            }

            catch (Exception ex1)
            {
                System.Windows.Forms.MessageBox.Show(ex1.Message);
            }

        }
        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region InitializeComponent

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }

}

/*
 * Runs as an installer custom action after the install has committed. It first makes sure the
 * shared folder CommonValue.ALLUSER_PROFILE_FOLDER and its image subfolder exist. When running as
 * an administrator, it also gives the built-in Users group modify rights on what is created inside
 * that folder. It then copies the settings file from the program folder into the shared folder.
 * The folder step runs first because the copy step gives up when the shared folder is missing.
 */
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.Log;
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace OBSCURAS.Install
{
    [System.ComponentModel.RunInstaller(true)]
    public class CustomAction : Installer
    {
        /// <summary>
        /// base.Commit runs before the custom work. Errors are shown in a message box and not
        /// rethrown, so they do not leave Commit.
        /// </summary>
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);

            try
            {
                this.CreateGaltenexFolder();
                this.MoveJsonFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message ?? ""); 
            }
        }

        private void CreateGaltenexFolder()
        {
            string _directoryPath = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, CommonValue.IMAGE_SAVE_FOLDER);

            //フォルダ作成しアクセス権限を付与する
            try
            {
                
                if (!Directory.Exists(CommonValue.ALLUSER_PROFILE_FOLDER))
                {
                    Directory.CreateDirectory(CommonValue.ALLUSER_PROFILE_FOLDER);
                }
                if (!Directory.Exists(_directoryPath))
                {
                    Directory.CreateDirectory(_directoryPath);
                }

                // The access rule is added only when the process is in the Administrators role;
                // otherwise the folders keep whatever permissions they were created with.
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(CommonValue.ALLUSER_PROFILE_FOLDER);
                    SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
                    // With InheritOnly and both inherit flags, the rule does not apply to the
                    // shared folder itself, only to subfolders and files beneath it, including the
                    // image folder.
                    directorySecurity.AddAccessRule(new FileSystemAccessRule(
                        securityIdentifier
                        , FileSystemRights.Modify
                        , InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit
                        , PropagationFlags.InheritOnly
                        , AccessControlType.Allow));
                    directoryInfo.SetAccessControl(directorySecurity);
                }
            }
            catch (Exception ex)
            {
                // Folder or permission failures are only logged, so the copy step still runs
                // afterwards.
                Loggg.Debug(ex.Message);
            }
        }

        private void MoveJsonFile()
        {
            try
            {
                // Without the shared folder there is nowhere to copy to, so the step ends quietly.
                if (!Directory.Exists(CommonValue.ALLUSER_PROFILE_FOLDER)) return;

                string _srcFilePath = Path.Combine(CommonValue.PROGRAM_FILE_FOLDER , CommonValue.SETTINGFILE_NAME);
                string _destFilePath = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, CommonValue.SETTINGFILE_NAME);

                //files install
                if (File.Exists(_srcFilePath) && !File.Exists(_destFilePath))
                {
                    // The existence check means an existing settings file is never overwritten, so
                    // a reinstall keeps the current one.
                    File.Copy(_srcFilePath, _destFilePath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);//ログが使えないのでメッセージ
            }
        }

    }
}

using System;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.ServiceProcess;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Generic;
using IXVEVO.Utility;
using System.Xml;


namespace BrivoRix
{
    public partial class ObtaDorUI : System.Windows.Forms.Form
    {
        #region Configuration Items
        /// <summary>
        /// Set only on the HPE5SV path when the repeated stop returns 1060 or 1603. It adds a stop
        /// and start after the next successful install and is cleared there.
        /// </summary>
        private bool careful = false;
        private bool instructOK = false;
        private bool mustStopProcess = false;
        private bool serviceStopped = false;
        /// <summary>
        /// Starts true so the window cannot be closed mid-update. Each path that ends the flow
        /// clears it.
        /// </summary>
        private bool preventClose = true;
        private int exitCode = 0;
        private string currentVersion;
        private string updateVersion;
        private string startServices = string.Empty;
        private string stopServices = string.Empty;
        #endregion

        #region Failure Type Enum
        public enum FailureType
        {
            Uninstall,
            Install,
            Registry,
            ServiceStop,
            ServiceStart,
            Copy
        }
        #endregion

        #region Constructor
        public ObtaDorUI()
        {
            InitializeComponent();
            this.FormClosing += new FormClosingEventHandler(ObtaDorUI_FormClosing);
            // The version check runs in the constructor, so the first screen already shows whether
            // an update will be offered.
            InitControls();
        }
        /// <summary>
        /// On success the first OK click starts the update. On failure instructOK is false and
        /// preventClose cleared, so both OK and the close box exit.
        /// </summary>
        public void InitControls()
        {
            if (CheckVersion())
            {
                version.Text = "Update Version: " + updateVersion;
                actionLabel.Text = "Welcome to the Update Process for the E5000.\nExit any E5000 Management or Configuration Programs before Starting.\nPlease do not reboot the server during the update process.\nDo not close any windows that pop up during the update process.\nPlease remember to apply this upgrade to both Servers.";
                componentLabel.Text = "Press the OK button to Start or the Cancel button to Exit";
                this.instructOK = true;
            }
            else
            {
                richTextBox1.Visible = true;
                version.Visible = false;
                button1.Visible = false;
                actionLabel.Text = "E5000 Update will not be attempted.";
                this.instructOK = false;
                this.preventClose = false;
            }
        }
        #endregion
        #region Control and Action Methods

        /// <summary>
        /// Returns "/x " plus the subkey name of the first entry whose DisplayName contains
        /// prodName. Returns null when none matches or the registry cannot be read. msiexec takes
        /// this only where the subkey name is a product code.
        /// </summary>
        public string GetUninstallString(string prodName)
        {
            LogManager.Log("GetUninstallString: " + prodName);
            try
            {
                using (RegistryKey regLocalMachine = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall"))
                foreach (string keyName in regLocalMachine.GetSubKeyNames())
                {
                    Console.WriteLine(keyName);
                    using (RegistryKey regKey = regLocalMachine.OpenSubKey(keyName))
                    if (regKey != null)
                    {
                        // Convert.ToString turns a missing DisplayName into an empty string, so
                        // entries without one never match.
                        string getDisplayName = Convert.ToString(regKey.GetValue("DisplayName"));
                        if (getDisplayName.Contains(prodName))
                        {
                            string args = "/x " + keyName;
                            LogManager.Log("Uninstall string is: " + args);
                            return args;
                        }
                    }
                }
                LogManager.Log("Uninstall string NOT Found for : " + prodName);
                return null;
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs quietly without restart and blocks until msiexec ends. Returns its exit code, -1 if
        /// it cannot be started, or -2 for null args.
        /// </summary>
        public int UninstallProduct(string args)
        {

            if (args != null)
            {
                string procStr = args + " /quiet /norestart";
                LogManager.Log("Uninstalling: " + procStr);

                try
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = "msiexec.exe";
                        proc.StartInfo.Arguments = procStr;

                        proc.Start();
                        proc.WaitForExit();
                        if (proc.ExitCode != 0)
                        {
                            LogManager.Log("Uninstall failed for: " + procStr + " with Exit Code: " + proc.ExitCode);
                            return proc.ExitCode;
                        }
                        else
                        {
                            LogManager.Log("Uninstall completed for: " + procStr + " with Exit Code: " + proc.ExitCode);
                            return proc.ExitCode;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log("UninstallProduct exception for " + procStr + ex.Message);
                    return -1;
                }
            }
            else
            {
                LogManager.Log("Uninstall args are null: ");
                return -2;
            }

        }
        /// <summary>
        /// Same return convention as UninstallProduct. args follows /i unquoted, so the package
        /// path must not contain spaces.
        /// </summary>
        public int InstallProduct(string args)
        {
            if (args != null)
            {
                string procStr = " /i " + args + " /quiet";
                try
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = "msiexec.exe";
                        proc.StartInfo.Arguments = procStr;

                        proc.Start();
                        proc.WaitForExit();
                        LogManager.Log("Finished installing: " + procStr + " with Exit Code: " + proc.ExitCode);
                        return proc.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex.Message);
                    return -1;
                }
            }
            else
            {
                LogManager.Log("Install args are null: ");
                return -2;
            }
        }
        public int CopyToFolder(string msiName, string msiCopyPath)
        {
            // Neither path is quoted, so both must be free of spaces. /y overwrites without
            // prompting and /q suppresses the file listing. Returns xcopy's exit code, or -1 if it
            // cannot be started.
            string procStr = " /q /y " + msiName + " " + msiCopyPath;
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = "xcopy.exe";
                    proc.StartInfo.Arguments = procStr;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;

                    proc.Start();
                    proc.WaitForExit();
                    LogManager.Log("Finished copying: " + procStr + " with Exit Code: " + proc.ExitCode);
                    return proc.ExitCode;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message);
                return -1;
            }
        }
        public int ServiceCommand(string serviceName, string serviceCommand, string disable)
        {
            // The name is quoted so it may contain spaces, and /y answers net's prompt to stop
            // dependent services too. For "Svc A" and "stop" this builds ` stop /y "Svc A"`.
            string procStr = " " + serviceCommand + " /y" + " \"" + serviceName + "\"";
            int retcode = 0;
            try
            {
                // disable is compared without regard to case and must not be null; a null ends in
                // the catch with -1. serviceCommand must match exactly in lower case. "true" with
                // "stop" disables and then stops. "true" with "auto" only sets automatic start and
                // returns without calling net. "delete" with "stop" stops and then deletes.
                // Anything else runs net with serviceCommand alone.
                if (disable.ToLower().Equals("true") && serviceCommand.Equals("stop"))
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = "sc.exe";
                        proc.StartInfo.Arguments = " config" + " " + "\"" + serviceName + "\"" + " start= disabled";
                        proc.StartInfo.UseShellExecute = false;
                        proc.StartInfo.CreateNoWindow = true;
                        proc.Start();
                        proc.WaitForExit();
                        LogManager.Log("Service disabled: " + serviceName + " executed with Exit Code: " + proc.ExitCode);
                        retcode = proc.ExitCode;
                    }
                }
                else if (disable.ToLower().Equals("true") && serviceCommand.Equals("auto"))
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = "sc.exe";
                        proc.StartInfo.Arguments = " config" + " " + "\"" + serviceName + "\"" + " start= auto";
                        proc.StartInfo.UseShellExecute = false;
                        proc.StartInfo.CreateNoWindow = true;
                        proc.Start();
                        proc.WaitForExit();
                        LogManager.Log("Service enabled - auto: " + serviceName + " executed with Exit Code: " + proc.ExitCode);
                        return proc.ExitCode;
                    }
                }
                using (Process proc1 = new Process())
                {
                    proc1.StartInfo.FileName = "net.exe";
                    proc1.StartInfo.Arguments = procStr;
                    proc1.StartInfo.UseShellExecute = false;
                    proc1.StartInfo.CreateNoWindow = true;
                    proc1.Start();
                    proc1.WaitForExit();
                    LogManager.Log("Service command: " + serviceCommand + " " + serviceName + " executed with Exit Code: " + proc1.ExitCode);
                    // After a successful disable, net exit code 2 on stop counts as success. A
                    // nonzero sc config result wins over the net result.
                    if (proc1.ExitCode == 2 && retcode == 0 && disable.ToLower().Equals("true") && serviceCommand.Equals("stop"))
                    {
                        return 0;
                    }
                    else if (retcode != 0)
                    {
                        return retcode;
                    }
                    if (disable.ToLower().Equals("delete") && serviceCommand.Equals("stop"))
                    {
                        using (Process proc = new Process())
                        {
                            proc.StartInfo.FileName = "sc.exe";
                            proc.StartInfo.Arguments = " delete" + " " + "\"" + serviceName + "\"";
                            proc.StartInfo.UseShellExecute = false;
                            proc.StartInfo.CreateNoWindow = true;
                            proc.Start();
                            proc.WaitForExit();
                            LogManager.Log("Service delete: " + serviceName + " executed with Exit Code: " + proc.ExitCode);
                            return proc.ExitCode;
                        }
                    }
                    return proc1.ExitCode;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message);
                return -1;
            }
        }
        /// <summary>
        /// Each &lt;component&gt; is processed in document order: stop its services, uninstall,
        /// copy, install, then start its startservices. Any abort returns at once, leaving earlier
        /// components updated.
        /// </summary>
        public void GetComponents()
        {
            bool updateError = false;
            string xFilePath = "SWUpdate.xml";
            string componentName = string.Empty;
            string actionInfo = string.Empty;
            string msiName = string.Empty;
            string msiCopyPath = string.Empty;
            string disableService = string.Empty;

            try
            {
                if (File.Exists(xFilePath))
                {
                    XDocument xDoc = XDocument.Load(xFilePath);
                    var xmlComponents = from p in xDoc.Descendants("SWUpdate")
                                        select p;
                    richTextBox1.Clear();
            
                   foreach (XElement xElem in xmlComponents.Descendants("component"))
                   {
                        // Each of these five child elements must exist. A missing one throws and
                        // ends the whole run in the catch below.
                        componentName = xElem.Element("compname").Value;
                        actionInfo    = xElem.Element("actioninfo").Value;
                        msiName       = xElem.Element("msiname").Value;
                        msiCopyPath   = xElem.Element("msicopypath").Value;
                        disableService = xElem.Element("disableservice").Value;

                        // An empty compname skips the component entirely, services included.
                        if (componentName != string.Empty)
                        {

                            //Stop associated services if any
                            var svcComponents = xElem.Descendants("stopservices");
                            if (svcComponents != null)
                            {
                                foreach (XElement xSvcElem in svcComponents)
                                {
                                    stopServices = xSvcElem.Value;
                                    if (stopServices.Length > 0)
                                    {
                                        exitCode = ServiceCommand(stopServices, "stop", disableService);
                                        // A stop failure ends the whole run at once unless the
                                        // service is HPE5SV, in any case. Earlier components stay
                                        // as already updated.
                                        if (exitCode != 0 && !stopServices.ToUpper().Equals("HPE5SV"))
                                        {
                                            FailureInstructions(FailureType.ServiceStop);
                                            return;
                                        }
                                        else
                                        {
                                            this.serviceStopped = true;
                                        }
                                    }
                                }
                            }
                            Application.DoEvents();
                            componentLabel.Text = componentName;
                            //Uninstall first
                            string args = GetUninstallString(componentName);
                            // With no matching uninstall entry the uninstallname element is used.
                            // If that element is empty, the component is treated as needing no
                            // uninstall.
                            if (args == string.Empty || args == null)
                            {
                                args = xElem.Element("uninstallname").Value;
                                LogManager.Log("uninstallname being used: " + args);
                            }
                            if (args.Length > 0)
                            {
                                exitCode = UninstallProduct(args);
                            }
                            else
                            {
                                //no uninstall required - treat as success
                                updateError = true;
                                exitCode = 0;
                            }
                            Application.DoEvents();
                            //Copy files and Install if uninstall successful
                            if (exitCode == 0 || exitCode == 1614 || exitCode == 1605)
                            {
                                updateError = true; // until the install succeeds, the stopped services are started again on a failure
                                if (actionInfo.Contains("true"))
                                {
                                    //Sleep a few seconds if necessary as directed by Update Kit Configuration
                                    System.Threading.Thread.Sleep(3000);
                                }
                                // serviceStopped is a field that nothing resets. Once one
                                // component has stopped a service, every later component also goes
                                // through the re-enable and restart paths here and below.
                                if (this.serviceStopped)
                                {
                                    if (disableService.Equals("true"))
                                    {
                                        // An uninstall result of 1605 for HPE5SV takes its own
                                        // path. The service is deleted, the package installed
                                        // straight from the copy folder, and the service stopped
                                        // and disabled again. Unless that stop returns 1060 or
                                        // 1603, the product is uninstalled once more with the same
                                        // args. Otherwise careful is set, so the copy and install
                                        // below are followed by an extra stop and start.
                                        if (exitCode == 1605 && stopServices.Equals("HPE5SV"))
                                        {
                                            exitCode = ServiceCommand(stopServices, "stop", "delete");
                                            Application.DoEvents();
                                            exitCode = InstallProduct(msiCopyPath + msiName);
                                            Application.DoEvents();
                                            exitCode = ServiceCommand(stopServices, "stop", disableService);
                                            if (exitCode != 1060 && exitCode != 1603)
                                            {
                                                exitCode = UninstallProduct(args);
                                                if (exitCode != 0)
                                                {
                                                    FailureInstructions(FailureType.Uninstall);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                this.careful = true;
                                            }
                                            Application.DoEvents();
                                        }
                                        else
                                        {
                                            // In the ordinary disable case the stopped services
                                            // are set back to automatic start before the install,
                                            // without being started here.
                                            foreach (XElement xSvcElem in svcComponents)
                                            {
                                                stopServices = xSvcElem.Value;
                                                if (stopServices.Length > 0)
                                                {
                                                    exitCode = ServiceCommand(stopServices, "auto", disableService);
                                                }
                                            }
                                            Application.DoEvents();
                                        }
                                    }
                                }
                                // An empty msicopypath becomes -2 and is reported as a copy
                                // failure.
                                if (msiCopyPath.Length > 0)
                                {
                                    exitCode = CopyToFolder(msiName, msiCopyPath);
                                }
                                else
                                {
                                    exitCode = -2;
                                }
                                if (exitCode == 0)
                                {
                                    // The install path is the folder and file name joined as they
                                    // are, so msicopypath must end with a separator: "C:\Kit\"
                                    // plus "a.msi" gives "C:\Kit\a.msi".
                                    exitCode = InstallProduct(msiCopyPath + msiName);
                                    if (exitCode == 0)
                                    {
                                        if (this.careful)
                                        {
                                            exitCode = ServiceCommand(stopServices, "stop", "false");
                                            if (exitCode != 0)
                                            {
                                                // If that stop fails, the package is installed a
                                                // second time by msiName alone rather than from the
                                                // copy folder. Only a failure of this second install
                                                // aborts the run.
                                                exitCode = InstallProduct(msiName);
                                                if (exitCode != 0)
                                                {
                                                    FailureInstructions(FailureType.Install);
                                                    return;
                                                }
                                            }
                                            // careful is set only on the HPE5SV path, so
                                            // stopServices still names that service here. It is
                                            // copied to startServices so the field matches the
                                            // service being started.
                                            startServices = stopServices;
                                            exitCode = ServiceCommand(startServices, "start", "false");
                                            this.careful = false;
                                        }
                                        updateError = false;
                                        richTextBox1.Text += "\n\t" + componentName + " Updated Successfully";
                                        Application.DoEvents();
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        //Try to start service if it was stopped
                                        if (this.serviceStopped)
                                        {
                                            if (updateError)
                                            {
                                                foreach (XElement xSvcElem in svcComponents)
                                                {
                                                    stopServices = xSvcElem.Value;
                                                    if (stopServices.Length > 0)
                                                    {
                                                        if (disableService.Equals("true"))
                                                        {
                                                            exitCode = ServiceCommand(stopServices, "auto", disableService);
                                                        }
                                                        exitCode = ServiceCommand(stopServices, "start", "false");
                                                        if (exitCode != 0)
                                                        {
                                                            startServices = stopServices;
                                                            FailureInstructions(FailureType.ServiceStart);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        FailureInstructions(FailureType.Install);
                                        return;
                                    }
                                }
                                else
                                {
                                    //Try to start service if it was stopped
                                    if (this.serviceStopped)
                                    {
                                        if (updateError)
                                        {
                                            foreach (XElement xSvcElem in svcComponents)
                                            {
                                                stopServices = xSvcElem.Value;
                                                if (stopServices.Length > 0)
                                                {
                                                    if (disableService.Equals("true"))
                                                    {
                                                        exitCode = ServiceCommand(stopServices, "auto", disableService);
                                                    }
                                                    exitCode = ServiceCommand(stopServices, "start", "false");
                                                    if (exitCode != 0)
                                                    {
                                                        startServices = stopServices;
                                                        FailureInstructions(FailureType.ServiceStart);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    FailureInstructions(FailureType.Copy);
                                    return;
                                }
                            }
                            else
                            {
                                FailureInstructions(FailureType.Uninstall);
                                //Try to start service if it was stopped
                                if (this.serviceStopped)
                                {
                                    foreach (XElement xSvcElem in svcComponents)
                                    {
                                        stopServices = xSvcElem.Value;
                                        if (stopServices.Length > 0)
                                        {
                                            if (disableService.Equals("true"))
                                            {
                                                exitCode = ServiceCommand(stopServices, "auto", disableService);
                                            }
                                            exitCode = ServiceCommand(stopServices, "start", "false");
                                            if (exitCode != 0)
                                            {
                                                startServices = stopServices;
                                                FailureInstructions(FailureType.ServiceStart);
                                            }
                                        }
                                    }
                                }
                                Application.DoEvents();
                                return;
                            }
                            //Start associated services if any
                            var svcStarts = xElem.Descendants("startservices");
                            if (svcStarts != null)
                            {
                                foreach (XElement xSvcElem in svcStarts)
                                {
                                    startServices = xSvcElem.Value;
                                    if (startServices.Length > 0)
                                    {
                                        exitCode = ServiceCommand(startServices, "start", "false");
                                        // A start failure is reported but does not stop the run;
                                        // the remaining services and components are still
                                        // processed.
                                        if (exitCode != 0)
                                        {
                                            FailureInstructions(FailureType.ServiceStart);
                                        }
                                    }
                                }
                                Application.DoEvents();
                            }
                        }
                    }
                    LogManager.Log("Kit Version being used: " + updateVersion);
                    // After all components, the recorded version is raised unless the kit version
                    // contains "FW". A kit whose version contains "FW" leaves the registry value
                    // untouched and only shows the completion text.
                    if (updateVersion != string.Empty)
                    {
                        if (!(updateVersion.Contains("FW")))
                        {
                            UpdateRegVersion();
                        }
                        else
                        {
                            richTextBox1.Text += "\n\tPlease start the E5000 System Manager to complete the Firmware Upgrade Process!";
                            Application.DoEvents();
                            actionLabel.Text = "E5000 Update Completed Successfully.";
                            componentLabel.Text = "Press the OK button to exit";
                            this.preventClose = false;
                        }
                    }
                }
                else
               {
                    LogManager.Log("GetComponents XML error: File SWUpdate.xml does not exist.");
                    richTextBox1.Text = "E5000 Update Process Failed!";
                    componentLabel.Text = "Press the OK button to exit";
                    this.preventClose = false;
                }
                return;
            }
            catch (Exception ex)
            {
                LogManager.Log("GetComponents XML error: " + ex.Message);
                richTextBox1.Text = "E5000 Update Process Failed!";
                componentLabel.Text = "Press the OK button to exit";
                return;
            }
        }
        public bool CheckVersion()
        {
            try
            {
                // Check to see if the kit merits the update
                string xFilePath = "SWUpdate.xml";
                string previousVersion = string.Empty;
                if (File.Exists(xFilePath))
                {
                    XDocument xDoc = XDocument.Load(xFilePath);
                    var xmlVersion = from p in xDoc.Descendants("SWUpdate")
                                        select p;

                    // Only the last <version> element counts, since each pass overwrites both
                    // values. An empty prever puts no constraint on the installed version.
                    foreach (XElement xElem in xmlVersion.Descendants("version"))
                    {
                          updateVersion = xElem.Element("kitver").Value;
                          previousVersion = xElem.Element("prever").Value;
                          if (previousVersion == null) previousVersion = "";
                    }
                    //Get current version of the E5000 software
                    currentVersion = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\MellaDor\\StorageWorks\\QuickRestore", "QRVersion", string.Empty);

                    if (previousVersion.Length > 0)
                    {
                        if (!(currentVersion.Equals(previousVersion)))
                        {
                            LogManager.Log("CheckVersion XML error: Cannot Be Updated!  Current E5000 Version is " + currentVersion + ".  Required Current Version for this update is " + previousVersion);
                            richTextBox1.Text += "Updated cannot be completed!  Current E5000 Version is " + currentVersion + "\nVersion must be " + previousVersion + " for this update to proceed.";
                            componentLabel.Text = "Press the OK button to exit";
                            return false;
                        }
                    }
                    
                    // Versions compare as text under the current culture, not as numbers, so
                    // "3.10" counts as older than "3.9". Kit versions need the same layout for
                    // this check to hold. An equal version is refused as well.
                    if (updateVersion != null && currentVersion != null && updateVersion.CompareTo(currentVersion) > 0)
                    {
                         return true;
                    }
                    else
                    {
                        LogManager.Log("CheckVersion XML error: Cannot Be Updated!  Current E5000 Version is " + currentVersion + ".  Version for this update is " + updateVersion);
                        richTextBox1.Text += "Updated cannot be completed!  Current E5000 Version is " + currentVersion + "\nVersion of this update is " + updateVersion;
                        if (updateVersion.Equals(currentVersion))
                        {
                            richTextBox1.Text += "\nThis upgrade has already been applied.";
                        }
                        componentLabel.Text = "Press the OK button to exit";
                        return false;

                    }
                }
                else
                {
                    LogManager.Log("CheckVersion XML error: File SWUpdate.xml does not exist.");
                    richTextBox1.Text = "E5000 Update Process Failed!  File SWUpdate.xml does not exist.";
                    componentLabel.Text = "Press the OK button to exit";
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                LogManager.Log("CheckVersion XML error: " + ex.Message);
                richTextBox1.Text = "E5000 Update Process Failed!";
                componentLabel.Text = "Press the OK button to exit";
                return false;
            }
        }
        /// <summary>
        /// Returns -1 when the process list could not be read, otherwise 1. mustStopProcess tells
        /// the caller whether programs must be closed first.
        /// </summary>
        public int CheckOutstanding()
         {
            //Check for outstanding programs
            List<string> processList;
            processList = GetProcessesToWaitFor();
            if (processList == null)
            {
                richTextBox1.Text = "E5000 Update Process Failed!";
                componentLabel.Text = "Press the OK button to exit.";
                return -1;
            }
            if (processList.Count > 0)
            {
                richTextBox1.Clear();
                actionLabel.Text = "Please Close the following Programs before continuing!\nExit the Program or Stop the Process from the Task Manager.";
                componentLabel.Text = "Click the OK button when done.  Click the Cancel button to exit.";
                // Known process names get a readable label. The match is exact except for
                // hpemconfig, which ignores case.
                foreach (string pName in processList)
                {
                    if (pName.Equals("DeployApp"))
                    {
                        richTextBox1.Text += "\nHP E5000 Messaging System Quick Deployment Tool";
                        richTextBox1.Text += " (Process Name: " + pName + ")";
                    }
                    else if (pName.Equals("mmc"))
                    {
                        richTextBox1.Text += "\nServer Manager, Exchange Management Console or Services";
                        richTextBox1.Text += " (Process Name: " + pName + ")";
                    }
                    else if (pName.ToLower().Equals("hpemconfig"))
                    {
                        richTextBox1.Text += "\nHP E5x00 Enclosure Settings";
                        richTextBox1.Text += " (Process Name: " + pName + ")";
                    }
                    else if (pName.Equals("hpconfwiz"))
                    {
                        richTextBox1.Text += "\nHPE5000 Messaging System Configuration Wizard";
                        richTextBox1.Text += " (Process Name: " + pName + ")";
                    }
                    else
                    {
                        richTextBox1.Text += "\nProcess Name: " + pName;
                    }
                    
                }
                this.instructOK = true;
                this.mustStopProcess = true;
                button1.Visible = true;
                richTextBox1.Visible = true;
                Application.DoEvents();
            }
            else
            {
                this.mustStopProcess = false;
             }
             return 1;
         }
        /// <summary>
        /// Reached only when no component aborted. A failure here is reported while the installed
        /// components stay in place.
        /// </summary>
        public void UpdateRegVersion()
        {
            try
            {
                //Update E5000 Software Version
                Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\MellaDor\\StorageWorks\\QuickRestore", "QRVersion", updateVersion);
                //Update GUI and Close
                richTextBox1.Text += "\n\tHP E5000 Software Updated to Version " + updateVersion;
                Application.DoEvents();
                actionLabel.Text = "E5000 Update Completed Successfully.";
                componentLabel.Text = "Press the OK button to exit";
                this.preventClose = false;
            }
            catch (Exception ex)
            {
                LogManager.Log("UpdateRegVersion exception:" + ex.Message);
                FailureInstructions(FailureType.Registry);
            }
        }
        public void UpdateComponents()
         {
            //Hide/Show Controls
            OK.Visible = false;
            actionLabel.Text = "The Update Process has started.\nPlease be Patient.  This can take up to 5 minutes.";
            richTextBox1.Visible = true;
            // The update runs on the UI thread, and DoEvents here and throughout lets the labels
            // repaint between blocking steps. OK stays hidden meanwhile and Cancel was hidden by
            // the click handler, so neither can start a second pass.
            Application.DoEvents();

            //Check outstanding
            int retval = CheckOutstanding();
            // With 1 and running programs listed, instructOK is set again, so the next OK click
            // repeats the whole check before anything is changed. With 1 and none listed, the
            // components are updated.
            if (retval == 1)
            {
                // return value of 1 -- go ahead
                if (!this.mustStopProcess)
                {
                    GetComponents();
                }
            }
            else if (retval == 0)
            {
                // user cancelled to close outstanding process -- exit
                actionLabel.Text = "Exiting...";
                this.preventClose = false;
                 Application.Exit();
                 return;
             }
             componentLabel.Visible = true;
             OK.Visible = true;
         }
        /// <summary>
        /// Messages are appended, so several failures in one run all stay visible. ServiceStart
        /// names startServices, which callers set just before. Every case clears preventClose so
        /// the window can be closed.
        /// </summary>
        public void FailureInstructions(FailureType Failure)
        {
            componentLabel.Text = "Press the OK button to Exit";
            switch (Failure)
            {
                case FailureType.ServiceStart:

                    richTextBox1.Text += "\nStart Service Operation Failed for " + startServices + "!  Please start this Service manually.  If your attempt fails contact HP Support.";
                    Application.DoEvents();
                    break;
                case FailureType.ServiceStop:
                    richTextBox1.Text += "\nStop Service Operation Failed!  Please Exit and Retry.  If your retry fails contact HP Support.";
                    Application.DoEvents();
                    break;
                case FailureType.Uninstall:
                    richTextBox1.Text += "\nUninstall Operation Failed!  Please Exit and Retry.  If your retry fails contact HP Support.";
                    Application.DoEvents();
                    break;
                case FailureType.Install:
                    richTextBox1.Text += "\nInstall Operation Failed!  Some Management Functions may not work Properly.";
                    Application.DoEvents();
                    break;
                case FailureType.Registry:
                    richTextBox1.Text += "\nAll Components Installed Correctly.  Registry Update Operation Failed!\nPlease Exit and Retry.  If your retry fails contact HP Support.";
                    Application.DoEvents();
                    break;
                case FailureType.Copy:
                    richTextBox1.Text += "\nCopy Operation Failed!  Please Exit and Retry.  If your retry fails contact HP Support.";
                    Application.DoEvents();
                    break;
                default:
                    break;

            }
            this.preventClose = false;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// After a successful check, or after running programs were listed, this click starts or
        /// repeats the update. Otherwise OK exits.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            
            if (this.instructOK)
            {
                this.instructOK = false;
                button1.Visible = false;
                componentLabel.Visible = false;
                UpdateComponents();
            }
            else
            {
                this.preventClose = false;
                Application.Exit();
            }
        }
        /// <summary>
        /// Cancel asks for confirmation; No leaves the form as it is.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string message = "Are you sure you want to Cancel the Update Operation?";
            string title = "E5000 Update Cancel Confirmation";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            DialogResult result = MessageBox.Show(message, title, buttons, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                this.preventClose = false;
                Application.Exit();
            }
        }
         private void ObtaDorUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While preventClose is true the user cannot close the window. Once it is allowed, a
            // close from any source other than Application.Exit is turned into Application.Exit,
            // so the whole application ends.
            if (this.preventClose)
                e.Cancel = true;  //this cancels the close event.
            else if (e.CloseReason != CloseReason.ApplicationExitCall)
                Application.Exit();
         }
        #endregion
        #region Utility Methods
        public List<string> GetProcessesToWaitFor()
        {
            string xFilePath = "SWUpdate.xml";
            XmlDocument xfile = new XmlDocument();
            List<string> processes = new List<string>();

            try
            {

                if (File.Exists(xFilePath))
                {
                    //read in the contents of the file
                    xfile.Load(xFilePath);
                   
                      XmlNodeList processNodes = xfile.SelectNodes("/SWUpdate/Processes/Process");
                    //process each <process>...</process> in <processes>...</processes>
                    foreach (XmlNode node in processNodes)
                    {
                        string name = null;
                        string cond = null;
                        //get the process (name) of the process
                        if (node.Attributes["Name"] != null)
                        {
                            name = node.Attributes["Name"].Value;

                            if (node.Attributes["Action"] != null)
                            {
                                cond = node.Attributes["Action"].Value;
                            }
                            //Processes to be killed
                            bool doKill = cond != null && cond.StartsWith("kill", StringComparison.InvariantCultureIgnoreCase);
                            // Every running instance is handled. For kill actions each instance is
                            // killed and waited for, with failures ignored. Other actions add the
                            // name once per instance, so a program running twice is listed twice.
                            // An Action starting with "kill" in any case counts, e.g. "KillAll".
                            Process[] killInstances = System.Diagnostics.Process.GetProcessesByName(name);
                            if ((killInstances != null) && (killInstances.Length > 0))
                            {
                                foreach (Process proc in killInstances)
                                {
                                    if (doKill)
                                    {
                                        try
                                        {
                                            proc.Kill();
                                            proc.WaitForExit();
                                        }
                                        catch { }
                                    }
                                    else
                                    {
                                        processes.Add(proc.ProcessName);
                                    }

                                }
                            }
                        }
                    }
                    return processes;
                }
                else
                {
                    LogManager.Log("GetProcessToWaitFor XML error: File SWUpdate.xml does not exist.");
                    richTextBox1.Text = "E5000 Update Process Failed!  File SWUpdate.xml does not exist.";
                    componentLabel.Text = "Press the OK button to exit";
                    // A missing file yields an empty list, which lets the update go on to
                    // GetComponents, where the missing file is reported again.
                    return processes;
                }

            }
            catch (Exception ex)
            {
                LogManager.Log("GetProcessesToWaitFor XML error: " + ex.Message);
                richTextBox1.Text = "E5000 Update Process Failed!";
                componentLabel.Text = "Press the OK button to exit";
                this.preventClose = false;
                // null marks a read or parse failure. CheckOutstanding turns it into -1, and the
                // update stops without touching any component.
                return null;
            }
        }
        #endregion

    }
}

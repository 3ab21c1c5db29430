using System;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using Evbetix.ClientAgent;

/// <summary>
/// This class is an concrete implementation of ClientComponent class,
/// we'll need to provide an implementation to each abstract method prescribed
/// in base class.
/// </summary>
public class B1Addon : ClientComponent
    {

    public B1Addon(IServiceController serviceController)
            : base(serviceController)
    {
        //initialize m_type
        m_type = ClientComponentType.B1Addon;
        m_name = "B1Addon";
    }

    public override void RetrieveLocalVersion()
    { }

    public override void RetrieveRemoteVersion()
    { }

    public override bool IsAnyInstanceRunning()
    {
        return false;
    }


    public long Install(string installerPath, string parameters)
    {
        // launch the installer process
        if (!Launch(installerPath, parameters))
        {
            return 600;
        }
        else
        {
            return 0;
        }
    }

    public long Uninstall(string uninstallerPath, string parameters)
    {
        // launch the uninstaller process
        if (!Launch(uninstallerPath, parameters))
        {
            return 700;
        }
        else
        {
            return 0;
        }
    }

    public long WriteAddOnsRegistrationFile(string content)
    {
        string AppFullPath = B1Client.GetB1ClientInstalledFullPath();
        string installDir = Path.GetDirectoryName(AppFullPath);
        string registrationFileName = Path.Combine(installDir, "AddOnsLocalRegistration.evbetix");
        
        return WriteToFile(registrationFileName, content);
    }

    public long WriteAddOnsInstallFile(string content)
    {
        string AppFullPath = B1Client.GetB1ClientInstalledFullPath();
        string installDir = Path.GetDirectoryName(AppFullPath);
        string installFileName = Path.Combine(installDir, "AddOnsInstall.evbetix");

        return WriteToFile(installFileName, content);
    }

    //Copy the uninstaller of lightweight addon to UpdateAgent specified path. 
    //This step is required because UpdateAgent will perform the uninstall operation
    //and the original location of the uninstaller has been removed by B1.
    //The destination must lie in the client's installation folder.
    public long DeployAddonUninstaller(string sourceFile, string destFile)
    {
        long ret = 0;

        try
        {
            ExtensionInstaller.EnsureWithin(Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath()), destFile);
            System.IO.File.Copy(sourceFile, destFile, true);
        }
        catch (System.Exception ex)
        {
            LogManager.Instance.GetLogger().Error("B1AddonUpgrade DeployAddonUninstaller failed, " + 
                "exception description: " + ex.Message);
            ret = -1;
        }

        return ret;
    }

    private long WriteToFile(string fileName, string content)
    {
        long ret = 0;

        try
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                StreamWriter w = new StreamWriter(fs);

                w.BaseStream.Seek(0, SeekOrigin.End);
                w.WriteLine(content);
                w.Flush();
            }
        }
        catch (System.Exception ex)
        {
	        LogManager.Instance.GetLogger().Error("B1AddonUpgrade WriteToFile failed, " + 
                "exception description: " + ex.Message);
            ret = -1;
        }

        return ret;
    }

    // Launch the specified process with cmd. Return true if success, otherwise return false.
    internal static bool Launch(string path, string parameters)
    {
        bool success = true;
        Process p = new Process();

        try
        {
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.FileName = path;
            p.StartInfo.Arguments = parameters;

            // must set show window
            p.StartInfo.CreateNoWindow = false;

            //set the work directory to be the directory that installer is located
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);

            LogManager.Instance.GetLogger().Info(
                String.Format("Begin to launch process: {0} {1}",
                                path, parameters));

            p.Start();
            p.WaitForExit();

            if (p.ExitCode != 0)
            {
                success = false;
                string info = String.Format(
                                            "Update fail, process exit code: {0}.",
                                            p.ExitCode);

                LogManager.Instance.GetLogger().Error(info);
            }
            else
            {
                LogManager.Instance.GetLogger().Info(
                                                    "The addon installer launched successfully.");
            }
        }
        catch (Exception ex)
        {
            LogManager.Instance.GetLogger().Error(
                "The addon installer failed to launch, " +
                "exception description: " + ex.Message);

            success = false;
        }

        return success;
    }

    public bool Verify(string installerPath, int B1ClientProcessID, uint verificationCode, 
        char separator)
    {
        bool success = true;

        if (!CheckFilePath(B1ClientProcessID, installerPath) ||
            !B1Client.DoVerification(B1ClientProcessID, verificationCode,
                                            installerPath.Substring(0, installerPath.LastIndexOf(separator))))
        {
            LogManager.Instance.GetLogger().Error("Addon upgrade: verification failed.");
            success = false;
        }

        return success;
    }

    // Check if the addon directory and the application directory match.
    private bool CheckFilePath(int B1ClientProcessID, string installerPath)
    {
        if (!System.IO.File.Exists(installerPath))
        {
            LogManager.Instance.GetLogger().Error("Addon installer CheckFilePath failed: install file not exist.");
            return false;
        }

        // Get the installed path.
        string installFullPath = B1Client.GetB1ClientInstalledFullPath();
        if (installFullPath.Length == 0)
        {
            LogManager.Instance.GetLogger().Error("Addon installer CheckFilePath failed: B1 installed path not exist.");
            return false;
        }

        // Get the running path.
        string runningFullPath = B1Client.GetProcessFullPathWithId(B1ClientProcessID);

        // Check whether the installed path and the running path matches.
        if (0 != String.Compare(installFullPath, runningFullPath, true))
        {
            LogManager.Instance.GetLogger().Error("Addon installer CheckFilePath failed: " + 
                "B1 installed path and running b1 client path not equal.");
            return false;
        }

        return true;
    }
}

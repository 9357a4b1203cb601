/*
 * Runs a batch file from the lib folder under the current working directory, opens that folder in
 * Explorer, and clears that folder and refills it from the tool folder. Start must run first,
 * because runBat and CleanDirectory build their paths from the path field it sets.
 */
using System.IO;
using UnityEngine;


public class runbat : MonoBehaviour {
    string path;
    // Use this for initialization
    void Start ()
    {
        path = System.Environment.CurrentDirectory + "\\lib\\";
        Debug.Log(path);
    }

    public void runBat()
    {
        ExecuteProgram("autoinstallapk.bat", path);
    }

    bool ExecuteProgram(string exeFilename, string workDir)
    {
        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
        psi.FileName = exeFilename;
        psi.WorkingDirectory = workDir;

        // Shell execution lets the batch file be started by name from the working directory.
        psi.UseShellExecute = true;
        System.Diagnostics.Process p = null;
        var result = true;
        try
        {
            p = System.Diagnostics.Process.Start(psi);
            if (p != null)
            {
                // Waits at most 100000 ms, about 100 seconds. A process still running after that
                // is not killed, and the call still reports success.
                p.WaitForExit(100000);
            }
            else
            {
                return false;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("ExecuteProgram:" + ex.ToString());
            return false;
        }
        finally
        {
            // Runs on every path, including the early false returns, and disposes the process.
            // Only a process that has exited decides the result: exit code 0 gives true, and any
            // other code gives false.
            if (p != null && p.HasExited)
            {
                result = p.ExitCode == 0;
            }
            if (p != null)
            {
                p.Dispose();
            }
        }
        return result;
    }

    public void ExplorePath()
    {
        System.Diagnostics.Process.Start("explorer.exe", System.Environment.CurrentDirectory+ "\\lib");
    }

    public void CleanDirectory(string relativePath)
    {
        // relativePath is resolved under lib, but the refill below copies tool into lib itself,
        // not into fullPath.
        string fullPath = System.IO.Path.Combine(path, relativePath);

        try
        {
            // Subfolders are listed before any file is deleted, then removed recursively after the
            // files.
            string[] directoryPaths = System.IO.Directory.GetDirectories(fullPath);
            foreach (string filePath in System.IO.Directory.GetFiles(fullPath))
            {
                // A file that can't be deleted is logged and left. Any other error ends cleanup
                // silently.
                if (File.Exists(filePath))
                {
                    try
                    {
                        System.IO.File.Delete(filePath);
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError(ex.ToString());
                    }
                }
            }
            foreach (string directoryPath in directoryPaths)
            {
                System.IO.Directory.Delete(directoryPath, true);
            }
        }
        catch
        {
        }
        Debug.Log("0");
        // Runs even when cleanup stopped early, and the 1 or 0 from CopyFolder is not checked.
        CopyFolder(System.Environment.CurrentDirectory + "\\tool", path);
        Debug.Log("CleaDirectory " + fullPath);
    }

    /// <summary>
    /// Copies every file with overwrite and recurses into each subfolder, creating destinations as
    /// needed. Returns 1 on success and 0 on any exception. A failing subfolder returns 0 to this
    /// loop, which ignores it and carries on.
    /// </summary>
    public int CopyFolder(string sourceFolder, string destFolder)
    {


        try
        {
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            string[] files = Directory.GetFiles(sourceFolder);
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                // An existing file is overwritten.
                File.Copy(file, dest, true);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            for (int i = 0; i < folders.Length; i++)
            {
                string folder = folders[i];
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
            Debug.Log("1");
            return 1;
        }
        catch (System.Exception)
        {

            return 0;
        }
    }
}

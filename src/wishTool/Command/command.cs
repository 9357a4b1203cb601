/*
 * Wraps one hidden cmd.exe process whose standard input is redirected, so commands can be sent to
 * it as text lines; initCommand must run before executableCommand or closeCommand, because both
 * use the process it stores.
 */
namespace wishTool.Command
{
    using UnityEngine;

    public class Command
    {
        System.Diagnostics.Process process;

        public void initCommand()
        {
            process = new System.Diagnostics.Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
        }
        public void executableCommand(string commandStr)
        {
            process.StandardInput.WriteLine(commandStr);
        }
        public void closeCommand()
        {
            process.Close();
        }


    }

}

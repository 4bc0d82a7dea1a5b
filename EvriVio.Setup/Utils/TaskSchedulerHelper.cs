/*
 * Starts a program without elevation: it creates a schtasks task at limited run level, runs it at
 * once, then deletes it. Each schtasks call is a hidden child process whose exit code decides
 * success. Every call, and any exception, is logged to the install folder.
 */
using System;
using System.Diagnostics;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 通过一次性计划任务（schtasks）以当前登录用户、不提权的方式启动程序
    /// </summary>
    public class TaskSchedulerHelper
    {
        private const string TaskName = "EvriVioStart";
        private readonly string _installPath;

        public TaskSchedulerHelper(string installPath)
        {
            _installPath = installPath;
        }

        /// <summary>
        /// 启动成功返回 true
        /// </summary>
        public bool StartProcessAsStandardUser(string exePath)
        {
            try
            {
                // The /TR value wraps exePath in escaped quotes so paths with spaces survive. /SC
                // ONCE /ST 00:00 only meets schtasks' need for a schedule; /Run is what starts the
                // task. The && skips /Run when creation fails.
                var started = Schtasks("/Create /F /TN " + TaskName + " /SC ONCE /ST 00:00 /RL LIMITED /TR \"\\\"" + exePath + "\\\"\"")
                    && Schtasks("/Run /TN " + TaskName);
                // Delete runs whatever the outcome, and its own result is ignored. /F suppresses
                // the confirmation prompt.
                Schtasks("/Delete /F /TN " + TaskName);
                return started;
            }
            catch (Exception e)
            {
                LoggerHelper.i(_installPath, "StartProcessAsStandardUser " + e);
                return false;
            }
        }

        private bool Schtasks(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("schtasks.exe", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                // Blocks until schtasks exits, so the create, run and delete calls happen strictly
                // in order.
                process.WaitForExit();
                LoggerHelper.i(_installPath, "schtasks " + arguments + " exit=" + process.ExitCode);
                return process.ExitCode == 0;
            }
        }
    }
}

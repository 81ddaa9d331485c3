/*
 * Runs macOS command-line tools as child processes (Homebrew, bash, nvram, blueutil, Terminal) and
 * runs tools as root through the Security framework's Authorization, logging each command and its
 * output. Most runners redirect the streams, wait for the process to exit and return its exit
 * code, with stdout handed back through an out parameter. The Authorization object is created on
 * the first privileged call and then kept in a field for later calls on the same instance. Two
 * regex helpers pick suggested repair commands out of a tool's error text.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Security;

namespace VelmeRen.Utils
{
    public class ShellCommandHelper
    {
        readonly ILogger<ShellCommandHelper> _logger;

        /// <summary>
        /// Объект авторизации. АвторИзация нужна для иднетификации пользователя и получения необходимых прав
        /// </summary>
        Authorization _auth;

        public ShellCommandHelper(ILogger<ShellCommandHelper> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Runs brew directly, without a shell, so command is passed as brew's argument string. The
        /// exit code is returned; output gets stdout, or stderr when stdout was empty.
        /// </summary>
        public int RunBrewCommand(string command, out string output)
        {
            _logger.LogInformation($"Running brew command {command}");

            // Homebrew's install prefix depends on the architecture: an Arm64 process uses
            // /opt/homebrew, and any other architecture uses /usr/local.
            var brewPath = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "/opt/homebrew/bin/brew" : "/usr/local/bin/brew";

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = brewPath,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = command
            };
            process.StartInfo = startInfo;

            process.Start();

            // stderr is read in the background while stdout is read, so neither pipe can fill up
            // and stall the tool before it exits.
            var errorTask = process.StandardError.ReadToEndAsync();
            output = process.StandardOutput.ReadToEnd();
            // Result blocks until stderr reaches end of stream, which happens once the child
            // closes it, so both streams are complete before the wait.
            var error = errorTask.Result;
            process.WaitForExit();

            var exitCode = process.ExitCode;
            // ExitCode is copied before Close, because Close releases the process resources and
            // ExitCode can no longer be read afterwards.
            process.Close();

            _logger.LogInformation("Finished executing of brew command, exit code: {0}", exitCode);
            LogOutput(output, error, exitCode);

            // With an empty stdout the error text becomes output, so a command that printed only
            // to stderr still gives callers a message to inspect or parse.
            if (String.IsNullOrEmpty(output))
            {
                output = error;
            }

            return exitCode;
        }
        
        /// <summary>
        /// /Запуск Bash
        /// </summary>
        /// <param name="command">команда</param>
        /// <returns>результат</returns>
        public int RunBashCommand(string command)
        {
            _logger.LogInformation($"Running bash command {command}");

            using Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            process.StartInfo = startInfo;

            process.Start();
            // Starting asynchronous line reads drains both pipes while bash runs, so it cannot
            // block on a full buffer. This overload attaches no handlers, so the lines are not
            // kept.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The command reaches bash through stdin, not as an argument. Closing stdin ends
            // bash's input so it runs that line and exits; without the Close, WaitForExit would
            // keep waiting.
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            process.StandardInput.Close();

            process.WaitForExit();

            return process.ExitCode;
        }

        /// <summary>
        /// This overload returns the command's stdout through output. Both streams are read while
        /// the shell runs, so a large output can't fill a pipe and stall it.
        /// </summary>
        public int RunBashCommand(string command, out string output)
        {
            _logger.LogInformation($"Running bash command {command}");

            using Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            process.StartInfo = startInfo;

            process.ErrorDataReceived += Process_ErrorDataReceived;
            process.OutputDataReceived += Process_OutputDataReceived;
            
            process.Start();
            // The command is fed through stdin as in the other overload, and stdin is closed right
            // away so bash exits after the single line.
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            process.StandardInput.Close();

            var errorTask = process.StandardError.ReadToEndAsync();
            output = process.StandardOutput.ReadToEnd();
            var error = errorTask.Result;
            process.WaitForExit();
            _logger.LogInformation("Finished executing of bash command, exit code: {0}", process.ExitCode);

            LogOutput(output, error, process.ExitCode);

            // ExitCode is read here, before the using declaration disposes the process at the end
            // of the method.
            return process.ExitCode;
        }

        /// <summary>
        /// Runs /usr/sbin/nvram to read the bluetoothHostControllerSwitchBehavior variable, which
        /// is the fixed argument string, and returns its exit code with stdout in output.
        /// </summary>
        public int RunNvramCommand(string arguments, out string output)
        {
            _logger.LogInformation($"Running nvram command {arguments}");

            using Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/usr/sbin/nvram",
                    Arguments = "bluetoothHostControllerSwitchBehavior",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Environment = { ["PATH"] = "/usr/local/bin:/usr/bin:/bin:/usr/sbin:/sbin" }
                }
            };

            // The child gets an explicit PATH through the Environment initializer, so it does not
            // depend on the PATH the app inherited.
            process.Start();
            process.WaitForExit();

            output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();

            _logger.LogInformation("Finished executing of nvram command, exit code: {0}", process.ExitCode);
            LogOutput(output, error, process.ExitCode);

            return process.ExitCode;
        }

        /// <summary>
        /// Выполнение команды от имени Root используя Bash 
        /// </summary>
        /// <param name="commands">набор аргументов, передаваемых в /bin/sh</param>
        /// <returns></returns>
        public int RunBashCommandAsAdmin(params string[] commands)
        {
            /*
             * Авторизуемся на работу с инструментом по пути /bin/sh
             * конечную команду передаем параметрами
             */

            return RunCustomCommandAsAdmin("/bin/sh", commands);
        }

        /// <summary>
        /// Выполнение команды от имени Root 
        /// </summary>
        /// <param name="pathToTool">Путь до инструмента для выполнения команды</param>
        /// <param name="args">параметры для выполнения команды</param>
        /// <returns></returns>
        public int RunCustomCommandAsAdmin(string pathToTool, params string[] args)
        {
            // args must hold at least one element, because Aggregate without a seed throws
            // InvalidOperationException on an empty sequence. For example, ("-c", "ls") is logged
            // as "-c ls".
            _logger.LogInformation($"Running {pathToTool} command {args.Aggregate((res, s) => res + " " + s)}");

            //функция из библиотеки Security позволяющия выполнить коману от имени Root

            AuthorizationFlags flags = AuthorizationFlags.Defaults;
            // The Authorization is created lazily on the first privileged call and kept in _auth,
            // so later calls on this instance reuse it instead of creating another.
            if (_auth is null)
            {
                _auth = Authorization.Create(flags);
            }

            // The int returned is the status of the authorization call, not the exit code of the
            // tool it starts.
            return _auth.ExecuteWithPrivileges(pathToTool, flags, args);
        }

        /// <summary>
        /// Starts the Terminal app's executable directly, with command as its arguments, and blocks
        /// the caller until Terminal exits. Nothing is returned to the caller.
        /// </summary>
        public void RunCommandInTerminal(string command)
        {
            _logger.LogInformation($"Running command in terminal {command}");

            using Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "/System/Applications/Utilities/Terminal.app/Contents/MacOS/Terminal",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = false,
                Arguments = command
            };
            process.StartInfo = startInfo;
            process.ErrorDataReceived += Process_ErrorDataReceived;
            process.OutputDataReceived += Process_OutputDataReceived;

            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// Same pattern as RunBrewCommand, but for blueutil under the matching Homebrew prefix.
        /// Here stdout is returned as it is, with no fallback to stderr.
        /// </summary>
        public int RunBlueutilCommand(string command, out string output)
        {
            _logger.LogInformation($"Running blueutil command {command}");

            var blueutilPath = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "/opt/homebrew/bin/blueutil" : "/usr/local/bin/blueutil";

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = blueutilPath,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = command
            };
            process.StartInfo = startInfo;

            process.Start();

            var errorTask = process.StandardError.ReadToEndAsync();
            output = process.StandardOutput.ReadToEnd();
            var error = errorTask.Result;
            process.WaitForExit();

            var exitCode = process.ExitCode;
            process.Close();

            _logger.LogInformation("Finished executing of blueutil command, exit code: {0}", exitCode);
            LogOutput(output, error, exitCode);

            return exitCode;
        }

        /// <summary>
        /// Asks Homebrew for the installed blueutil version and returns the first three-part number
        /// in the reply. Throws when brew exits non-zero or when no such number appears.
        /// </summary>
        private string GetBlueutilVersion()
        {
            // Get the version of blueutil installed by Homebrew
            if (RunBrewCommand("list --versions blueutil", out string output) == 0)
            {
                // Parse the version number from the output
                string pattern = @"\d+\.\d+\.\d+"; // e.g. 1.1.7
                // For brew output "blueutil 2.9.1" the match is "2.9.1". A two-part version such
                // as "2.9" does not match, so it ends in the exception below.
                Match match = Regex.Match(output, pattern);

                if (match.Success)
                {
                    var versionNumber = match.Value;
                    _logger.LogInformation($"Blueutil version: {versionNumber}");
                    return versionNumber;
                }
            }

            throw new Exception($"Can't find blueutil");
        }

        /// <summary>
        /// Resolves the location of an executable with which in bash. Returns the path, or null
        /// when which exits non-zero.
        /// </summary>
        private string GetCommandPath(string command)
        {
            _logger.LogInformation($"Running which command {command}");

            // The name is put in single quotes, and each embedded quote becomes '\'' (close the
            // quote, add an escaped quote, reopen), so the shell reads it literally. A null
            // command interpolates as empty and runs which ''.
            if (RunBashCommand($"which '{command?.Replace("'", "'\\''")}'", out string output) == 0)
            {
                // Every newline is removed, so a reply such as "/opt/homebrew/bin/blueutil\n"
                // becomes a bare path.
                return output.Replace("\n", "");
            }

            return null;
        }

        /// <summary>
        /// Finds each "sudo chown -R ..." fragment in the error text and returns the longest one,
        /// trimmed, or null if there is none.
        /// </summary>
        public string ExtractFullSudoChownCommand(string errorOutput)
        {
            // The lazy .+? with the lookahead stops each match at the first newline or at end of
            // input, and the match may start anywhere in a line. For example, given "sudo chown -R
            // me /a" and "sudo chown -R me /usr/local/b", the second is returned because it is
            // longer.
            var longestChownMatch = Regex.Matches(errorOutput, "sudo chown -R .+?(?=\\n|$)", RegexOptions.Multiline).Cast<Match>().OrderByDescending(m => m.Value.Length).FirstOrDefault();
            return longestChownMatch?.Value.Trim();
        }
        
        public string ExtractFullChownCheckCommand(string errorOutput)
        {
            // Same as the method above, for lines starting with "chmod u+w".
            var longestCommandMatch = Regex.Matches(errorOutput, "chmod u\\+w .+?(?=\\n|$)", RegexOptions.Multiline).Cast<Match>().OrderByDescending(m => m.Value.Length).FirstOrDefault();
            // Returns null when no "chmod u+w" fragment appears in the text.
            return longestCommandMatch?.Value.Trim();
        }

        /// <summary>
        /// Logs each stdout line raised by an asynchronous read. Data is null once the stream ends,
        /// so one empty entry can be logged at the end.
        /// </summary>
        void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            _logger.LogInformation("Standard Output: {0}", e.Data);
        }

        /// <summary>
        /// Logs each stderr line raised by an asynchronous read. As with stdout, the end of the
        /// stream arrives with null Data.
        /// </summary>
        void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            _logger.LogInformation("Error Output: {0}", e.Data);
        }
        
        /// <summary>
        /// Stdout is logged whenever it is non-empty. Stderr is logged only on a non-zero exit
        /// code, so stderr text from a successful command does not reach the log.
        /// </summary>
        private void LogOutput(string standardOutput, string errorOutput, int exitCode)
        {
            if (!string.IsNullOrEmpty(standardOutput))
            {
                _logger.LogInformation("Standard Output: {0}", standardOutput);
            }

            if (exitCode != 0 && !string.IsNullOrEmpty(errorOutput))
            {
                _logger.LogInformation("Error Output: {0}", errorOutput);
            }
        }
    }
}

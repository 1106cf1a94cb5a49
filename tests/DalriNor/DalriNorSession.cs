/*
 * Runs one DalriNor.exe process per test and exchanges text lines with it over the DalriNorPipe
 * named pipe. The constructor builds a unique temp Root holding one folder per simulated serial
 * and points SHARPCUBE_SIM_DEVICES at it. It then captures the process's standard output and
 * connects the pipe. Write and ReadLine carry commands and replies, and Exit ends the process and
 * returns its console text. Dispose kills whatever is still running and deletes Root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Xunit;

namespace Program.Tests.DalriNor
{
    // DalriNor serves one client on a global pipe name: its tests never run in parallel.
    [CollectionDefinition("DalriNor", DisableParallelization = true)]
    public class DalriNorCollection
    {
    }

    // Starts DalriNor.exe with a temp folder of simulated DFU devices and talks to its pipe as
    // the plugin does.
    internal sealed class DalriNorSession : IDisposable
    {
        private readonly Process _process;
        private readonly NamedPipeClientStream _pipe = new NamedPipeClientStream("DalriNorPipe");
        private readonly StringBuilder _console = new StringBuilder();
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        public DalriNorSession(params string[] serials)
        {
            Root = Path.Combine(Path.GetTempPath(), "dalrinor-" + Guid.NewGuid().ToString("N"));
            foreach (string serial in serials)
            {
                Directory.CreateDirectory(Path.Combine(Root, "devices", serial));
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalriNor.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            // On Mono the exe is launched through the mono command, with its path quoted so that
            // spaces keep it one argument.
            var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            start.EnvironmentVariables["SHARPCUBE_SIM_DEVICES"] = Path.Combine(Root, "devices");
            _process = Process.Start(start);
            // Output lines arrive on another thread, so these appends and the read in Exit share a
            // lock on the builder.
            _process.OutputDataReceived += (s, e) => { lock (_console) _console.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            try
            {
                // Waits up to 30 seconds for DalriNor to open its pipe. On failure, the process
                // and temp folder are cleaned up here before the rethrow, because the caller's
                // using never receives an object to dispose.
                _pipe.Connect(30000);
            }
            catch
            {
                Dispose();
                throw;
            }
            _reader = new StreamReader(_pipe);
            // AutoFlush sends each line at once. Without it, a command would sit in the writer's
            // buffer while ReadLine blocks waiting for the answer.
            _writer = new StreamWriter(_pipe) { AutoFlush = true };
        }

        public string Root { get; }

        public string Flash(string serial) => Path.Combine(Root, "devices", serial, "flash.bin");

        public void Write(string line) => _writer.WriteLine(line);

        public string ReadLine() => _reader.ReadLine();

        // Sends Exit and gives DalriNor's console output once it has ended.
        public string Exit()
        {
            Write("Exit");
            Assert.True(_process.WaitForExit(20000), "DalriNor did not end on Exit");
            // The timed wait bounds the test at 20 seconds. The untimed wait also lets the
            // asynchronous output handler finish, so the returned text holds every line.
            _process.WaitForExit();
            lock (_console)
            {
                return _console.ToString();
            }
        }

        public void Dispose()
        {
            _pipe.Dispose();
            // Kill runs only when the process has not ended, for example when Exit was not called.
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.Dispose();
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }
    }
}

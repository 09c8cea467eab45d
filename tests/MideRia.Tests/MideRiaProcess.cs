/*
 * Runs one copy of the built MideRia under Mono in a fresh temporary folder. Environment variables
 * point the Firestore and POS stubs into that folder. Tests get its log, its printer output, and a
 * way to submit a request and wait for it to be handled. The constructor prepares the folder and
 * config. Start launches the program and waits for the first snapshot's cleanup. Request writes a
 * document and waits until the program deletes it. The assembly attribute makes all tests run one
 * at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MideRia.Tests
{
    /// <summary>
    /// MideRia.exe from the build output, copied to a folder of its own with a short 起動待機時間 and
    /// run under Mono against the stand-ins, as the start command runs it.
    /// </summary>
    public sealed class MideRiaProcess : IDisposable
    {
        /// <summary>
        /// A new Guid per instance gives each run its own lock file, log, requests and printer
        /// file.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mideria-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Follows the Firestore stub's &lt;root&gt;/&lt;projectId&gt;/&lt;collection&gt; layout
        /// under the FIRESTORE_ROOT set in Launch.
        /// </summary>
        public string Requests { get { return Path.Combine(Folder, "firestore", "mideria-salon", "users_receipt"); } }
        public string PrinterFile { get { return Path.Combine(Folder, "PosPrinter.txt"); } }
        public Process Process { get; private set; }

        public MideRiaProcess()
        {
            Directory.CreateDirectory(Requests);
            string build = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(build, "*.dll").Concat(new[] { Path.Combine(build, "MideRia.exe") }))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            var config = XDocument.Load(Path.Combine(build, "MideRia.exe.config"));
            // Single throws unless exactly one add element has this key, so a renamed key fails
            // here, not later.
            config.Descendants("add").Single(e => (string)e.Attribute("key") == "起動待機時間").SetAttributeValue("value", "200");
            config.Save(Path.Combine(Folder, "MideRia.exe.config"));
        }

        /// <summary>Starts the program and waits until it listens to the request folder.</summary>
        public MideRiaProcess Start()
        {
            Process = Launch();
            // The cleanup message marks the end of handling the first snapshot, so requests
            // written after this arrive as new changes.
            WaitFor(() => Log.Contains("ドキュメントクリーニング処理終了"), "the listener's first snapshot");
            return this;
        }

        public Process Launch()
        {
            var info = new ProcessStartInfo("mono", "MideRia.exe") { WorkingDirectory = Folder, UseShellExecute = false };
            info.EnvironmentVariables["LANG"] = "ja_JP.UTF-8";
            info.EnvironmentVariables["FIRESTORE_ROOT"] = Path.Combine(Folder, "firestore");
            info.EnvironmentVariables["POS_PRINTER_FILE"] = PrinterFile;
            return Process.Start(info);
        }

        public string Log
        {
            get
            {
                string folder = Path.Combine(Folder, "Log");
                // Files are joined in name order, which is date order for the program's per-day
                // names, so a run across midnight reads as one log.
                return Directory.Exists(folder)
                    ? string.Concat(Directory.GetFiles(folder).OrderBy(f => f).Select(f => ReadShared(f)))
                    : "";
            }
        }

        public string Printed { get { return File.Exists(PrinterFile) ? ReadShared(PrinterFile) : ""; } }

        /// <summary>Writes a request document and returns what it printed once it was deleted.</summary>
        public string Request(string json)
        {
            int before = Printed.Length;
            string id = Guid.NewGuid().ToString("N");
            string file = Path.Combine(Requests, id + ".json");
            // Written under a .tmp name and then moved, so the listener, which reads only *.json,
            // never sees a half-written request.
            File.WriteAllText(file + ".tmp", json);
            File.Move(file + ".tmp", file);
            WaitFor(() => !File.Exists(file), "the request to be handled");
            // Only the output added since this request was written is returned; it assumes the
            // printer file only grows.
            return Printed.Substring(before);
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // 300 tries at 100 ms give the 30 s named in the message.
            for (int i = 0; i < 300; i++)
            {
                if (condition())
                {
                    return;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("Waited 30 s for " + what);
        }

        private static string ReadShared(string path)
        {
            // Sharing ReadWrite and Delete lets this read while the program still holds the file
            // open for appending.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            // A process that was never started or has already exited is left alone.
            if (Process != null && !Process.HasExited)
            {
                Process.Kill();
                Process.WaitForExit();
            }
        }
    }
}

/*
 * End-to-end tests that run the built MideRia under Mono and drive it through request documents
 * dropped into the stubbed Firestore folder. They check the receipt text written to the stubbed
 * printer file and the program's log. JobTests share one running program through the
 * RunningMideRia fixture, which starts it with a request already waiting. Each test writes a
 * request with MideRiaProcess.Request, which returns only the output added until the document is
 * deleted. With parallel runs off, these tests run one after another against the same process and
 * log, so tests that count log lines compare against a count taken at their own start. ExitTests
 * start their own program and need a display and xdotool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MideRia.Tests
{
    /// <summary>One MideRia, started with a request already waiting, for every print job.</summary>
    public sealed class RunningMideRia : IDisposable
    {
        /// <summary>
        /// Constructing it prepares the folder but starts nothing; the fixture's constructor starts
        /// it.
        /// </summary>
        public readonly MideRiaProcess Program = new MideRiaProcess();
        public readonly string WaitingRequest;
        public readonly string PrintedAtStart;

        public RunningMideRia()
        {
            WaitingRequest = Path.Combine(Program.Requests, "waiting.json");
            // Written before Start, so the document is already present in the listener's first
            // snapshot.
            File.WriteAllText(WaitingRequest, "{\"ReceiptType\":\"Kaikei\",\"DenCode\":\"202612140001\",\"DrawerAction\":\"Open\"}");
            Program.Start();
            // Taken once Start returns, that is, after the first snapshot's cleanup was logged, so
            // it shows anything printed for the waiting request.
            PrintedAtStart = Program.Printed;
        }

        public void Dispose()
        {
            Program.Dispose();
        }
    }

    public class JobTests : IClassFixture<RunningMideRia>
    {
        private const string Drawer = "[CashDrawer] drawer opened";
        private readonly RunningMideRia running;
        private MideRiaProcess Program { get { return running.Program; } }

        public JobTests(RunningMideRia running)
        {
            this.running = running;
        }

        [Fact]
        public void StartUpLogsInListensAndDeletesTheWaitingRequestUnprinted()
        {
            // IndexOf finds first occurrences, and the log of this folder also gets the start line
            // of the second-start test, so the order checked is that of the first start.
            string log = Program.Log;
            Assert.True(log.IndexOf("レシートプログラムを起動しました") < log.IndexOf("レシート印刷クラス初期処理終了"));
            Assert.True(log.IndexOf("レシート印刷クラス初期処理終了") < log.IndexOf("Cloud Firestore監視開始"));
            // The waiting document's id, the file name without .json, is waiting.
            Assert.Contains("waiting", log);
            Assert.False(File.Exists(running.WaitingRequest));
            Assert.Equal("", running.PrintedAtStart);
            Assert.False(File.Exists(Path.Combine(Program.Folder, "MideRia.json")));
        }

        [Fact]
        public void KaikeiPrintsTheSalesReceiptThenOpensTheDrawer()
        {
            // Same content as the waiting request, but this one arrives after the first snapshot
            // and is printed.
            string printed = Program.Request("{\"ReceiptType\":\"Kaikei\",\"DenCode\":\"202612140001\",\"DrawerAction\":\"Open\"}");
            Assert.Contains("\x1b|cA\x1b|4C会計レシート\n", printed);
            Assert.Contains("\x1b|cAHair Salon MideRia\n", printed);
            Assert.Contains("\x1b|cAご来店日 2026/12/14(月) 10:30 \n", printed);
            // Lines fill 42 columns, with full-width characters taking two: カット is 6, then 28
            // spaces, then 8 for \5,500内.
            Assert.Contains("カット" + new string(' ', 28) + "\\5,500内\n", printed);
            Assert.Contains("\x1b|N　【値引】会員割引" + new string(' ', 14) + "-\\500\n", printed);
            Assert.Contains("ハーブティー※" + new string(' ', 22) + "\\500外\n", printed);
            // （10%税） takes 9 columns, plus 29 spaces and 4 for \754, making 42. The 8% line is 8 +
            // 31 + 3.
            Assert.Contains("\x1b|N（10%税）" + new string(' ', 29) + "\\754\n", printed);
            Assert.Contains("\x1b|N（8%税）" + new string(' ', 31) + "\\40\n", printed);
            // ESC|4C prints double width, so this line has 21 columns: 15 spaces plus the 6 of
            // \8,840.
            Assert.Contains("\x1b|4C" + new string(' ', 15) + "\\8,840\n", printed);
            Assert.Contains("\x1b|Nお支払い方法" + new string(' ', 24) + "現　金\n", printed);
            Assert.Contains("\x1b|Nお釣り" + new string(' ', 30) + "\\1,160\n", printed);
            // The paper cut ESC|fP comes right before the drawer line, so the drawer opens only
            // after the receipt is finished.
            Assert.Contains("No.202612140001\n\x1b|fP" + Drawer, printed);
        }

        [Fact]
        public void RyoshushoPrintsTheFormalReceiptWithoutTheDrawerUnlessAsked()
        {
            string printed = Program.Request("{\"ReceiptType\":\"Ryoshusho\",\"DenCode\":\"202612140002\"}");
            Assert.Contains("\x1b|4C領　収　書\n", printed);
            Assert.Contains("\x1b|3C\x1b|2uC金額　　　　　\\6,460　　　　　\n", printed);
            Assert.Contains("上記正に領収しました (消費税 \\460を含みます)\n", printed);
            Assert.Contains("種別:カード\n", printed);
            // Without DrawerAction the drawer stays shut.
            Assert.DoesNotContain(Drawer, printed);
        }

        [Fact]
        public void KaikeiRyoshushoPrintsBothFromOneSlipThenOpensTheDrawerOnce()
        {
            string printed = Program.Request("{\"ReceiptType\":\"Kaikei_Ryoshusho\",\"DenCode\":\"202612140002\",\"DrawerAction\":\"Open\"}");
            int receipt = printed.IndexOf("会計レシート");
            int formal = printed.IndexOf("領　収　書");
            Assert.True(receipt >= 0 && formal > receipt);
            // VISA takes 4 columns, plus 32 spaces and 6 for \6,460.
            Assert.Contains("\x1b|NVISA" + new string(' ', 32) + "\\6,460\n", printed);
            // EndsWith together with Single means the drawer opens once, after both documents are
            // printed.
            Assert.EndsWith("\x1b|fP" + Drawer + "\n", printed);
            Assert.Single(Regex.Matches(printed, Regex.Escape(Drawer)));
        }

        [Fact]
        public void SeisanReceiptPrintsTheSettlementOfTheSlipRange()
        {
            string printed = Program.Request("{\"ReceiptType\":\"SeisanReceipt\",\"StartDenCode\":\"202612140001\",\"EndDenCode\":\"202612140002\",\"SeisanDate\":\"2026/12/14\",\"SeisanTime\":\"20:00\"}");
            Assert.Contains("\x1b|cA\x1b|2C精算レシート\n", printed);
            Assert.Contains("\x1b|cA2026/12/14(月) 20:00\n", printed);
            // Columns 6 + 19 + 1 + 9 + 7 = 42; the amount keeps a trailing space.
            Assert.Contains("\x1b|Nカット" + new string(' ', 19) + "1" + new string(' ', 9) + "\\4,546 \n", printed);
            Assert.Contains("\x1b|N合計" + new string(' ', 30) + "\\14,046 \n", printed);
            Assert.Contains("\x1b|N　カード　計" + new string(' ', 23) + "\\6,460 \n", printed);
            Assert.Contains("\x1b|N  　　客　数" + new string(' ', 28) + "2 \n", printed);
            Assert.Contains("\x1b|N終了伝票コード  202612140002\n", printed);
            Assert.DoesNotContain("再印刷", printed);
        }

        [Fact]
        public void SeisanReceiptReissueMarksTheSettlementAndTheReprint()
        {
            string printed = Program.Request("{\"ReceiptType\":\"SeisanReceiptReissue\",\"StartDenCode\":\"202612140001\",\"EndDenCode\":\"202612140002\",\"SeisanDate\":\"2026/12/14\",\"SeisanTime\":\"20:00\"}");
            Assert.Contains("\x1b|cA2026/12/14(月) 20:00　精算分\n", printed);
            // The reprint line carries the time of printing, so it is matched by pattern, not by
            // text.
            Assert.Matches("\x1b\\|cA\\d{4}/\\d\\d/\\d\\d\\(.\\) \\d\\d:\\d\\d　再印刷\n", printed);
            Assert.Contains("\x1b|N合計" + new string(' ', 30) + "\\14,046 \n", printed);
        }

        [Fact]
        public void SeisanReceiptZeroPrintsTheReportWithNoSlips()
        {
            string printed = Program.Request("{\"ReceiptType\":\"SeisanReceiptZero\",\"SeisanDate\":\"2026/12/14\",\"SeisanTime\":\"21:00\"}");
            Assert.Contains("\x1b|cA2026/12/14(月) 21:00\n", printed);
            // With no slips, counts and amounts print as 0 and \0 in the same 42 columns: 6 + 19 +
            // 1 + 13 + 3.
            Assert.Contains("\x1b|Nカット" + new string(' ', 19) + "0" + new string(' ', 13) + "\\0 \n", printed);
            Assert.Contains("\x1b|N開始伝票コード  \n", printed);
        }

        [Fact]
        public void AMalformedRequestIsLoggedPrintsNothingAndIsDeleted()
        {
            // Counted first, because the log is shared with the other tests of this fixture.
            int errors = Regex.Matches(Program.Log, "Cloud Firestore監視処理エラー").Count;
            // Request returns only once the document is deleted, so an empty result shows a
            // rejected request removed unprinted. The first request lacks DenCode, the second
            // ReceiptType.
            Assert.Equal("", Program.Request("{\"ReceiptType\":\"Kaikei\",\"DrawerAction\":\"Open\"}"));
            Assert.Equal("", Program.Request("{\"DenCode\":\"202612140001\"}"));
            Assert.Equal(errors + 2, Regex.Matches(Program.Log, "Cloud Firestore監視処理エラー").Count);
        }

        [Fact]
        public void ASecondStartExitsWhileTheFirstRuns()
        {
            int starts = Regex.Matches(Program.Log, "レシートプログラムを起動しました").Count;
            // Runs in the same folder, so it meets the same MideRia.lock and writes to the same
            // log.
            Process second = Program.Launch();
            Assert.True(second.WaitForExit(30000));
            // The second run logs its start before it exits, so exactly one more start line
            // appears.
            Assert.Equal(starts + 1, Regex.Matches(Program.Log, "レシートプログラムを起動しました").Count);
            Assert.False(Program.Process.HasExited);
        }
    }

    public class ExitTests
    {
        /// <summary>Right-clicks the tray icon (trayer, at the top left of the display) and types
        /// the menu's X.</summary>
        [Fact]
        public void TheTrayMenusExitEndsTheProgramReleasingItsDevices()
        {
            // Uses a program of its own, because exiting ends it, and the fixture's process must
            // keep running for the other tests.
            using (var program = new MideRiaProcess().Start())
            {
                // Right-clicks at (12, 12) to open the tray icon's menu.
                Xdotool("mousemove 12 12 click 3");
                Xdotool("sleep 1 key x");
                Assert.True(program.Process.WaitForExit(30000));
                string log = program.Log;
                // Device cleanup must be logged before the exit message.
                Assert.True(log.IndexOf("レシート印刷クラス破棄処理終了") < log.IndexOf("レシートプログラムを終了しました"));
            }
        }

        private static void Xdotool(string arguments)
        {
            // Each call is awaited; the sleep 1 in the second call gives the menu time to appear
            // before x is typed.
            Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }).WaitForExit();
        }
    }
}

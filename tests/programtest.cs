/*
 * Each test gets its own temporary working folder holding init.csv (port ttyV0, model A100) and a
 * copy of src/A100, because xUnit creates a new instance per test; Dispose stops the stub and
 * deletes the folder. Device tests start the stub with a model and serial 0042, write Shift_JIS
 * CSV files, and compare the program's exact stdout lines and exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ReadWriteLINKSHIP
{
    /// <summary>
    /// 作ったプログラムを利用者と同じく dotnet ReadWrite.dll で動かし、機器の代わりに stubs/device.py を使う
    /// </summary>
    public class programtest : IDisposable
    {
        static readonly string top = topget();
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Process kiki;

        public programtest()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Directory.CreateDirectory(Path.Combine(folder, "A100"));
            foreach (string file in Directory.GetFiles(Path.Combine(top, "src", "A100")))
            {
                File.Copy(file, Path.Combine(folder, "A100", Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(folder, "init.csv"), "ttyV0\r\nA100\r\n");
        }

        public void Dispose()
        {
            if (kiki != null)
            {
                kiki.Kill();
                kiki.WaitForExit();
            }
            Directory.Delete(folder, true);
        }

        static string topget()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test output directory until a folder containing stubs/device.py is
            // found.
            while (!File.Exists(Path.Combine(dir, "stubs", "device.py")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        void kikikidou(string model)
        {
            string link = Path.Combine(folder, "ttyV0");
            // The link path is folder/ttyV0, matching the port in init.csv; polling waits at most
            // 100 × 50 ms = 5 s for the stub to create it and continues even if it never appears.
            kiki = Process.Start("python3", new[] { Path.Combine(top, "stubs", "device.py"), link, model, "0042" });
            for (int i = 0; i < 100 && !File.Exists(link); i++)
            {
                Thread.Sleep(50);
            }
        }

        static string gyou(string yuukou, string no, string atai, string flag = "0")
        {
            // gyou("True", "2", "10", "1") gives "True,2,名前2,10,単位,,1": enabled flag, No, name,
            // value in the fourth column, and the flag last.
            return yuukou + "," + no + ",名前" + no + "," + atai + ",単位,," + flag;
        }

        void fairu(string name, string model, params string[] rows)
        {
            // The header rows start with "*", so they are not parameter rows; the second carries
            // the model checked on write, and serial 0001 with the comment reappears as the first
            // output line "0001,試験用".
            string header = "*,試験\r\n*,型式," + model + "\r\n*,シリアル,0001\r\n*,コメント,試験用\r\n";
            File.WriteAllText(Path.Combine(folder, name), header + string.Join("\r\n", rows) + "\r\n", Encoding.GetEncoding("Shift_JIS"));
        }

        string[] jikkou(int exitcode, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ReadWrite.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(info);
            // Stdout is read to the end before WaitForExit so a full pipe cannot block the child;
            // trailing newlines are trimmed so the split leaves no empty last element.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(exitcode, process.ExitCode);
            return output.TrimEnd('\r', '\n').Split(Environment.NewLine);
        }

        [Fact]
        public void kakikomi()
        {
            kikikidou("A100");
            fairu("kaku.csv", "A100", gyou("True", "1", "5"), gyou("True", "2", "6"), gyou("False", "3", "7"), gyou("True", "100", "8"));
            // Row 100 is enabled but reports NG, while the exit code is still 0.
            Assert.Equal(new[] { "0001,試験用", "0042", "1,OK", "2,OK", "100,NG" }, jikkou(0, "write", "kaku.csv"));
            // 有効でない行は書き込まれない
            fairu("yomu.csv", "A100", gyou("True", "1", ""), gyou("True", "2", ""), gyou("True", "3", ""));
            Assert.Equal(new[] { "0042", "1,5", "2,6", "3,0" }, jikkou(0, "read", "yomu.csv"));
        }

        [Fact]
        public void yomikomi()
        {
            kikikidou("A100");
            fairu("kaku.csv", "A100", gyou("True", "10", "123"));
            jikkou(0, "write", "kaku.csv");
            fairu("yomu.csv", "A100", gyou("True", "10", ""), gyou("False", "11", ""), gyou("True", "100", ""));
            // A disabled row still prints its No with an empty value, and No 100 prints an error
            // text instead of a value.
            Assert.Equal(new[] { "0042", "10,123", "11,", "100,エラー!!" }, jikkou(0, "read", "yomu.csv"));
        }

        [Fact]
        public void kakikomi2()
        {
            kikikidou("A100");
            fairu("kaku.csv", "A100", gyou("True", "1", "1.50"), gyou("False", "2", "9"), gyou("True", "3", "-4"));
            // write2 takes a decimal and a negative value; disabled row 2 is left out of the
            // output.
            Assert.Equal(new[] { "0001,試験用", "0042", "1,OK", "3,OK" }, jikkou(0, "write2", "kaku.csv"));
        }

        [Fact]
        public void syougou()
        {
            // No stub is started, since compare only reads files. Row 2 (flag 1) is × and listed,
            // row 3 (flag 2) is " - " and unlisted though its values differ, and "50" against
            // "050" counts as a match.
            fairu("a.csv", "A100", gyou("True", "1", "50"), gyou("True", "2", "10", "1"), gyou("True", "3", "20", "2"), gyou("True", "4", "7"));
            fairu("b.csv", "A100", gyou("True", "1", "050"), gyou("True", "2", "11"), gyou("True", "3", "99"), gyou("True", "4", "8"));
            Assert.Equal(new[] { "1,○", "2,×", "3, - ", "4,×", "2,b.csv", "4,b.csv" }, jikkou(0, "compare", "a.csv", "b.csv"));
        }

        [Fact]
        public void katashikichigai()
        {
            kikikidou("A100");
            fairu("kaku.csv", "B200", gyou("True", "1", "5"));
            // The file's model B200 differs from A100 in init.csv, so write stops with exit 1.
            Assert.Equal(new[] { "NG 型式:B200" }, jikkou(1, "write", "kaku.csv"));
            // 機器は何も書き込まれていない
            Assert.Equal(new[] { "0042", "1,0" }, jikkou(0, "read", "kaku.csv"));
            // 2行目に型式の列がないファイルも NG
            File.WriteAllText(Path.Combine(folder, "mijikai.csv"), "*,試験\r\n*,型式\r\n", Encoding.GetEncoding("Shift_JIS"));
            // The message ends right after the colon when the file gives no model.
            Assert.Equal(new[] { "NG 型式:" }, jikkou(1, "write", "mijikai.csv"));
        }

        [Fact]
        public void kikichigai()
        {
            kikikidou("B200");
            fairu("yomu.csv", "A100", gyou("True", "1", ""));
            // The stub answers as B200 while init.csv names A100, so the connection check fails
            // before anything is read.
            Assert.Equal(new[] { "NG 接続" }, jikkou(1, "read", "yomu.csv"));
        }
    }
}

/*
 * Command-line tool that reads device parameters over a serial port, writes them from a CSV file,
 * or compares several CSV files. Main loads the port and model from init.csv and the model's
 * command and speed data, then dispatches on the first argument. Setting files become a rows-by-3
 * table (enabled flag, No, value) that the serial routines consume, and results print as
 * "No,result" lines. A failed check or an unknown command returns 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ReadWriteLINKSHIP
{
    class program
    {
        static int Main(string[] args)
        {
            //Shift_JISを使えるようにする
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            //ポート名と型式
            string[] initdata = fileaccess.initdataget("init.csv");
            string port = initdata[0];
            string model = initdata[1];
            string[] commanddata = new fileaccess().commandget(model);
            string speed = new fileaccess().speedget(model)[0];
            // The init and model data above are loaded for every command, compare included.
            switch (args[0])
            {
                case "read":
                    return yomikomi(port, speed, commanddata, args[1]);
                case "write":
                    return kakikomi(port, speed, commanddata, model, args[1], false);
                case "write2":
                    return kakikomi(port, speed, commanddata, model, args[1], true);
                case "compare":
                    return syougou(args.Skip(1).ToArray());
            }
            return 1;
        }
        /// <summary>
        /// パラメータ行（列0が"*"でない行）
        /// </summary>
        static List<string[]> stdtaget(string file)
        {
            return fileaccess.setdata(file).Where(row => row[0] != "*").ToList();
        }
        /// <summary>
        /// 行ごとに 有効, No, 値
        /// </summary>
        static string[,] settingdataget(string file)
        {
            List<string[]> stdta = stdtaget(file);
            string[] atai = new fileaccess().seteidata(file);
            // Row i pairs columns 0 and 1 of the i-th parameter row with the i-th entry from
            // seteidata, so that array needs at least as many entries as there are parameter rows.
            string[,] settingdata = new string[stdta.Count, 3];
            for (int i = 0; i < stdta.Count; i++)
            {
                settingdata[i, 0] = stdta[i][0];
                settingdata[i, 1] = stdta[i][1];
                settingdata[i, 2] = atai[i];
            }
            return settingdata;
        }
        static int yomikomi(string port, string speed, string[] commanddata, string file)
        {
            string[,] settingdata = settingdataget(file);
            //モデルチェック
            if (!serialaccess.connectserialport(port, speed, commanddata))
            {
                Console.WriteLine("NG 接続");
                return 1;
            }
            string serialno;
            // After the trimmed serial number, one line is printed per returned value, labelled
            // with the No from the same table row.
            string[] atai = serialaccess.rpset(port, speed, commanddata, settingdata, out serialno);
            Console.WriteLine(serialno.Trim());
            for (int i = 0; i < atai.Length; i++)
            {
                Console.WriteLine(settingdata[i, 1] + "," + atai[i]);
            }
            return 0;
        }
        static int kakikomi(string port, string speed, string[] commanddata, string model, string file, bool ni)
        {
            string filemodelname = "";
            // The file's model is checked before the port is opened, so a mismatched file never
            // reaches the device.
            if (!fileaccess.katashikicheck(file, model, ref filemodelname))
            {
                Console.WriteLine("NG 型式:" + filemodelname);
                return 1;
            }
            string fileserialno;
            string comment = fileaccess.commentget(file, out fileserialno);
            Console.WriteLine(fileserialno + "," + comment);
            string[,] settingdata = settingdataget(file);
            //モデルチェック
            if (!serialaccess.connectserialport(port, speed, commanddata))
            {
                Console.WriteLine("NG 接続");
                return 1;
            }
            string serialno;
            bool[] kekka;
            if (ni)
            {
                // ni only chooses wpset2 over wpset; the read-back check and the output are the
                // same either way.
                kekka = serialaccess.wpset2(port, speed, commanddata, settingdata, true, out serialno);
            }
            else
            {
                kekka = serialaccess.wpset(port, speed, commanddata, settingdata, true, out serialno);
            }
            //書き込んだ値を読み出して確認
            kekka = operation.rpwphikakusuru(settingdata, serialaccess.rpset(port, speed, commanddata, settingdata), kekka);
            Console.WriteLine(serialno.Trim());
            for (int i = 0; i < kekka.Length; i++)
            {
                // Only rows whose flag is exactly the string "True" are reported.
                if (settingdata[i, 0] == "True")
                {
                    Console.WriteLine(settingdata[i, 1] + "," + (kekka[i] ? "OK" : "NG"));
                }
            }
            // The exit code stays 0 even when rows are NG; per-row outcomes appear only in the
            // output.
            return 0;
        }
        static int syougou(string[] files)
        {
            List<string[]> data = new List<string[]>();
            foreach (string file in files)
            {
                data.Add(new fileaccess().seteidata(file));
            }
            // Parameter rows come from the first file only, so the other files' values are matched
            // to them by position.
            List<string[]> stdta = stdtaget(files[0]);
            List<Tuple<int, int>> ichi;
            string[] kekka = operation.syougoukekka(out ichi, data, stdta);
            for (int i = 0; i < stdta.Count; i++)
            {
                Console.WriteLine(stdta[i][1] + "," + kekka[i]);
            }
            //違いのあった No とファイル
            foreach (Tuple<int, int> tpl in ichi)
            {
                // Each pair is (row index, file index): (1, 1) prints the No of the second
                // parameter row and the second file name, e.g. "2,b.csv".
                Console.WriteLine(stdta[tpl.Item1][1] + "," + files[tpl.Item2]);
            }
            return 0;
        }
    }
}

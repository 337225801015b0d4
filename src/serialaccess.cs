/*
 * Talks to a device over a serial port with line commands taken from a string array, and every
 * write ends in CR LF. spport builds an unopened 8-N-1 port at the given baud. wpset, wpset2 and
 * both rpset overloads open that port, send index 0 and discard its reply, do their work, and
 * finish by sending index 1 and closing. Writes send index 4 plus an address, a comma and a value,
 * and expect the reply at index 10; reads send index 3 plus an address. Every step waits a fixed
 * 100 or 200 ms and then takes whatever has arrived, so timing decides what counts as a reply.
 */
using System;



using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;

using System.Threading;
using System.IO.Ports;

namespace ReadWriteLINKSHIP
{
    public class serialaccess
    {
        /// <summary>
        /// Returns true only if the port opens and sendserialport sees the expected first
        /// character. A speed that is not an integer makes int.Parse throw to the caller, while a
        /// failed Open gives false.
        /// </summary>
        public static bool connectserialport(string port, string speed, string[] commanddata)
        {
            SerialPort serialPort1 = new SerialPort();
            //ポートが開いているかを判定
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
                return false;
            }
            //ポート名を設定（Nameは任意の文字）
            serialPort1.PortName = port;

            //通信速度を設定
            serialPort1.BaudRate = int.Parse(speed);

            //パリティを設定
            serialPort1.Parity = Parity.None;

            //データビットを設定
            serialPort1.DataBits = 8;

            //ストップビットを設定
            serialPort1.StopBits = StopBits.One;
            try
            {
                //シリアルポートを開く
                serialPort1.Open();
            }
            catch (Exception ex)
            {
                return false;
            }
            // sendserialport sends index 1 and closes the port itself on its normal paths.
            if (sendserialport(serialPort1, commanddata))
            {
                return true;
            }
            return false;
        }
        public static bool sendserialport(SerialPort serialPort1, string[] commanddata)
        {
            string response="";
            // Makes up to four attempts. Each attempt sends index 7 and throws away its reply,
            // then sends index 0 and waits 200 ms; only the first character of what arrived is
            // compared with index 2.
            for (int i=0;i<4;i++)
            {
                serialPort1.Write(commanddata[7] + "\r\n");
                Thread.Sleep(100);
                serialPort1.ReadExisting();
                //モデルチェック
                serialPort1.Write(commanddata[0] + "\r\n");
                Thread.Sleep(200);
                string rpdata = serialPort1.ReadExisting();
                // An empty reply simply moves on to the next attempt.
                if (rpdata != "")
                {
                    response = rpdata.Substring(0, 1);
                    if (commanddata[2] == response)
                    {
                        serialPort1.Write(commanddata[1] + "\r\n");
                        serialPort1.Close();
                        return true;
                    }
                    else if (response == "?")
                    {
                        // A "?" reply gets index 1 sent and a 100 ms pause before the next
                        // attempt; any other character just retries.
                        serialPort1.Write(commanddata[1] + "\r\n");
                        Thread.Sleep(100);
                    }
                }
            }
            // After four misses, index 1 is still sent and the port closed; an error while doing
            // so also gives false.
            try
            {
                serialPort1.Write(commanddata[1] + "\r\n");
                serialPort1.Close();
            }
            catch(Exception ex)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Builds the port without opening it: no parity, 8 data bits, one stop bit, and a baud
        /// rate parsed from speed, which throws if it is not an integer. The caller opens and
        /// closes it.
        /// </summary>
        public static SerialPort spport(string port, string speed, string[] commanddata)
        {
            SerialPort serialPort1 = new SerialPort();
            //ポートが開いているかを判定
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }
            //ポート名を設定（Nameは任意の文字）
            serialPort1.PortName = port;

            //通信速度を設定
            serialPort1.BaudRate = int.Parse(speed);

            //パリティを設定
            serialPort1.Parity = Parity.None;

            //データビットを設定
            serialPort1.DataBits = 8;

            //ストップビットを設定
            serialPort1.StopBits = StopBits.One;
            return serialPort1;
        }
        public static bool[] wpset(string port, string speed, string[] commanddata, string[,] settingdata,bool ver, out string serialno)
        {
            // Rows that are skipped stay false, so false can mean either not written or not
            // confirmed.
            bool[] result = new bool[settingdata.GetLength(0)];
            SerialPort serialPort1 = spport(port, speed, commanddata);
            // Open is not guarded, so a port that cannot be opened throws to the caller.
            serialPort1.Open();

            serialPort1.Write(commanddata[0] + "\r\n");
            Thread.Sleep(100);
            serialPort1.ReadExisting();
            //シリアルナンバーを取得
            serialPort1.Write(commanddata[8] + "\r\n");
            Thread.Sleep(100);
            // The serial number is whatever arrived within 100 ms, line endings included, since
            // this reply is not trimmed.
            serialno = serialPort1.ReadExisting();
            for (int i = 0; i < settingdata.GetLength(0); i++)
            {
                int a;
                // Only a row whose column 1 is a number and whose column 0 is "True" is written,
                // as in wpset2.
                if (int.TryParse(settingdata[i, 1], out a)&& settingdata[i, 0] == "True")
                {
                    //モードを設定する
                    serialPort1.Write(commanddata[4] + settingdata[i, 1] + "," + settingdata[i, 2] + "\r\n");
                    Thread.Sleep(200);
                    // CR and LF are stripped before the reply is compared with the acknowledgement
                    // at index 10.
                    if (serialPort1.ReadExisting().Replace("\r", "").Replace("\n", "") == commanddata[10])
                    {
                        result[i] = true;
                    }
                    else
                    {
                        int j = 0;
                        // All four extra writes are made even after one succeeds; any matching
                        // acknowledgement among them leaves the row true.
                        for (j = 0; j < 4; j++)
                        {
                            serialPort1.Write(commanddata[4] + settingdata[i, 1] + "," + settingdata[i, 2] + "\r\n");
                            Thread.Sleep(100);
                            if (serialPort1.ReadExisting().Replace("\r", "").Replace("\n", "") == commanddata[10])
                            {
                                result[i] = true;
                            }
                        }
                        if (j == 3)
                        {
                            result[i] = false;
                        }
                    }
                    //検証
                    if (result[i] & ver)
                    {
                        // Verification runs only when ver is set and the write was acknowledged;
                        // the value is read back with index 3 plus the address.
                        serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                        Thread.Sleep(100);
                        string sref = serialPort1.ReadExisting();
                        sref = sref.Replace("\r", "");
                        sref = sref.Replace("\n", "");
                        // A "?" or empty reply leads to up to four more reads. The first reply
                        // that is neither decides the row, and if all four fail, the row is false.
                        if (sref == "?" | sref == "")
                        {
                            sref = null;
                            int j = 0;
                            for (j = 0; j < 4; j++)
                            {
                                serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                                Thread.Sleep(100);
                                sref = serialPort1.ReadExisting();
                                sref = sref.Replace("\r", "");
                                sref = sref.Replace("\n", "");
                                if (sref != "?" & sref != "")
                                {
                                    int sref2 = 0,sset = 0;
                                    string ssref,ssset;
                                    // When both sides parse as integers, they are compared after
                                    // an int round trip, so a read of "007" matches a setting of
                                    // "7"; otherwise the strings must match exactly.
                                    if(int.TryParse(sref,out sref2)&& int.TryParse(settingdata[i, 2], out sset))
                                    {
                                        ssref = sref2.ToString();
                                        ssset = sset.ToString();
                                    }
                                    else
                                    {
                                        ssref = sref;
                                        ssset = settingdata[i, 2];
                                    }
                                    if (ssset == ssref)
                                    {
                                        result[i] = true;
                                        break;
                                    }
                                    result[i] = false;
                                    break;
                                }
                            }
                            if (j == 4)
                            {
                                result[i] = false;
                            }
                        }
                        else
                        {
                            // Same normalized compare as in the retry loop, applied to the first
                            // reply.
                            int sref2 = 0, sset = 0;
                            string ssref, ssset;
                            if (int.TryParse(sref, out sref2) && int.TryParse(settingdata[i, 2], out sset))
                            {
                                ssref = sref2.ToString();
                                ssset = sset.ToString();
                            }
                            else
                            {
                                ssref = sref;
                                ssset = settingdata[i, 2];
                            }
                            if (ssset == ssref)
                            {
                                result[i] = true;
                            }
                            else
                            {
                                result[i] = false;
                            }
                        }
                    }
                }
            }
            // Index 1 is sent before closing, after all rows and whatever their results.
            serialPort1.Write(commanddata[1] + "\r\n");
            serialPort1.Close();
            return result;
        }
        /// <summary>
        /// Each row is written and then read
        /// twice, and it counts only if both reads agree and match the value. A whole cycle is
        /// tried up to four times.
        /// </summary>
        public static bool[] wpset2(string port, string speed, string[] commanddata, string[,] settingdata, bool ver, out string serialno)
        {
            bool[] result = new bool[settingdata.GetLength(0)];
            SerialPort serialPort1 = spport(port, speed, commanddata);
            serialPort1.Open();

            serialPort1.Write(commanddata[0] + "\r\n");
            Thread.Sleep(100);
            serialPort1.ReadExisting();
            //シリアルナンバーを取得
            serialPort1.Write(commanddata[8]+"\r\n");
            Thread.Sleep(100);
            serialno = serialPort1.ReadExisting();
            for (int i = 0; i < settingdata.GetLength(0); i++)
            {
                int a;
                if (int.TryParse(settingdata[i, 1], out a) && settingdata[i, 0] == "True")
                {
                    decimal setd, refd;
                    // The two differing placeholders make the loop condition see a mismatch until
                    // a real comparison fills both, and each failed step resets them.
                    string sref = "ABC", sset = "DEF";
                    int rtrcount = 0;
                    // Each cycle writes, checks the acknowledgement, then reads the value twice.
                    // The loop ends on the first cycle where the value matches, or after four
                    // cycles.
                    do
                    {
                        rtrcount++;
                        //モードを設定する
                        serialPort1.Write(commanddata[4] + settingdata[i, 1] + "," + settingdata[i, 2] + "\r\n");
                        Thread.Sleep(200);
                        // A missing acknowledgement ends the cycle early; in a do-while, continue
                        // still checks the condition, so the cycle counts toward the four.
                        if (serialPort1.ReadExisting().Replace("\r", "").Replace("\n", "") != commanddata[10])
                        {
                            sref = "ABC";
                            sset = "DEF";
                            continue;
                        }
                        //値を確認
                        serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                        Thread.Sleep(100);
                        string str1 = serialPort1.ReadExisting();
                        str1 = str1.Replace("\r", "");
                        str1 = str1.Replace("\n", "");
                        serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                        Thread.Sleep(100);
                        string str2 = serialPort1.ReadExisting();
                        str2 = str2.Replace("\r", "");
                        str2 = str2.Replace("\n", "");
                        // Two reads that disagree count as a failed cycle, even if one of them
                        // matches the setting.
                        if (str1 != str2)
                        {
                            sref = "ABC";
                            sset = "DEF";
                        }
                        else
                        {
                            // A decimal compare makes "1.50" equal "1.5".
                            if (decimal.TryParse(settingdata[i, 2], out setd) && decimal.TryParse(str1, out refd))
                            {
                                // When both sides parse, both go through decimal, so "05" and "5"
                                // both become "5"; otherwise the raw strings are compared.
                                sset = setd.ToString();
                                sref = refd.ToString();
                            }
                            else
                            {
                                sset = settingdata[i, 2];
                                sref = str1;
                            }
                        }
                    } while ((sref != sset) && rtrcount < 4);
                    // The state after the last cycle decides the row.
                    if ((sref == sset))
                    {
                        result[i] = true;
                    }
                    else
                    {
                        result[i] = false;
                    }
                }
            }
            serialPort1.Write(commanddata[1] + "\r\n");
            serialPort1.Close();
            return result;
        }
        /// <summary>
        /// Reads back each enabled row without querying the serial number and without checking for
        /// a numeric address. Rows not enabled stay null.
        /// </summary>
        public static string[] rpset(string port, string speed, string[] commanddata, string[,] settingdata)
        {
            string[] result = new string[settingdata.GetLength(0)];
            SerialPort serialPort1 = spport(port, speed, commanddata);
            serialPort1.Open();
            serialPort1.Write(commanddata[0] + "\r\n");
            Thread.Sleep(100);
            serialPort1.ReadExisting();
            for (int i = 0; i < settingdata.GetLength(0); i++)
            {
                if (settingdata[i, 0] == "True")
                {
                    serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                    Thread.Sleep(100);
                    string sref = serialPort1.ReadExisting();
                    sref = sref.Replace("\r", "");
                    sref = sref.Replace("\n", "");
                    // A "?" or empty reply gets up to four more reads. The first usable reply is
                    // stored, and if all four fail, the row gets the error marker string.
                    if (sref == "?" | sref == "")
                    {
                        sref = null;
                        int j = 0;
                        for (j = 0; j < 4; j++)
                        {
                            serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                            Thread.Sleep(100);
                            sref = serialPort1.ReadExisting();
                            sref = sref.Replace("\r", "");
                            sref = sref.Replace("\n", "");
                            if (sref != "?" & sref != "")
                            {
                                result[i] = sref;
                                break;
                            }
                        }
                        // j reaches 4 only when the loop ran out without a break.
                        if (j == 4)
                        {
                            result[i] = "エラー!!";
                        }
                    }
                    else
                    {
                        result[i] = sref;
                    }
                }
            }
            serialPort1.Write(commanddata[1] + "\r\n");
            serialPort1.Close();
            return result;
        }
        /// <summary>
        /// Like the other rpset, but it also stores the untrimmed reply to index 8 as the serial
        /// number, and only rows with an integer address are read. Rows that are disabled or have a
        /// non-integer address stay null.
        /// </summary>
        public static string[] rpset(string port, string speed, string[] commanddata, string[,] settingdata, out string serialno)
        {
            string[] result = new string[settingdata.GetLength(0)];
            SerialPort serialPort1 = spport(port, speed, commanddata);
            serialPort1.Open();
            serialPort1.Write(commanddata[0] + "\r\n");
            Thread.Sleep(100);
            serialPort1.ReadExisting();
            serialPort1.Write(commanddata[8] + "\r\n");
            Thread.Sleep(100);
            serialno = serialPort1.ReadExisting();
            for (int i = 0; i < settingdata.GetLength(0); i++)
            {
                int a;
                if (int.TryParse(settingdata[i, 1], out a))
                {
                    if (settingdata[i, 0] == "True")
                    {
                        serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                        Thread.Sleep(100);
                        string sref = serialPort1.ReadExisting();
                        sref = sref.Replace("\r", "");
                        sref = sref.Replace("\n", "");
                        if (sref == "?" | sref == "")
                        {
                            sref = null;
                            int j = 0;
                            for (j = 0; j < 4; j++)
                            {
                                serialPort1.Write(commanddata[3] + settingdata[i, 1] + "\r\n");
                                Thread.Sleep(100);
                                sref = serialPort1.ReadExisting();
                                sref = sref.Replace("\r", "");
                                sref = sref.Replace("\n", "");
                                if (sref != "?" & sref != "")
                                {
                                    result[i] = sref;
                                    break;
                                }
                            }
                            if (j == 4)
                            {
                                result[i] = "エラー!!";
                            }
                        }
                        else
                        {
                            result[i] = sref;
                        }
                    }
                }
                else
                {
                    result[i] = null;
                }
            }
            // Index 1 and Close end the session after every row has been handled.
            serialPort1.Write(commanddata[1] + "\r\n");
            serialPort1.Close();
            return result;
        }
    }
}

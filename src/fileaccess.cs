/*
 * Reads comma-separated files decoded as Shift_JIS through TextFieldParser. Depending on the
 * method, it returns whole rows, one column, a few fixed cells, or only the last row. Every method
 * opens and disposes its own parser, and the class has no fields, so the methods share no state
 * and can be called in any order. Fixed cells are taken by position: the second row's third field
 * for the model check, and the third and fourth rows' third fields for a serial number and a
 * comment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;



using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;

using System.Threading;
using System.IO.Ports;

namespace ReadWriteLINKSHIP
{
    class fileaccess
    {
        /// <summary>
        /// Returns every row as its own field array, in file order; rows may differ in length, and
        /// an empty file gives an empty list.
        /// </summary>
        public static List<string[]> setdata(string adress)
        {
            List<string[]> initdata = new List<string[]>();
            using TextFieldParser initParser = new TextFieldParser(adress, Encoding.GetEncoding("Shift_JIS"))
            {
                TextFieldType = FieldType.Delimited
            };
            initParser.SetDelimiters(",");
            while (!initParser.EndOfData)
            {
                string[] row = initParser.ReadFields();
                initdata.Add(row);
            }
            return initdata;
        }
        public string[] seteidata(string adress)
        {
            List<string> eidata = new List<string>();
            using TextFieldParser initParser = new TextFieldParser(adress, Encoding.GetEncoding("Shift_JIS"))
            {
                TextFieldType = FieldType.Delimited
            };
            initParser.SetDelimiters(",");
            while (!initParser.EndOfData)
            {
                string[] row = initParser.ReadFields();
                // Rows whose first field is "*" are left out; every other row must have at least
                // four fields, since its fourth field is taken.
                if (row[0] != "*")
                {
                    eidata.Add(row[3]);
                }
            }
            return eidata.ToArray();
        }
        public static string commentget(string setdir, out string serialno)
        {
            using TextFieldParser commentParser = new TextFieldParser(setdir, Encoding.GetEncoding("Shift_JIS"))
            {
                TextFieldType = FieldType.Delimited
            };
            commentParser.SetDelimiters(",");
            // The first two reads only step past rows; the third row supplies the serial number
            // and the fourth row the returned value.
            string[] row = commentParser.ReadFields();
            row = commentParser.ReadFields();
            row = commentParser.ReadFields();
            // This lookup sits outside the try, so a missing or short third row throws to the
            // caller instead of giving null.
            serialno = row[2];
            row = commentParser.ReadFields();
            // A missing or short fourth row makes the lookup throw, and any exception here gives
            // null.
            try
            {
                return row[2];
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public static bool katashikicheck(string setdir, string modelname, ref string filemodelname)
        {
            using TextFieldParser commentParser = new TextFieldParser(setdir, Encoding.GetEncoding("Shift_JIS"))
            {
                TextFieldType = FieldType.Delimited
            };
            commentParser.SetDelimiters(",");
            // Only the second row is checked. Its third field is handed back through filemodelname
            // even when it differs, and the compare is exact and case-sensitive.
            string[] row = commentParser.ReadFields();
            row = commentParser.ReadFields();
            Thread.Sleep(100);
            // A short or missing second row is caught below and gives false.
            try
            {
                filemodelname = row[2];
                if (row[2] == modelname)
                {
                    return true;
                }
            }
            catch(IndexOutOfRangeException ex)
            {
                return false;
            }
            catch(NullReferenceException ex)
            {
                return false;
            }
            return false;
        }
        public static string[] initdataget(string adress)
        {
            using TextFieldParser commentParser = new TextFieldParser(adress, Encoding.GetEncoding("Shift_JIS"))
            {
                TextFieldType = FieldType.Delimited
            };
            commentParser.SetDelimiters(",");
            string[] row;

            // Holds the first field of each row. The file may have at most ten rows, since an
            // eleventh would index past the array, and slots after the last row stay null.
            string[] readdata = new string[10];
            int i = 0;
            while (!commentParser.EndOfData)
            {
                row = commentParser.ReadFields();
                readdata[i] = row[0];
                i++;
            }
            return readdata;
        }
        public string[] commandget(string adress)
        {
            //ファイルのパス
            adress = Path.Combine(adress, "command.csv");
            //TextFieldParserオブジェクトを取得する
            using TextFieldParser parser = new TextFieldParser(adress, Encoding.GetEncoding("Shift_JIS"))
            {
                TextFieldType = FieldType.Delimited
            };
            //区切り文字を「,」にする
            parser.SetDelimiters(",");

            // Each read replaces the array, so only the last row comes back; an empty file gives
            // this thirty-slot array of nulls.
            string[] row = new string[30];
            //ストリームの末尾に達するまで繰り返す
            while (!parser.EndOfData)
            {
                //フィールドを読み込む
                row = parser.ReadFields();
            }
            return row;
        }
        public string[] speedget(string adress)
        {
            //ファイルのパス
            adress = Path.Combine(adress, "speed.csv");
            //TextFieldParserオブジェクトを取得する
            using TextFieldParser parser = new TextFieldParser(adress, Encoding.GetEncoding("Shift_JIS"))
            {
                TextFieldType = FieldType.Delimited
            };
            //区切り文字を「,」にする
            parser.SetDelimiters(",");

            // As in commandget, only the final row is returned, and an empty file gives ten nulls.
            string[] row = new string[10];
            //ストリームの末尾に達するまで繰り返す
            while (!parser.EndOfData)
            {
                //フィールドを読み込む
                row = parser.ReadFields();
            }
            return row;
        }
    }
}

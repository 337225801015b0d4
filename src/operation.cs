/*
 * Compares values read back from a device with the values meant for it, and compares data rows
 * against the first row column by column. Both methods only work on arrays passed in. The first
 * updates and returns the caller's flag array, and the second builds one mark per column plus a
 * list of mismatch positions.
 */
using System;
using System.Collections.Generic;

namespace ReadWriteLINKSHIP
{
    class operation
    {
        public static bool[] rpwphikakusuru(string[,] predata, string[] rpdata, bool[] kakikomikekka)
        {
                for (int i = 0; i < predata.GetLength(0); i++)
                {
                    // A row stays true only if it is enabled ("True" in column 0), was already
                    // true, and its read-back integer equals column 2. If either side is not an
                    // integer, the flag keeps its old value.
                    if (predata[i, 0] == "True" && kakikomikekka[i])
                    {
                        int a, b;
                        if (int.TryParse(rpdata[i], out a) && int.TryParse(predata[i, 2], out b))
                        {
                            if (a == b)
                            {
                                kakikomikekka[i] = true;
                            }
                            else
                            {
                                kakikomikekka[i] = false;
                            }
                        }
                    }
                    else
                    {
                        kakikomikekka[i] = false;
                    }
                }
                return kakikomikekka;
        }
        public static string[] syougoukekka(out List<Tuple<int, int>> ichi, List<string[]> data, List<string[]> stdta)
        {
            string[] syougou = new string[data[0].Length];
            List<Tuple<int, int>> sng = new List<Tuple<int, int>>();

            for (int i = 0; i < data.Count; i++)
            {
                // The j-th setting row describes the j-th data column, so every data row needs at
                // least stdta.Count fields.
                for (int j = 0; j < stdta.Count; j++)
                {
                    int std;
                    int inop = 0;
                    // Bit 1 of column 6 marks a column that is not compared. For 6 (binary 110), 6
                    // & 2 = 2, shifted right gives 1, so the mark is " - ". For 5, the result is 0
                    // and the column is compared.
                    if (int.TryParse(stdta[j][6], out std))
                    {
                        inop = (std & 0b10) >> 1;
                    }
                    if (inop == 1)
                    {
                        syougou[j] = " - ";
                        continue;
                    }
                    int originalnum, newnum;
                    // Integers are compared by value, so "007" matches "7"; other text must match
                    // exactly. Row 0 is the reference and never mismatches itself, and each
                    // mismatching row adds one (column, row) pair.
                    if (int.TryParse(data[0][j], out originalnum) && int.TryParse(data[i][j], out newnum))
                    {
                        if (originalnum != newnum)
                        {
                            syougou[j] = "×";
                            sng.Add(new Tuple<int, int>(j, i));
                        }
                    }
                    else
                    {
                        if (data[0][j] != data[i][j])
                        {
                            syougou[j] = "×";
                            sng.Add(new Tuple<int, int>(j, i));
                        }
                    }
                }
            }
            // Columns neither skipped nor mismatched in any row are marked "○".
            for (int i = 0; i < stdta.Count; i++)
            {
                if (syougou[i] == null)
                {
                    syougou[i] = "○";
                }
            }
            ichi = sng;
            return syougou;
        }
        
    }
}

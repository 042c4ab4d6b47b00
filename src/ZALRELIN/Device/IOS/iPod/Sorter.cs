/*
 * Sorts items by a display string using a character-class order. Names are trimmed, blank names go
 * last, and the rest are compared one character position at a time. CustomComparer classifies each
 * character through GetCharRepresent. Latin letters and Chinese ideographs are compared with
 * culture-aware comparison, and all other characters by class and then by code value. Comparetor
 * wraps a plain string so it can be handed to the comparer as an IComparetor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZALRELIN.Device.IOS.MobileDevice;

namespace ZALRELIN.Device.IOS.iPod
{
    class SortMethod
    {
    }

    class Comparetor:IComparetor
    {
        private string sorttitle;

        public Comparetor(string stitle)
        {
            this.sorttitle = stitle;
        }

        public string SortName
        {
            get
            {
                return this.sorttitle;
            }
            set
            {
                this.sorttitle = value;
            }
        }
    }

    class CustomComparer : IComparer<IComparetor>
    {
        Regex regex;

        public CustomComparer()
        {
            // Matches one or more characters in the range 一 to 龥, which tells Chinese ideographs
            // apart from other characters above code 255.
            this.regex = new Regex("^[一-龥]+$");
        }

        //获得字符表示
        private int GetCharRepresent(char ch)
        {
            //标点符号类的字符
            if (char.IsPunctuation(ch) || char.IsSeparator(ch) || char.IsSymbol(ch))
            {
                // Classes used by Compare, from lowest to highest: 0 Latin letters, 1 Chinese
                // ideographs, 2 other wide characters, 3 digits, 4 punctuation, symbols and the
                // rest. Punctuation is tested first, so a Chinese punctuation mark gets class 4,
                // not 1.
                return 4;
            }
            //ch为汉字
            else if (ch > 255)
            {
                string s = ch.ToString();

                bool ischinese = this.regex.IsMatch(s);

                if (!ischinese)
                {
                    // Wide characters that are not ideographs and not punctuation or symbols, such
                    // as kana, land in class 2.
                    return 2;
                }
                else
                {
                    return 1;
                }

            }
            //ASCll码(0--255)
            else if (ch <= 255)
            {
                //是否字母(包括大小写)
                if (char.IsLetter(ch))
                {
                    return 0;
                }
                //是否0--9
                else if (char.IsNumber(ch))
                {
                    return 3;
                }
                //其他                
                else
                {
                    return 4;
                }
            }
            else
            {
                throw new ArgumentException(ch.ToString());
            }

        }

        public int Compare(IComparetor x,IComparetor y)
        {
            // A null or empty SortName becomes an empty string, and leading and trailing
            // whitespace is removed before any comparison.
            string s1 = string.IsNullOrEmpty(x.SortName) ? "" : x.SortName.Trim();
            string s2=string.IsNullOrEmpty(y.SortName) ? "" : y.SortName.Trim();

            // Blank names sort after non-blank ones, so empty titles collect at the end of an
            // ascending sort.
            if(string.IsNullOrEmpty(s1.Trim())&&!string.IsNullOrEmpty(s2.Trim()))
            {
                return 1;
            }
            else if(!string.IsNullOrEmpty(s1.Trim())&&string.IsNullOrEmpty(s2.Trim()))
            {
                return -1;
            }
            else if(string.IsNullOrEmpty(s1.Trim())&&string.IsNullOrEmpty(s2.Trim()))
            {
                return 0;
            }

            if (s1 == s2)
            {
                return 0;
            }
            
            int len = s1.Length >= s2.Length ? s1.Length : s2.Length;
            for (int i = 0; i < len; i++)
            {
                // When one string is a prefix of the other, the shorter one sorts first; for
                // example, "ab" against "abc" reaches index 2 and returns -1.
                if (s1.Length < (i + 1))
                {
                    return -1;
                }
                if (s2.Length < (i + 1))
                {
                    return 1;
                }
                string str1 = s1[i].ToString();
                string str2 = s2[i].ToString();

                // A space inside the name sorts before any other character at the same position.
                if ((str1 == " ") && (str2 != " "))
                {
                    return -1;
                }
                if ((str1 != " ") && (str2 == " "))
                {
                    return 1;
                }

                int representA = GetCharRepresent(s1[i]);
                int representB = GetCharRepresent(s2[i]);

                // Letters and ideographs are ranked together by culture-sensitive string.Compare
                // instead of by class; an equal result moves on to the next position.
                if (((representA == 0) || (representA == 1)) && ((representB == 0) || (representB == 1)))
                {
                    int charRes = string.Compare(str1, str2);
                    if (charRes == 0)
                    {
                        continue;
                    }
                    return charRes;
                }

                // Otherwise the lower class comes first; for example, "1abc" against "abc"
                // compares class 3 with class 0 and returns 1, so names starting with a digit
                // follow names starting with a letter.
                if (representA > representB)
                {
                    return 1;
                }
                else if (representA < representB)
                {
                    return -1;
                }

                // Two characters of the same class outside letters and ideographs are ordered by
                // UTF-16 code value.
                int res = string.CompareOrdinal(str1, str2);

                if (res != 0)
                {
                    return res;
                }
            }
            return 0;
        }
    }
}

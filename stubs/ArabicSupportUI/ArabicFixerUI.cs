// Stand-in for the outside Arabic text shaper (ArabicSupportUI): a small working
// replacement, written from its callers. Shapes Arabic letters into their
// presentation forms (U+FE70-U+FEFF), makes lam-alef ligatures, wraps at spaces
// and reverses each line so a left-to-right renderer shows right-to-left text.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupportUI
{
    public static class ArabicFixerUI
    {
        // Number of presentation forms per letter U+0621..U+064A (isolated, final,
        // initial, medial are consecutive from U+FE80); 0 = not shaped.
        const string Table = "122224242444442222444444440000004444444224";
        const string Alefs = "\u0622\u0623\u0625\u0627";

        public static string FixByLength(string text, bool showTashkeel, bool useHinduNumbers, int length)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            var clean = new StringBuilder();
            foreach (char c in text)
            {
                if (!showTashkeel && IsMark(c))
                {
                    continue;
                }
                clean.Append(useHinduNumbers && c >= '0' && c <= '9' ? (char)(c + 0x630) : c);
            }
            var lines = new List<string>();
            string line = null;
            foreach (string word in clean.ToString().Split(' '))
            {
                if (line == null)
                {
                    line = word;
                }
                else if (line.Length + 1 + word.Length > length)
                {
                    lines.Add(Reverse(Shape(line)));
                    line = word;
                }
                else
                {
                    line += " " + word;
                }
            }
            lines.Add(Reverse(Shape(line)));
            return string.Join("\n", lines);
        }

        static bool IsMark(char c)
        {
            return c >= '\u064B' && c <= '\u0652';
        }

        static int Forms(char c)
        {
            return c == '\u0640' ? 4 : c > '\u0620' && c < '\u064B' ? Table[c - 0x621] - '0' : 0;
        }

        static bool IsRtl(char c)
        {
            return (c >= '\u0590' && c < '\u0900' || c >= '\uFB1D' && c < '\uFF00') && !char.IsDigit(c);
        }

        static bool IsLtr(char c)
        {
            return char.IsLetterOrDigit(c) && !IsRtl(c);
        }

        static string Shape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int n = Forms(c);
                if (n == 0 || c == '\u0640')
                {
                    sb.Append(c);
                    continue;
                }
                int p = i - 1, q = i + 1;
                while (p >= 0 && IsMark(s[p]))
                {
                    p--;
                }
                while (q < s.Length && IsMark(s[q]))
                {
                    q++;
                }
                bool joinPrev = n > 1 && p >= 0 && Forms(s[p]) == 4;
                int alef = c == '\u0644' && q < s.Length ? Alefs.IndexOf(s[q]) : -1;
                if (alef >= 0)
                {
                    // Lam-alef ligature; marks between the two letters follow it.
                    sb.Append((char)(0xFEF5 + 2 * alef + (joinPrev ? 1 : 0)));
                    sb.Append(s, i + 1, q - i - 1);
                    i = q;
                    continue;
                }
                bool joinNext = n == 4 && q < s.Length && Forms(s[q]) > 1;
                int form = 0xFE80;
                for (int k = 0x621; k < c; k++)
                {
                    form += Table[k - 0x621] - '0';
                }
                sb.Append((char)(form + (joinPrev ? 1 : 0) + (joinNext ? 2 : 0)));
            }
            return sb.ToString();
        }

        // Reverses a shaped line, keeping each letter before its marks and runs of
        // Latin letters and digits (with what lies between them) in reading order.
        static string Reverse(string s)
        {
            var sb = new StringBuilder();
            for (int i = s.Length - 1; i >= 0; i--)
            {
                int j = i;
                while (j > 0 && IsMark(s[j]))
                {
                    j--;
                }
                int marks = j + 1, start = j;
                for (int k = j; k >= 0 && !IsRtl(s[k]); k--)
                {
                    if (IsLtr(s[k]))
                    {
                        start = k;
                    }
                }
                if (IsLtr(s[j]))
                {
                    sb.Append(s, start, j - start + 1);
                    j = start;
                }
                else
                {
                    sb.Append(s[j]);
                }
                sb.Append(s, marks, i + 1 - marks);
                i = j;
            }
            return sb.ToString();
        }
    }
}

/*
 * Recovers HTML from RTF that encapsulates it. GetSource reads the font table and ANSI code page,
 * skips to the first '<', then splits the rest into tokens: control words, text runs and single
 * delimiters. Text is encoded into the word buffer in the current code page, and text between
 * \htmlrtf and \htmlrtf0 is dropped. Each \f token flushes word to UTF-16 in outputStr before
 * switching code page. pos, the tables and the buffers are never reset, so an instance serves one
 * GetSource call; a second getCP would also add keys 0 and 2 again, which Dictionary.Add rejects.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Text;
using System.Collections.Generic;

namespace Ralrilor.Digest
{
    class MsgRTFParser
    {
        int pos = 0;
        /// <summary>
        /// True after text has been written and false after a control word; it decides whether the
        /// next space is output or eaten as the control word's delimiter.
        /// </summary>
        bool spaceCopy = false;
        MemoryStream outputStr = new MemoryStream();
        MemoryStream word = new MemoryStream();
        public Dictionary<string, int> charSets = new Dictionary<string, int>();
        public Dictionary<int, int> codePages = new Dictionary<int, int>();
        int curCP = 1252;
        StringBuilder tag = new StringBuilder();
        bool mayCopy = true;

        /// <summary>
        /// Maps charset numbers from \fcharset to the code page numbers given to
        /// Encoding.GetEncoding; keys 0 and 2 are filled later by getCP from \ansicpg.
        /// </summary>
        public MsgRTFParser()
        {
            codePages.Add(1, 0);
            codePages.Add(77, 10000);
            codePages.Add(78, 10001);
            codePages.Add(79, 10003);
            codePages.Add(83, 10005);
            codePages.Add(84, 10004);
            codePages.Add(85, 10006);
            codePages.Add(86, 10081);
            codePages.Add(87, 10021);
            codePages.Add(88, 10029);
            codePages.Add(89, 10007);
            codePages.Add(128, 932);
            codePages.Add(129, 949);
            codePages.Add(130, 1361);
            codePages.Add(134, 936);
            codePages.Add(136, 950);
            codePages.Add(161, 1253);
            codePages.Add(162, 1254);
            codePages.Add(163, 1258);
            codePages.Add(177, 1255);
            codePages.Add(178, 1256);
            codePages.Add(186, 1257);
            codePages.Add(204, 1251);
            codePages.Add(222, 874);
            codePages.Add(238, 1250);
            codePages.Add(254, 437);
            codePages.Add(255, 850);
        }

        void getCP(byte[] data)
        {
            string fcs;
            int cs;
            foreach (Match m in Regex.Matches(Encoding.ASCII.GetString(data), "({\\\\f\\d+\\\\\\w+\\s\\\\\\w+\\\\fcharset\\d+|{\\\\f\\d+\\\\\\w+\\\\fcharset\\d+)"))
            {
                // Only entries with exactly two numbers are kept. {\f1\fswiss\fcharset204 stores
                // charSets["\f1"] = 204, while the form with a space and an extra numbered control
                // such as \fprq2 has three numbers and is skipped. The first entry for a font
                // wins.
                if(Regex.Matches(m.Value, "\\d+").Count==2)
                {
                    fcs = Regex.Matches(m.Value, "\\\\f\\d+")[0].Value;
                    cs = Convert.ToInt32(Regex.Matches(m.Value, "\\d+")[1].Value);
                    if (!charSets.ContainsKey(fcs))
                        charSets.Add(fcs, cs);
                }
            }

            // Without \ansicpg the inner match is empty, and Convert.ToInt32 throws
            // FormatException on the empty string.
            codePages.Add(0, Convert.ToInt32(Regex.Match(Regex.Match(Encoding.ASCII.GetString(data), "\\\\ansicpg\\d+").Value, "\\d+").Value));
            codePages.Add(2, Convert.ToInt32(Regex.Match(Regex.Match(Encoding.ASCII.GetString(data), "\\\\ansicpg\\d+").Value, "\\d+").Value));
        }

        void append2Out(string Text)
        {
            if (Text == " ")
            {
                Encoding en = Encoding.GetEncoding(curCP);
                word.Write(en.GetBytes(" "), 0, en.GetBytes(" ").Length);
                spaceCopy = true;
                return;
            }

            if (Text.StartsWith("\\'") & mayCopy)
            {
                // \'hh writes byte hh unchanged, and any text glued after it is encoded in curCP:
                // \'e9t adds byte 0xE9, then t.
                word.WriteByte(byte.Parse(Text.Substring(2, 2), System.Globalization.NumberStyles.HexNumber));
                if (Text.Length > 4)
                {
                    Encoding en = Encoding.GetEncoding(curCP);
                    word.Write(en.GetBytes(Text.Substring(4)), 0, en.GetBytes(Text.Substring(4)).Length);
                }
                spaceCopy = true;
                return;
            }

            // Any token starting with \f flushes, including \fs24. The bytes in word were encoded
            // in the old code page, so the flush must precede the switch. A font missing from
            // charSets leaves curCP as is, while a nonzero charset absent from codePages sets
            // curCP to 0.
            if (Text.StartsWith("\\f"))
            {
                Encoding en = Encoding.GetEncoding(curCP);
                byte[] data = new byte[(int)word.Position];
                int len = (int)word.Position;
                // word is rewound, not cleared; only bytes before Position are read, so stale
                // bytes beyond it are ignored.
                word.Position = 0;
                word.Read(data, 0, len);
                byte[] bt = Encoding.Convert(en, Encoding.Unicode, data);
                outputStr.Write(bt, 0, bt.Length);
                word.Position = 0;
                int charset;
                charSets.TryGetValue(Text, out charset);
                if (charset != 0)
                    codePages.TryGetValue(charset, out curCP);
                spaceCopy = false;
                return;
            }
            if (Text.StartsWith("\\"))
            {
                spaceCopy = false;
                return;
            }

            if (mayCopy)
            {
                Encoding en = Encoding.GetEncoding(curCP);
                byte[] str = en.GetBytes(Text);
                word.Write(str, 0, str.Length);
                spaceCopy = true;
                return;
            }
        }

        public byte[] GetSource(byte[] RtfData)
        {
            getCP(RtfData);
            string str = Encoding.ASCII.GetString(RtfData);
            // pos ends at the first '<', or at the end of the string when there is none, which
            // leaves no tokens to read.
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '<' )
                    break;
                pos++;
            }
            // This first flush is empty and only sets curCP from the charset of font \f0.
            append2Out("\\f0");

            while (pos < str.Length - 1)
            {
                tag.Append(str[pos]);
                // Braces and line breaks form one-character tokens that are discarded. A space
                // right after a control word also forms one, which the " " case below swallows as
                // the delimiter while setting spaceCopy.
                if (tag[0] == '{' | tag[0] == '}' | tag[0] == '\n' | tag[0] == '\r')
                {
                    pos++;
                }
                else if (tag[0] == ' ' & !spaceCopy)
                {
                    pos++;
                }
                else
                {
                    pos++;
                    // Other tokens grow until the next character is a delimiter, so a control word
                    // stops at the next backslash or space. A space seen while spaceCopy is true
                    // prefixes the following text run.
                    if (pos < str.Length - 1 & !(str[pos] == '\\') & !(str[pos] == '{') & !(str[pos] == '}') & !(str[pos] == '<') & !(str[pos] == '>') & !(str[pos] == '\n') & !(str[pos] == '\r') & !(str[pos] == ' ') & !(str[pos] == '"'))
                    {
                        continue;
                    }
                }
                if (tag.ToString() == "{" | tag.ToString() == "}" | tag.ToString() == "\n" | tag.ToString() == "\r") { }
                else
                {
                    switch (tag.ToString())
                    {
                        case "\\par":
                            Encoding en;
                            string rn;
                            byte[] btn;
                            en = Encoding.GetEncoding(curCP);
                            rn = "\n" + '\r';
                            btn = Encoding.Convert(Encoding.ASCII, en, Encoding.ASCII.GetBytes(rn));
                            word.Write(btn, 0, btn.Length);
                            spaceCopy = false;
                            break;
                        case "\\tab":
                            append2Out(" ");
                            spaceCopy = false;
                            break;
                        case " ":
                            if (spaceCopy)
                            {
                                append2Out(" ");
                                break;
                            }
                            else
                            {
                                spaceCopy = true;
                                break;
                            }
                        case "\\htmlrtf":
                            // Text and hex escapes are not copied between \htmlrtf and \htmlrtf0,
                            // but spaces and \f flushes still happen.
                            mayCopy = false; 
                            spaceCopy = false;
                            break;
                        case "\\htmlrtf0":
                            mayCopy = true;
                            spaceCopy = false;
                            break;
                        default:
                            append2Out(tag.ToString());
                            break;
                    }
                }
                tag = new StringBuilder();
            }

            // The closing \f0 flushes whatever is left in word.
            append2Out("\\f0");
            byte[] output = new byte[(int)outputStr.Length];
            outputStr.Position = 0;
            outputStr.Read(output, 0, (int)outputStr.Length);
            string code = Encoding.Unicode.GetString(output);
            // Output without </html> is wrapped in <html><body>...</body></html>; empty output
            // stays empty.
            if (!code.Contains("</html>") & output.Length>0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<html><body>");
                sb.Append(code);
                sb.Append("</body></html>");
                output = Encoding.Unicode.GetBytes(sb.ToString());
            }
            string txt = Encoding.Unicode.GetString(output);
            // Removes alt attributes with non-empty double-quoted values: <img alt="logo" src=x>
            // becomes <img  src=x>.
            txt = Regex.Replace(txt, "alt=\\u0022[^\\u0022]+\\u0022", "");
            return Encoding.Unicode.GetBytes(txt);
        }
    }
}

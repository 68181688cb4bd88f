/*
 * Rewrites a source file so that each member under a label line such as "public:" carries that
 * word as a prefix, and returns the result as an ASCII byte stream. KeywordSpreading reads the
 * file and has ParseOutComments blank out comments while keeping every line in place. It then
 * scans the cleaned lines to track the active label and brace depth, and adds the recorded
 * prefixes to the raw lines. Both splits must keep the same line indices for this to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace TELNETRA.ZENDELIA.Controller {
    internal static class KeywordParser {
        /// <summary>
        /// Only a label whose text exactly matches one of these words is written onto member lines;
        /// other labels still open a section and are tracked, but add nothing.
        /// </summary>
        internal static string[] KEYWORDS = { "abstract", "protected", "sealed", "public", "virtual", "base", "readonly", "override", "extern", "static", "const", "internal", "private" };

        /// <summary>
        /// Line is a zero-based index into the array produced by splitting the file on '\n'.
        /// </summary>
        internal class KeyLine {
            internal KeyLine(string keyword, int line) {
                KeyWord = keyword;
                Line = line;
            }

            internal string KeyWord {
                get; set;
            }

            internal int Line {
                get; set;
            }
        }

        private static string ParseOutComments(string text) {
            string result = "";
            // Splitting on the two '\n' characters is a split on '\n' alone, so each piece of a
            // CRLF file keeps its trailing '\r'.
            string[] single_comments = text.Split("\n\n".ToCharArray());
            foreach (string li in single_comments) {
                int comment = li.IndexOf("//");
                if (comment != -1) {
                    // Each piece gets back exactly one '\n', so the cleaned text splits into the
                    // same line indices as the raw text, plus one empty trailing piece.
                    result += li.Substring(0, comment) + "\r\n";
                } else {
                    result += li + "\n";
                }
            }
            int startIndex = result.IndexOf("/*");
            while (startIndex != -1) {
                int endIndex = result.IndexOf("*/", startIndex + 1);
                if (endIndex == -1) {
                    endIndex = result.Length;
                }
                char[] chars = result.ToCharArray();
                for (int i = startIndex; i < endIndex; i++) {
                    // Line breaks are kept so that multi-line comments do not shift line
                    // numbering.
                    if (chars[i] != '\r' && chars[i] != '\n') {
                        chars[i] = ' ';
                    }
                }
                result = "";
                foreach (char li in chars) {
                    result += li;
                }
                startIndex = result.IndexOf("/*");
            }
            return result;
        }

        /// <summary>
        /// Returns an InputStream in Byte Format 
        /// </summary>
        public static Stream KeywordSpreading(string fileName) {
            var lines_to_insert = new List<KeyLine>();
            var file_reader = File.OpenText(fileName);
            string text = file_reader.ReadToEnd();
            file_reader.Close();
            // The prefixes are later added to these raw lines, not the cleaned ones, so comments
            // survive in the output.
            string[] lines = text.Split("\n\n".ToCharArray());
            text = ParseOutComments(text);
            // The bottom entry is the active label's line, with one entry above it per '{' opened
            // since; a count of 1 means directly in the section and 2 means one brace deeper.
            var unclosed = new Stack<int>();
            string unclosed_keyWord = "";
            string[] unclosed_lines = text.Split("\n\n".ToCharArray());
            for (int ll = 0; ll < unclosed_lines.Length; ll++) {
                string line = unclosed_lines[ll];
                if (line.Trim() != "") {
                    int start_of_unclosed = line.IndexOf(":");
                    int start_of_class_inherit = line.IndexOf("::");
                    // When the first ':' is the start of "::", the line is a scope qualifier, not
                    // a section label. Only a line that ends in that ':' is a label, and the case
                    // and default labels of a switch are not sections; every other line has its
                    // braces counted.
                    string label = start_of_unclosed == -1 ? "" : line.Substring(0, start_of_unclosed).Trim();
                    if (start_of_unclosed != -1 && start_of_class_inherit != start_of_unclosed && line.Substring(start_of_unclosed + 1).Trim().Length == 0
                        && !label.StartsWith("case ") && label != "default") {
                        // Given the condition above, the text after the colon is always empty
                        // here, so this branch always takes the label and restarts the stack.
                        string keyWord = line.Substring(start_of_unclosed + 1, line.Length - start_of_unclosed - 1).Trim();
                        if (keyWord.Length == 0) {
                            unclosed_keyWord = line.Substring(0, start_of_unclosed).Trim();
                            unclosed.Clear();
                            unclosed.Push(ll);
                        }
                    } else if (line.Replace("\r", "").Replace("\n", "").Trim() != "") {
                        char[] chars = line.ToCharArray();
                        for (int i = 0; i < chars.Length; i++) {
                            char c = chars[i];
                            if (c == '{') {
                                if (unclosed_keyWord != "")
                                    unclosed.Push(ll);
                            }
                            if (c == '}') {
                                if (unclosed_keyWord != "")
                                    unclosed.Pop();
                                // The stack empties only when a '}' pops the label entry itself,
                                // which ends the section.
                                if (unclosed.Count == 0) {
                                    unclosed_keyWord = "";
                                }
                            }
                        }

                        // && binds before ||. After "public:", the line "  void F() {" pushes the
                        // count to 2 and its '{' sits at trimmed index 9, so it is marked; a body
                        // line at count 2 without '{' is not, and a lone "}" back at count 1 fails
                        // the first test.
                        if (unclosed.Count == 1 && !(line.Contains("}") && !line.Contains("{")) || unclosed.Count == 2 && line.Trim().IndexOf("{") > 2) {
                            if (KEYWORDS.Contains(unclosed_keyWord)) {
                                lines_to_insert.Add(new KeyLine(unclosed_keyWord, ll));
                            }
                        }
                    }
                }
            }

            foreach (KeyLine li in lines_to_insert) {
                // The word and a space go before the line's own indentation, so "  int x;" becomes
                // "public   int x;".
                lines[li.Line] = li.KeyWord + " " + lines[li.Line];
            }

            // Each line loses the carriage return the split left on it, and no line is added
            // after the last one.
            string final_text = String.Join(Environment.NewLine, lines.Select(line => line.TrimEnd('\r')));
            // Encoding.ASCII turns any non-ASCII character into '?'; the returned stream starts at
            // position 0.
            Byte[] byteArr = System.Text.Encoding.ASCII.GetBytes(final_text);
            var memory_stream = new System.IO.MemoryStream(byteArr);
            return memory_stream;
        }
    }
}

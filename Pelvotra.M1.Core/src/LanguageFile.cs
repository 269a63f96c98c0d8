using System;
using System.Collections.Generic;
using System.IO;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// One language file (LF\*.lf): the texts a device sends in that language, by number, and the
    /// command words it answers to. The file is plain text:
    ///   [Entries]            then lines  number=text   (the texts, in lower case as they are matched)
    ///   [Commands]           then lines  number=text
    /// Empty lines and lines starting with ';' are skipped. The language's name is the file's name
    /// without its extension (e.g. "English" for English.lf).
    /// </summary>
    public class LanguageFile
    {
        /// <summary>
        /// Numbers of the [Commands] lines the servers look up.
        /// </summary>
        public enum eCommands
        {
            Channel1Counter = 1,
        }

        private const string kEntriesSection = "[Entries]";
        private const string kCommandsSection = "[Commands]";

        private string _sName;
        private string _sFilePath;
        private Dictionary<int, string> _dEntries = new Dictionary<int, string>();
        private Dictionary<int, string> _dCommands = new Dictionary<int, string>();

        /// <summary>
        /// Reads the file; throws when it can't be read or holds a line that is no "number=text".
        /// </summary>
        public LanguageFile(string sFilePath)
        {
            _sFilePath = sFilePath;
            _sName = Path.GetFileNameWithoutExtension(sFilePath);

            Dictionary<int, string> dSection = null;
            int nLine = 0;
            foreach (string sRawLine in File.ReadAllLines(sFilePath))
            {
                nLine++;
                string sLine = sRawLine.Trim();
                if (sLine.Length == 0 || sLine.StartsWith(";"))
                {
                    continue;
                }
                if (sLine.Equals(kEntriesSection, StringComparison.OrdinalIgnoreCase))
                {
                    dSection = _dEntries;
                    continue;
                }
                if (sLine.Equals(kCommandsSection, StringComparison.OrdinalIgnoreCase))
                {
                    dSection = _dCommands;
                    continue;
                }

                int nPos = sLine.IndexOf('=');
                int nKey;
                if (dSection == null || nPos <= 0 || !int.TryParse(sLine.Substring(0, nPos).Trim(), out nKey))
                {
                    throw new FormatException(string.Format("Invalid line {0} in language file {1}", nLine, sFilePath));
                }
                dSection[nKey] = sLine.Substring(nPos + 1);
            }
        }

        public string Name
        {
            get { return _sName; }
        }

        public string FilePath
        {
            get { return _sFilePath; }
        }

        public Dictionary<int, string> Entries
        {
            get { return _dEntries; }
        }

        public Dictionary<int, string> Commands
        {
            get { return _dCommands; }
        }
    }
}

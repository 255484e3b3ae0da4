/*
 * Wraps the dirquota.exe command-line tool in two directions. ApplyQuota writes one directory's
 * quota by running "Quota Add" or "Quota Modify". The static Quotas property runs "Quota List" and
 * parses its text output back into DirQuota objects. ApplyQuota reads Quotas first to choose
 * between add and modify, so each apply starts the tool twice. The parser walks the output one
 * block at a time and matches each line's label against tables of localized strings, so several OS
 * languages are read. A block that breaks the expected line sequence is logged at tracing level
 * and left out of the result; the caller is not told.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace IXVEVO.Utility
{
	/// <summary>
	/// This is a wrapper around the dirquota.exe windows utility.  
	/// </summary>
	public class DirQuota : IPathname
    {
        #region Fields

        /// <summary>
        /// Expanded once, when the type is initialised, from the Windows directory variable.
        /// IsDirQuotaAvailable and every run of the tool use this same path.
        /// </summary>
        static readonly string DIRQUOTA_PATH = Environment.ExpandEnvironmentVariables(@"%windir%\system32\dirquota.exe");
        /// <summary>
        /// That is two minutes. It is passed to every run of the tool, for listing as well as for
        /// adding or modifying.
        /// </summary>
        private const int DIRQUOTA_TIMEOUT = 120000; //milliseconds

        private string m_path;
        /// <summary>
        /// Through the Status setter this can only hold Enabled or Disabled. Rebuilding arrives
        /// only from parsed list output, which the parser writes straight into this field.
        /// </summary>
        private QuotaStatus m_status;
        private QuotaType m_type;
        private Capacity m_limit;
        /// <summary>
        /// m_used and m_peak have no public setters; only the list parser fills them.
        /// </summary>
        private Capacity m_used;
        private Capacity m_peak;
        /// <summary>
        /// Percentages read from the thresholds section, in the order they were listed. It is never
        /// null because both constructors create it.
        /// </summary>
        private IList<short> m_warningThresholds;
        #endregion

        #region Public Methods
		/// <summary>
		/// Constructor for DirQuota.  Private so that it cannot be constructed without a path.
		/// </summary>
		private DirQuota()
		{
			// The list parser builds quotas through this constructor and assigns m_path directly
			// once it has read the path line.
			m_warningThresholds = new List<short>();
		}

		/// <summary>
		/// Constructor for DirQuota.
		/// </summary>
		/// <param name="path"></param>
		public DirQuota(string path)
		{
			// Any string is accepted here; ApplyQuota rejects a path that contains a double quote
			// when it runs.
			m_path = path;
			m_warningThresholds = new List<short>();
		}

        /// <summary>
        /// The path on which the quota is set.
        /// </summary>
        public string Path
        {
            get { return this.m_path; }
        }

        /// <summary>
        /// The storage status of the quota.
        /// </summary>
        public QuotaStatus Status
        {
            get { return this.m_status; }
            set
            {
                // Only Enabled and Disabled pass. The parser stores Rebuilding through the field
                // so that it gets past this check.
                if (value != QuotaStatus.Enabled && value != QuotaStatus.Disabled)
                    throw new HPArgumentOutOfRangeException();

                this.m_status = value;
            }
        }

        /// <summary>
        /// The type of the quota.
        /// </summary>
        public QuotaType Type
        {
            get { return this.m_type; }
            set
            {
                // Only Hard and Soft pass; any other enum value throws.
                if (value != QuotaType.Hard && value != QuotaType.Soft)
                    throw new HPArgumentOutOfRangeException();

                this.m_type = value;
            }
        }

        /// <summary>
        /// The quota limit.
        /// </summary>
        public Capacity Limit
        {
            get { return this.m_limit; }
            // No check is made here. The parser discards listed limits under 1 KB, and ApplyQuota
            // sends this value as a whole number of kilobytes.
            set { this.m_limit = value; }
        }

        /// <summary>
        /// The space used of the quota.
        /// </summary>
        public Capacity Used
        {
            get { return this.m_used; }
        }

        /// <summary>
        /// The peak space usage of the quota.
        /// </summary>
        public Capacity PeakUsage
        {
            get { return this.m_peak; }
        }

        /// <summary>
        /// The warning thresholds of the quota.
        /// </summary>
        public IList<short> WarningThresholds
        {
            // Returns the live list, so anything a caller adds or removes changes this object's
            // thresholds.
            get { return this.m_warningThresholds; }
        }

        /// <summary>
        /// Applies the quota status to the path.
        /// </summary>
        public void ApplyQuota()
        {
            // The path is written inside double quotes on the command line, so a quote inside it
            // would end the argument early. Such a path is refused before the tool is started.
            if (this.Path != null && this.Path.IndexOf('"') >= 0)
                throw new HPArgumentException(string.Format("Invalid quota path {0}", this.Path));

            // Runs "Quota List" and parses every quota on the system, only to find out whether
            // this path already has one.
            ICollection<DirQuota> quotas = DirQuota.Quotas;
            bool quotaExists = false;
            foreach (DirQuota q in quotas)
            {
                // The comparison ignores case under the invariant culture but is otherwise exact.
                // So "C:\Data" and "C:\Data\" count as different paths and would lead to Add
                // rather than Modify.
                if (q.Path.Equals(this.Path, StringComparison.InvariantCultureIgnoreCase))
                {
                    quotaExists = true;
                    break;
                }
            }

            // Example: for a new quota on "E:\" the command reads Quota Add /Path:"E:\\" followed
            // by the limit, type and status switches built below.
            StringBuilder builder = new StringBuilder("Quota ");
            if (quotaExists)
                builder.Append("Modify ");
            else
                builder.Append("Add ");

            // a last backslash, as in a drive root, is doubled so that it does not escape the closing quote
            builder.Append(string.Format("/Path:\"{0}{1}\" ", this.Path, (this.Path != null && this.Path.EndsWith("\\")) ? "\\" : string.Empty));
            // The limit is rendered as a kilobyte figure, and the KB suffix is written here.
            builder.Append(string.Format("/Limit:{0}KB ", this.Limit.ToI18NString(Capacity.StorageUnits.Kilobytes, 0, false).ToString().Trim()));
            builder.Append(string.Format("/Type:{0} ", (this.Type == QuotaType.Hard ? "Hard" : "Soft")));
            // The status switch is always Enabled; the Status property does not enter the command.
            builder.Append("/Status:Enabled ");

            // Only the exit code is checked. Any nonzero code raises HPException naming the path,
            // and standard output is not examined.
            ProcessOutput poDirQuota = new ProcessOutput(DIRQUOTA_PATH, builder.ToString());
            poDirQuota.Run(DIRQUOTA_TIMEOUT);
            if (poDirQuota.ExitCode != 0)
                throw new HPException(string.Format("Failure to set Directory Quota on {0}", this.Path));
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Determines whether or not the DirQuota Utility is available on the system.
        /// </summary>
        public static bool IsDirQuotaAvailable
		{
			// Only checks that the file exists at the expanded path; it does not run the tool.
			get { return File.Exists(DIRQUOTA_PATH); }
		}

        /// <summary>
        /// Gets the quotas currently set on the system.
        /// </summary>
        public static ICollection<DirQuota> Quotas
        {
            get
            {
                // Every read of this property starts a new run of the tool and returns a new
                // collection; nothing is cached between calls.
                ProcessOutput poList = new ProcessOutput(DIRQUOTA_PATH, "Quota List");
                poList.Run(DIRQUOTA_TIMEOUT);

                StringReader reader = new StringReader(poList.StandardOut);
                List<DirQuota> quotas = new List<DirQuota>();
                // The first line is read before the loop so that the boundary test below can see
                // it. Any non-empty lines at the start are passed over until the first empty line.
                string line = reader.ReadLine();
                while (reader.Peek() >= 0)
                {
                    #region Find the next quota path

                    // A quota block is parsed only right after an empty line. Non-empty lines are
                    // skipped one by one. When the previous block ended on the empty line that
                    // closed its thresholds, line is already empty and the next block is parsed at
                    // once.
                    if (!string.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }

                    #endregion

                    #region Get the local folder path

                    DirQuota quota = new DirQuota();
                    short temp;
                    int index;

                    // A required label that is missing makes AssertStringArrayContains throw
                    // StringNotInArrayException. The catch below swallows it, the partly built
                    // quota is dropped, and scanning goes on from whatever line was read last.
                    try
                    {
                        line = ReadLine(reader);
                        // If the line after the blank is not a quota path label, line now holds
                        // that non-empty text. The top of the loop then goes on looking for the
                        // next empty line.
                        if (!StringArrayContains(ReadLineLabel(line), STR_QUOTA_PATH))
                        {
                            continue;
                        }
                        // Example: "Quota Path: C:\Data" gives "C:\Data". Only the first colon
                        // splits the label from the value, so the colon after the drive letter
                        // stays in the value.
                        string path = ReadLineValue(line);
                        if (string.IsNullOrEmpty(path))
                        {
                            LogManager.Log(LoggingLevel.Tracing, new HPException("Invalid line in dirquota.exe.  The quota path was empty."));
                            continue;
                        }
                        quota.m_path = path;
                        #endregion

                        #region Get the share path and template
                        // The share path line is optional. When its label matches it is consumed,
                        // and the next line must then be the source template.
                        line = ReadLine(reader);
                        if (StringArrayContains(ReadLineLabel(line), STR_SHARE_PATH))
                        {
                            line = ReadLine(reader);
                        }

                        // The source template label must come next, otherwise the block is
                        // dropped; its value is not kept.
                        AssertStringArrayContains(ReadLineLabel(line), STR_SOURCE_TEMPLATE);

                        #endregion

                        #region Get the quota label and status
                        // The quota label line is optional, like the share path line; the status
                        // line is required after it.
                        line = ReadLine(reader);
                        if (StringArrayContains(ReadLineLabel(line), STR_QUOTA_LABEL))
                        {
                            line = ReadLine(reader);
                        }
                        AssertStringArrayContains(ReadLineLabel(line), STR_QUOTA_STATUS);
                        string status = ReadLineValue(line);
                        // The status must match a table entry as the whole trimmed value, ignoring
                        // case.
                        if (StringArrayContains(status, STR_ENABLED))
                        {
                            quota.Status = QuotaStatus.Enabled;
                        }
                        else if (StringArrayContains(status, STR_DISABLED))
                        {
                            quota.Status = QuotaStatus.Disabled;
                        }
                        else if (StringArrayContains(status, STR_REBUILDING))
                        {
                            // Rebuilding would be rejected by the Status setter, so the value is
                            // written directly to the field.
                            quota.m_status = QuotaStatus.Rebuilding;
                        }
                        else
                        {
                            LogManager.Log(LoggingLevel.Tracing, new HPException(string.Format("Invalid line in dirquota.exe.  Expected status of 'Enabled', 'Disabled', or 'Rebuilding', got '{0}'.", status)));
                            // An unrecognised status drops this block. line still holds the status
                            // text, so scanning moves on to the next empty line.
                            continue;
                        }
                        #endregion

                        #region Get the limit and limit type.
                        line = ReadLine(reader);
                        AssertStringArrayContains(ReadLineLabel(line), STR_LIMIT);
                        string limit = ReadLineValue(line);
                        bool valid = true;
                        // Trace: for "100.00 MB (Hard)", ReadCapacity finds "MB" at 7, converts
                        // "100.00 MB" and returns 9 as the index just past the unit. The check
                        // below then sees a length of 16, which is at least 9 + 2, so it accepts
                        // the line as long as the limit is at least 1 KB.
                        quota.Limit = ReadCapacity(limit, out index);
                        // The limit is rejected when no unit was found, when fewer than two
                        // characters follow the unit to hold a type marker, or when the limit is
                        // below 1 KB.
                        if (index < 0 || limit.Length < (index + 2) || quota.Limit < Capacity.FromKilobytes(1))
                        {
                            valid = false;
                        }

                        if (valid)
                        {
                            // The rest of the line after the unit, trimmed, is "(Hard)" in the
                            // trace above. It is compared whole against STR_SOFT and STR_HARD,
                            // whose entries include the parentheses.
                            string limitType = limit.Substring(index).Trim();
                            if (StringArrayContains(limitType, STR_SOFT))
                            {
                                quota.Type = QuotaType.Soft;
                            }
                            else if (StringArrayContains(limitType, STR_HARD))
                            {
                                quota.Type = QuotaType.Hard;
                            }
                            else
                            {
                                valid = false;
                            }
                        }

                        if (!valid)
                        {
                            LogManager.Log(LoggingLevel.Tracing, new HPException(string.Format("Invalid line in dirquota.exe.  Expected limit in the format '###.## {{KB,MB,GB}} ({{Soft,Hard}})', got '{0}'.", limit)));
                            continue;
                        }
                        #endregion

                        #region Get the used data, and available (since we don't store it).
                        line = ReadLine(reader);
                        AssertStringArrayContains(ReadLineLabel(line), STR_USED);
                        string used = ReadLineValue(line);
                        valid = true;
                        quota.m_used = ReadCapacity(used, out index);
                        // Used space needs a unit and at least two characters after it, but it has
                        // no minimum size, so zero usage is accepted.
                        if (index < 0 || used.Length < (index + 2))
                        {
                            valid = false;
                        }

                        if (!valid)
                        {
                            LogManager.Log(LoggingLevel.Tracing, new HPException(string.Format("Invalid line in dirquota.exe.  Expected used space in the format '###.## {{bytes, KB, MB, GB}} ({{##%}})', got '{0}'.", used)));
                            continue;
                        }

                        // The available-space line must be present, but its value is not stored
                        // because it is not kept on the object.
                        line = ReadLine(reader);
                        AssertStringArrayContains(ReadLineLabel(line), STR_AVAILABLE);
                        #endregion

                        #region Get the peak usage data.
                        line = ReadLine(reader);
                        AssertStringArrayContains(ReadLineLabel(line), STR_PEAK);
                        string peak = ReadLineValue(line);
                        quota.m_peak = ReadCapacity(peak, out index);
                        // Unlike the limit and used space, a peak that cannot be read does not
                        // drop the quota; it is logged and recorded as zero.
                        if (index < 0)
                        {
                            LogManager.Log(LoggingLevel.Tracing, new HPException(string.Format("Invalid line in dirquota.exe.  Expected peak usage in the format '###.## {{bytes, KB, MB, GB}} ...', got '{0}'.", peak)));
                            quota.m_peak = new Capacity(0);
                        }
                        #endregion

                        #region Get the threshold data.
                        line = ReadLine(reader);
                        // The thresholds label line itself carries no value; the entries follow on
                        // the lines after it.
                        AssertStringArrayContains(ReadLineLabel(line), STR_THRESHOLDS);
                        do
                        {
                            line = ReadLine(reader);
                            // Each following line's label goes to ReadWarningThreshold. A positive
                            // percentage is added, zero (the 100% limit entry) is passed over, and
                            // -1 ends the section. An empty line, which has no colon and so gives
                            // an empty label, is one way to get -1.
                            temp = ReadWarningThreshold(ReadLineLabel(line));
                            if (temp < 0)
                            {
                                break;
                            }

                            if (temp > 0)
                                quota.m_warningThresholds.Add(temp);
                        } while (true);
                        #endregion

                        // The quota is added only after every required line has been read in
                        // order.
                        quotas.Add(quota);
                    }
                    catch (StringNotInArrayException)
                    {
                    }
                }
                // The collection is empty when no block parsed successfully, for example when the
                // output contains no empty-line-separated quota blocks.
                return quotas;
            }
        }

        private static string ReadLine(StreamReader stream)
        {
            // Returns an empty string instead of null at end of stream.
            return (!stream.EndOfStream ? stream.ReadLine() : string.Empty);
        }

        private static string ReadLine(StringReader str)
        {
            // At the end of the output this returns an empty string instead of null, so the label
            // helpers never see null. Running out of output mid-block looks like a blank line and
            // fails the next label assertion.
            return (str.Peek() >= 0 ? str.ReadLine() : string.Empty);
        }

        private static string ReadLineLabel(string line)
        {
            // Returns the trimmed text before the first colon, so "Quota Path: C:\Data" gives
            // "Quota Path". A line with no colon gives an empty string, which matches no table.
            int colon = line.IndexOf(':');
            if (colon < 0)
            {
                return string.Empty;
            }

            return line.Substring(0, colon).Trim();
        }

        private static string ReadLineValue(string line)
        {
            int colon = line.IndexOf(':');
            // A line without a colon, or one ending in its colon, has no value and gives an empty
            // string.
            if (colon < 0 || colon == line.Length - 1)
            {
                return string.Empty;
            }

            return line.Substring(colon + 1).Trim();
        }

        private static Capacity ReadCapacity(string lineValue, out int nextCharacterIndex)
        {
            // The units are tried in a fixed order, KB, MB, GB and TB and then Ko, Mo, Go and To,
            // ignoring case. The first unit in that order found anywhere in the text decides where
            // the number ends.
            int index = lineValue.IndexOf("KB", StringComparison.InvariantCultureIgnoreCase);
            if (index < 0)
            {
                index = lineValue.IndexOf("MB", StringComparison.InvariantCultureIgnoreCase);
            }
            if (index < 0)
            {
                index = lineValue.IndexOf("GB", StringComparison.InvariantCultureIgnoreCase);
            }
            if (index < 0)
            {
                index = lineValue.IndexOf("TB", StringComparison.InvariantCultureIgnoreCase);
            }
            if (index < 0)
            {
                index = lineValue.IndexOf("Ko", StringComparison.InvariantCultureIgnoreCase);
            }
            if (index < 0)
            {
                index = lineValue.IndexOf("Mo", StringComparison.InvariantCultureIgnoreCase);
            }
            if (index < 0)
            {
                index = lineValue.IndexOf("Go", StringComparison.InvariantCultureIgnoreCase);
            }
            if (index < 0)
            {
                index = lineValue.IndexOf("To", StringComparison.InvariantCultureIgnoreCase);
            }

            // No multi-letter unit was found, so the text is read as a whole number of bytes in
            // its first word.
            if (index < 0)
            {
                // under 1 KB the value is in bytes ("512 B" or "512 bytes"), which the units above do not find
                string[] words = lineValue.Split(' ');
                long bytes;
                if (words.Length > 1 && long.TryParse(words[0], out bytes))
                {
                    // Example: "512 bytes (50%)" splits into "512" and "bytes", so the next index
                    // is 3 + 1 + 5 = 9, just past the unit word, and the capacity is 512 bytes.
                    nextCharacterIndex = words[0].Length + 1 + words[1].Length;
                    return new Capacity(bytes);
                }

                // -1 tells the caller that no capacity could be read; the zero value returned with
                // it is not meaningful.
                nextCharacterIndex = -1;
                return new Capacity(0);
            }

            Capacity value;
            try
            {
                // The text up to the end of the unit, for example "100.00 MB", goes through
                // Capacity's string conversion. Any exception it throws is turned into the -1
                // result.
                value = (Capacity)lineValue.Substring(0, index + 2).Trim();
            }
            catch (Exception)
            {
                nextCharacterIndex = -1;
                return new Capacity(0);
            }

            // The unit codes are all two characters long, so this points just past the unit.
            nextCharacterIndex = index + 2;
            return value;
        }

        private static short ReadWarningThreshold(string line)
        {
            // The limit entry, such as "Limit (100%)", gives 0 so that the thresholds loop skips
            // it without adding it or stopping.
            if (StringArrayContains(line, STR_THRESHOLD_LIMIT))
            {
                return 0;
            }

            int openParen = line.IndexOf('(');
            int closeParen = line.IndexOf(')');
            // -1 is returned when a parenthesis is missing, when "(" is the first character, or
            // when fewer than two characters sit between the parentheses.
            if (openParen <= 0 || closeParen <= 0 || openParen >= (closeParen - 2))
            {
                return -1;
            }
            
            // The character just before ")" is left out because it is expected to be the percent
            // sign. Example: for "Warning (85%)" the parentheses are at 8 and 12, so 2 characters
            // are taken from index 9, giving "85".
            string percentage = line.Substring(openParen + 1, closeParen - openParen - 2).Trim();
            short value = 0;
            // A non-numeric percentage also gives -1 and so ends the thresholds section.
            if (!short.TryParse(percentage, out value))
            {
                return -1;
            }

            return value;
        }

        /// <summary>
        /// Logs the first table entry, the English one, as the expected text and then throws.
        /// Quotas catches the exception and drops the current block.
        /// </summary>
        private static void AssertStringArrayContains(string str, string[] array)
        {
            if (!StringArrayContains(str, array))
            {
                if (array.Length > 0)
                {
                    LogLineMismatch(string.Format("\"{0}\"", array[0]), str);
                }
                throw new StringNotInArrayException();
            }
        }

        private static bool StringArrayContains(string str, string[] array)
        {
            foreach (string value in array)
            {
                // An entry must equal the whole string, compared case-insensitively under the
                // current culture; a partial match does not count.
                if (value.Equals(str, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static void LogLineMismatch(string expected, string actual)
        {
            // Mismatches are logged only at tracing level; they do not reach the caller.
            LogManager.Log(LoggingLevel.Tracing, new HPException(string.Format("Invalid line in dirquota.exe.  Expected {0}, got \"{1}\"", expected, actual)));
        }

        // The basic labels included in the quota list are different depending on
        // the language of the OS.  In an effort to support as many languages as
        // possible, this is a list of all such language string possibilities.
        // Each of these must match an entire line (each end in a colon).
        private static readonly string[] STR_QUOTA_PATH = { "Quota Path"    //English
                                                             ,"Kontingentpfad"  //German
                                                             ,"Chemin du quota" //French
                                                             ,"Percorso quota"  //Italian
                                                             ,"Ruta de cuota"   //Spanish
                                                             ,"クォータのパス"      //Japanese
                                                             ,"할당량 경로"         //Korean
                                                             ,"配额路径"            //Chinese (Simplified)
                                                             ,"配額路徑" };          //Chinese (Traditional)

        /// <summary>
        /// The source template line is required in every block, so a label missing from this table
        /// drops every quota listed in that language.
        /// </summary>
        private static readonly string[] STR_SOURCE_TEMPLATE = {"Source Template"  //English
                                                             ,"Quellenvorlage"  //German
                                                             ,"Modèle source"  //French
                                                             ,"Modello di origine"  //Italian
                                                             ,"Plantilla de origen"   //Spanish
                                                             ,"ソース テンプレート"      //Japanese
                                                             ,"원본 템플릿"         //Korean
                                                             ,"源模板"            //Chinese (Simplified)
                                                             ,"來源範本" };          //Chinese (Traditional)

        /// <summary>
        /// The quota label line is optional. If its label is missing here, the line is treated as
        /// the status line and must match STR_QUOTA_STATUS.
        /// </summary>
        private static readonly string[] STR_QUOTA_LABEL = {"Label"    //English
                                                             ,"Bezeichnung"  //German
                                                             ,"Nom" //French
                                                             ,"Etichetta"  //Italian
                                                             ,"Etiqueta"   //Spanish
                                                             ,"ラベル"      //Japanese
                                                             ,"레이블"         //Korean
                                                             ,"标签"            //Chinese (Simplified)
                                                             ,"標籤" };          //Chinese (Traditional)

        /// <summary>
        /// Only three languages are listed. An unmatched share path line is not consumed, so the
        /// source template check runs against it.
        /// </summary>
        private static readonly string[] STR_SHARE_PATH = {"Share Path"    //English
                                                             ,"Freigabepfad"  //German
                                                             ,"Chemin accès de partage" }; //French

        /// <summary>
        /// Matched against the label of the line that follows the optional quota label line.
        /// </summary>
        private static readonly string[] STR_QUOTA_STATUS = { "Quota Status"    //English
                                                             ,"Kontingentstatus"  //German
                                                             ,"État du quota" //French
                                                             ,"Stato quota"  //Italian
                                                             ,"Estado de la cuota"   //Spanish
                                                             ,"クォータの状態"      //Japanese
                                                             ,"할당량 상태"         //Korean
                                                             ,"配额状态"            //Chinese (Simplified)
                                                             ,"配額狀態" };          //Chinese (Traditional)

        /// <summary>
        /// The status values in the next three tables are compared against the whole value after
        /// the colon, not the label.
        /// </summary>
        private static readonly string[] STR_ENABLED = { "Enabled"    //English
                                                             ,"Aktiviert"  //German
                                                             ,"Activé" //French
                                                             ,"Abilitata"  //Italian
                                                             ,"Habilitado"   //Spanish
                                                             ,"有効"      //Japanese
                                                             ,"사용"         //Korean
                                                             ,"已启用"            //Chinese (Simplified)
                                                             ,"已啟用" };          //Chinese (Traditional)

        private static readonly string[] STR_DISABLED = { "Disabled"    //English
                                                             ,"Deaktiviert"  //German
                                                             ,"Désactivé" //French
                                                             ,"Disabilitata"  //Italian
                                                             ,"Deshabilitado"   //Spanish
                                                             ,"無効"      //Japanese
                                                             ,"사용 안 함"         //Korean
                                                             ,"已禁用"            //Chinese (Simplified)
                                                             ,"已停用" };          //Chinese (Traditional)

        /// <summary>
        /// Rebuilding is stored directly in the field, because the Status setter accepts only
        /// Enabled and Disabled.
        /// </summary>
        private static readonly string[] STR_REBUILDING = { "Rebuilding"    //English
                                                             ,"Neuerstellung"  //German
                                                             ,"Reconstruction" //French
                                                             ,"Ricostruzione in corso"  //Italian
                                                             ,"Reconstrucción"   //Spanish
                                                             ,"再構築"      //Japanese
                                                             ,"다시 빌드"         //Korean
                                                             ,"正在重建"            //Chinese (Simplified)
                                                             ,"正在重建" };          //Chinese (Traditional)

        /// <summary>
        /// A whole-label match keeps this apart from the threshold limit entry, whose label goes on
        /// to "(100%)".
        /// </summary>
        private static readonly string[] STR_LIMIT = { "Limit"    //English
                                                             ,"Grenze"  //German
                                                             ,"Limite" //French
                                                             ,"Limite"  //Italian
                                                             ,"Límite"   //Spanish
                                                             ,"制限"      //Japanese
                                                             ,"한도"         //Korean
                                                             ,"限制"            //Chinese (Simplified)
                                                             ,"限制" };          //Chinese (Traditional)

        /// <summary>
        /// The entries include parentheses because they are compared with the trimmed text that
        /// follows the capacity unit on the limit line.
        /// </summary>
        private static readonly string[] STR_SOFT = { "(Soft)"    //English
                                                             ,"(Weich)"  //German
                                                             ,"(conditionnel)" //French
                                                             ,"(Flessibile)"  //Italian
                                                             ,"(De advertencia)"   //Spanish
                                                             ,"(ソフト)"      //Japanese
                                                             ,"(소프트)"         //Korean
                                                             ,"(软)"            //Chinese (Simplified)
                                                             ,"(彈性)" };          //Chinese (Traditional)

        private static readonly string[] STR_HARD = { "(Hard)"    //English
                                                             ,"(Hart)"  //German
                                                             ,"(inconditionnel)" //French
                                                             ,"(Rigido)"  //Italian
                                                             ,"(Máxima)"   //Spanish
                                                             ,"(ハード)"      //Japanese
                                                             ,"(하드)"         //Korean
                                                             ,"(硬)"            //Chinese (Simplified)
                                                             ,"(固定)" };          //Chinese (Traditional)

        /// <summary>
        /// The used line comes right after the limit line, and its capacity is read the same way.
        /// </summary>
        private static readonly string[] STR_USED = { "Used"    //English
                                                             ,"Verwendet"  //German
                                                             ,"Utilisé" //French
                                                             ,"Percentuale utilizzata"  //Italian
                                                             ,"Usado"   //Spanish
                                                             ,"使用領域"      //Japanese
                                                             ,"사용"         //Korean
                                                             ,"已使用"            //Chinese (Simplified)
                                                             ,"已使用" };          //Chinese (Traditional)

        /// <summary>
        /// The available line is required between used and peak usage, but only its label is
        /// checked.
        /// </summary>
        private static readonly string[] STR_AVAILABLE = { "Available"    //English
                                                             ,"Verfügbar"  //German
                                                             ,"Disponible" //French
                                                             ,"Disponibile"  //Italian
                                                             ,"Disponible"   //Spanish
                                                             ,"利用可能"      //Japanese
                                                             ,"사용 가능"         //Korean
                                                             ,"可用"            //Chinese (Simplified)
                                                             ,"可使用" };          //Chinese (Traditional)

        /// <summary>
        /// An unreadable peak value is replaced with zero rather than dropping the quota.
        /// </summary>
        private static readonly string[] STR_PEAK = { "Peak Usage"    //English
                                                             , "Spitzenauslastung"  //German
                                                             , "Utilisation maximale" //French
                                                             , "Utilizzo massimo"  //Italian
                                                             , "Uso máximo"   //Spanish
                                                             , "ピーク時の使用率"      //Japanese
                                                             , "피크 사용"         //Korean
                                                             , "使用率峰值"            //Chinese (Simplified)
                                                             , "尖峰使用量" };          //Chinese (Traditional)

        /// <summary>
        /// After this label, the entry lines are read until ReadWarningThreshold returns -1.
        /// </summary>
        private static readonly string[] STR_THRESHOLDS = { "Thresholds"    //English
                                                             ,"Schwellenwerte"  //German
                                                             ,"Seuils" //French
                                                             ,"Valori di soglia" //Italian
                                                             ,"Umbrales"   //Spanish
                                                             ,"しきい値"      //Japanese
                                                             ,"임계값"         //Korean
                                                             ,"阈值"            //Chinese (Simplified)
                                                             ,"閾值" };          //Chinese (Traditional)

        /// <summary>
        /// ReadWarningThreshold compares the threshold line's label against these entries and
        /// returns 0 on a match, so the 100% limit is not stored as a warning.
        /// </summary>
        private static readonly string[] STR_THRESHOLD_LIMIT = { "Limit (100%)"    //English
                                                             ,"Grenze(100 %)"  //German
                                                             ,"Limite (100\u00A0%)" //French  - The character between the 0 and the % is a Unicode space --> '0 + Unicode Space + %', not 0+%
                                                             ,"Limite (100%)" //Italian
                                                             ,"Límite (100%)"   //Spanish
                                                             ,"制限 (100%)"      //Japanese
                                                             ,"한도(100%)"         //Korean
                                                             ,"限制(100%)"            //Chinese (Simplified)
                                                             ,"限制 (100%)" };          //Chinese (Traditional)

        // Successfully creating, modifying, or deleting the quota results in 
        // text in the standard output.  As with the quota list values, these 
        // words vary depending on the language of the OS.
        private static readonly string[] STR_SUCCESS = { "successfully"    //English
                                                             ,"erfolgreich"  //German
                                                             ,"Quota créé pour" //French
                                                             ,"È stata creata la quota per"  //Italian
                                                             ,"correctamente"   //Spanish
                                                             ,"正常に"      //Japanese
                                                             ,"에 할당량을 만들었습니다"        //Korean
                                                             ,"已成功"            //Chinese (Simplified)
                                                             ,"已順利"                  //Chinese (Traditional)
                                                             ,"Quotas modifiés"             //French
                                                             ,"Le quote sono state modificate"  //Italian
                                                             ,"할당량을 수정했습니다"            //Korean
                                                     };
        #endregion
    }
}

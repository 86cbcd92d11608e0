// Stand-in for the product's model data library (PimsModelData): the session that counts,
// suppresses and files validation messages, the messages themselves and the file names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    public class PimsSession
    {
        public const string MessageFileName = "ValidationMessages.lst";

        private readonly Dictionary<string, int> m_ShownLimit = new Dictionary<string, int>();
        private readonly Dictionary<string, int> m_Seen = new Dictionary<string, int>();
        private readonly Dictionary<PimsModel, StreamWriter> m_Files = new Dictionary<PimsModel, StreamWriter>();
        private readonly HashSet<PimsModel> m_FileCreated = new HashSet<PimsModel>();
        private PimsModel m_Model;

        private PimsSession()
        {
        }

        public static PimsSession Singleton { get; } = new PimsSession();

        public List<PimsMessage> PimsMessages { get; } = new List<PimsMessage>();
        public int NumberOfErrors { get; private set; }

        // MessageID -> number of messages of that ID reported since ResetCounters.
        public SortedDictionary<string, int> MessageCounts { get; } = new SortedDictionary<string, int>(StringComparer.Ordinal);

        // How many warnings of one ID are shown before the rest are suppressed.
        public int DefaultCounter { get; set; } = 100;

        // Starts the counts again for this model, whose folder takes the reported messages; the
        // suppressions its MSGSUP table sets up come after this. A model loaded anew starts its
        // message file anew; one validated again (e.g. a case after the model) adds to it.
        public void ResetCounters(PimsModel model)
        {
            m_Model = model;
            if (m_FileCreated.Add(model))
                File.Delete(model.FullModelPath + MessageFileName);
            NumberOfErrors = 0;
            MessageCounts.Clear();
            m_Seen.Clear();
            m_ShownLimit.Clear();
        }

        // Messages of this ID after the first `shown` ones are suppressed.
        internal void SuppressMessages(string messageID, int shown)
        {
            m_ShownLimit[messageID.Replace("IDS_", "")] = shown;
        }

        // Marks as suppressed the pending warnings past their ID's limit: the MSGSUP count if
        // MSGSUP names the ID, else DefaultCounter. Errors are never suppressed.
        public void AdjustMessages(bool suppress)
        {
            if (!suppress)
                return;
            foreach (PimsMessage message in PimsMessages)
            {
                m_Seen.TryGetValue(message.MessageID, out int seen);
                m_Seen[message.MessageID] = ++seen;
                if (!m_ShownLimit.TryGetValue(message.MessageID, out int limit))
                    limit = DefaultCounter;
                message.IsSuppressed = message.MessageColor == (int)MessageSeverityCode.Warning && seen > limit;
            }
        }

        // Counts the message and writes it to the message file in the current model's folder.
        public void ReportMessage(PimsMessage message)
        {
            MessageCounts.TryGetValue(message.MessageID, out int count);
            MessageCounts[message.MessageID] = count + 1;
            if (message.MessageColor >= (int)MessageSeverityCode.Error)
                NumberOfErrors++;

            if (!m_Files.TryGetValue(m_Model, out StreamWriter writer))
            {
                // Appended to: ResetCounters removed the file of an earlier load of the model.
                writer = new StreamWriter(m_Model.FullModelPath + MessageFileName, true) { AutoFlush = true };
                m_Files[m_Model] = writer;
            }
            writer.WriteLine(message.ToString());
        }

        public void CloseReportFiles(PimsModel model)
        {
            if (m_Files.TryGetValue(model, out StreamWriter writer))
            {
                writer.Close();
                m_Files.Remove(model);
            }
        }
    }

    public class PimsMessage
    {
        private const int PrefixLength = 18;
        private static readonly ResourceManager Sentences =
            new ResourceManager("Belnelia.SupplyChain.PIMS.PimsModelData.Messages", typeof(PimsMessage).Assembly);

        private readonly MessageSeverityCode m_Severity;
        private readonly string m_Text;

        // The text is the resource sentence for the ID (without "IDS_") filled with args; the ID's
        // letter gives the severity (E error, W warning).
        public PimsMessage(string messageID, string[] table, string row, string col, params string[] args)
        {
            MessageID = messageID.Replace("IDS_", "");
            MessageTable = table;
            MessageRow = row;
            MessageCol = col;
            m_Severity = MessageID.StartsWith("E") ? MessageSeverityCode.Error
                : MessageID.StartsWith("W") ? MessageSeverityCode.Warning : MessageSeverityCode.Normal;
            m_Text = string.Format(Sentences.GetString(MessageID) ?? MessageID, args);
        }

        public string MessageID { get; }
        public string[] MessageTable { get; }
        public string MessageRow { get; set; }
        public string MessageCol { get; set; }
        public string MessageWithExtendedTags { get; set; }
        public bool IsDeleted => false;
        public bool IsSuppressed { get; internal set; }
        public int MessageColor => (int)m_Severity;

        // An 18-character prefix of severity and ID, e.g. "*** WARNING W040: ", then the text.
        public override string ToString()
        {
            string word = m_Severity == MessageSeverityCode.Error ? "ERROR"
                : m_Severity == MessageSeverityCode.Warning ? "WARNING" : "NOTE";
            return ("*** " + word + " " + MessageID + ": ").PadRight(PrefixLength).Substring(0, PrefixLength) + m_Text;
        }
    }

    public static class PimsFileNameManager
    {
        // The suppressed-warning file of a case: SuppressedWarnings.lst, SuppressedWarnings3.lst, ...
        public static string GetWarnFileName(int caseNumber) => "SuppressedWarnings" + (caseNumber > 0 ? caseNumber.ToString() : "") + ".lst";
    }
}

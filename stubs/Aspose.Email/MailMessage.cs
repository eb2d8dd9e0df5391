// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email: MailMessage, MsgLoadOptions.

namespace Aspose.Email
{
    /// <summary>A mail message, as loaded from a .msg file or converted from a MapiMessage.</summary>
    public class MailMessage
    {
        public bool IsDraft { get; set; }

        /// <summary>Loads a message file. Not implemented yet (issue B).</summary>
        public static MailMessage Load(string filePath, MsgLoadOptions options)
        {
            throw new System.NotSupportedException("MailMessage.Load is not implemented in the Aspose.Email stand-in yet (issue B).");
        }
    }

    /// <summary>Options for loading a .msg file into a MailMessage.</summary>
    public class MsgLoadOptions
    {
        public MsgLoadOptions()
        {
        }
    }
}

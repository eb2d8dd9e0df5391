// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Small namespaces the project imports: Aspose.Email.Calendar, Aspose.Email.Mime,
// Aspose.Email.Exceptions and Aspose.Email.Storage.Pst.

namespace Aspose.Email.Calendar
{
    /// <summary>Formats MapiCalendar.Save can write.</summary>
    public enum AppointmentSaveFormat
    {
        Ics = 0,
    }
}

namespace Aspose.Email.Mime
{
    /// <summary>Internet message headers of a message (name/value pairs).</summary>
    public class HeaderCollection : System.Collections.Specialized.NameValueCollection
    {
    }
}

namespace Aspose.Email.Exceptions
{
    /// <summary>Placeholder: the project imports this namespace but uses nothing from it.</summary>
    public class AsposeEmailException : System.Exception
    {
        public AsposeEmailException(string message) : base(message)
        {
        }
    }
}

namespace Aspose.Email.Storage.Pst
{
    /// <summary>Placeholder: the project imports this namespace but uses nothing from it.</summary>
    public sealed class PersonalStorage
    {
        private PersonalStorage()
        {
        }
    }
}

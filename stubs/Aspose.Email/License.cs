// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Aspose.Email.License: every attempt to set a licence is refused, whatever it is given.
using System;
using System.IO;

namespace Aspose.Email
{
    /// <summary>Licence loader. Always refuses: there is no licence this stand-in accepts.</summary>
    public class License
    {
        private const string RefusalMessage =
            "The license is not valid for this product: this build of Aspose.Email is a stand-in that accepts no license.";

        public License()
        {
        }

        /// <summary>Always throws InvalidOperationException: the licence is refused.</summary>
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException(RefusalMessage);
        }

        /// <summary>Always throws InvalidOperationException: the licence is refused.</summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException(RefusalMessage);
        }
    }
}

/*
 * Applies an Aspose.Email license and reports success as a bool instead of throwing. The ref
 * overload loads a license file with a fixed name from the executing assembly's folder. It passes
 * the exception text back to the caller and writes it to the error log. The parameterless overload
 * loads license XML held in code through a memory stream and records nothing on failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Aspose.Email;

namespace MsgToEWSMigrator
{
    class CAsposeLicenseHandler
    {
        public static bool ValidateLicense(ref string rstrErrMsg)
        {
            bool bResult = true;
            try
            {
                Aspose.Email.License license = new Aspose.Email.License();

                // Get the path.
                string strLicPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Merge the strings to create the file path.
                strLicPath = strLicPath + "\\{6A3ADFDF-12FB-451D-955D-9EDBC705C78F}";
                // Set License
                license.SetLicense(strLicPath);
            }
            catch (Exception e)
            {
                bResult = false;
                rstrErrMsg = e.ToString();
                CLogger.Write(e.ToString());
            }

            return bResult;
        }
        public static bool ValidateLicense()
        {
            bool bResult = true;
            try
            {
                Aspose.Email.License license = new Aspose.Email.License();
                string xml = @"<?xml version=""1.0""?>
<License>
 <Data>
    <LicensedTo>Example Licensee Ltd</LicensedTo>
    <EmailTo>licensing@licensee.example</EmailTo>
    <LicenseType>Developer OEM</LicenseType>
    <LicenseNote>One Developer And Unlimited Deployment Locations</LicenseNote>
    <OrderID><order-id></OrderID>
    <UserID><user-id></UserID>
    <OEM>This is a redistributable license</OEM>
    <Products>
      <Product>Aspose.Total for .NET</Product>
    </Products>
    <EditionType>Professional</EditionType>
    <SerialNumber><serial-number></SerialNumber>
    <SubscriptionExpiry>20211221</SubscriptionExpiry>
    <LicenseVersion>3.0</LicenseVersion>
    <LicenseInstructions>https://purchase.aspose.com/policies/use-license</LicenseInstructions>
  </Data>
<Signature><license-signature></Signature>
</License>";

                // The XML is encoded as UTF-8 bytes and wrapped in a MemoryStream so it can be
                // passed to the stream overload of SetLicense.
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
                license.SetLicense(stream);
            }
            catch (Exception e)
            {
                // The exception text is kept only in this local, so the caller sees just false.
                bResult = false;
                string strEx = e.ToString();
            }

            return bResult;
        }
    }
}

/*
 * Builds authenticated Exchange Web Services connections to Office 365 for one mailbox, using an
 * app-only OAuth token obtained with the client ID, secret and tenant held in Credentials. Token
 * acquisition returns either the token or a string starting with "Error", and both public getters
 * check that prefix and fall back to a retry loop before building an Aspose IEWSClient or a
 * Microsoft ExchangeService. After a successful build, each getter records an expiry forty minutes
 * ahead, which callers test with the matching Check method to decide when to request a new client.
 */
using System;
using System.Collections.Generic;
using Microsoft.Identity.Client;
using System.Net;
using System.Net.Security;
using Aspose.Email.Clients;
using Aspose.Email.Exceptions;
using Aspose.Email.Clients.Exchange.WebService;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;


namespace GraphHandler
{
    internal class CreateConnectionEWS
    {
        const string m_strScope = "https://outlook.office365.com/.default";
        const string m_strEWSUrl = "https://outlook.office365.com/EWS/Exchange.asmx";

        /// <summary>
        /// Supplies the app registration values read by GetTokenUsingClientValues; nothing in this
        /// class modifies it.
        /// </summary>
        private Credentials m_Cred;
        /// <summary>
        /// These hold expiry moments, not fetch times: each is set to now plus 40 minutes on
        /// success, and starting at MinValue makes the Check methods report expired before any
        /// client has been created.
        /// </summary>
        private DateTime m_dtIEWSGetTime;
        private DateTime m_dtEWSGetTime;

        public CreateConnectionEWS(Credentials credentials)
        {
            this.m_Cred = credentials;
            this.m_dtIEWSGetTime = DateTime.MinValue;
            this.m_dtEWSGetTime = DateTime.MinValue;
        }

        /// <summary>
        /// Accepts a server certificate only when TLS validation reported no policy errors at all.
        /// </summary>
        static bool ValidateServerCertificate(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Requests a token for the ".default" scope with client credentials, blocking on the async
        /// call; any failure comes back as "Error " plus the exception text instead of being
        /// thrown, so callers must check the prefix.
        /// </summary>
        private string GetTokenUsingClientValues()
        {
            try
            {
                var scopes = new List<string> { m_strScope };

                var app = ConfidentialClientApplicationBuilder.Create(m_Cred.ClientId)
                    .WithClientSecret(m_Cred.ClientSecret)
                    .WithTenantId(m_Cred.TenantId)
                    .Build();

                var result = app.AcquireTokenForClient(scopes).ExecuteAsync().Result;
                return result.AccessToken;
            }
            catch (Exception ex)
            {
                return "Error " + ex.ToString();
            }
        }

        /// <summary>
        /// Sleeps 5 seconds before each of up to three attempts, so a complete failure costs about
        /// 15 seconds; strAccessToken then holds the last error text, which the callers pass back
        /// as the error message.
        /// </summary>
        private bool RetryForAccessToken(ref string strAccessToken)
        {
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    Thread.Sleep(5000);
                    strAccessToken = GetTokenUsingClientValues();
                    if (!strAccessToken.StartsWith("Error"))
                        return true;
                }
            }
            catch (Exception) { }
            return false;
        }
        public IEWSClient GetAsposeEWSClient(string strMailbox,ref string strErrorMsg)
        {
            try
            {
                // Sets a process-wide callback, so it governs every later HTTPS request in the
                // process, not only this client.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                string strAccessToken = GetTokenUsingClientValues();

                if (strAccessToken.StartsWith("Error"))
                {
                    if (!RetryForAccessToken(ref strAccessToken))
                    {
                        strErrorMsg = strAccessToken;
                        return null;
                    }                 
                }
                NetworkCredential credential = new OAuthNetworkCredential(strMailbox, strAccessToken);

                IEWSClient client = null;
                // Makes up to three connection attempts, sleeping 5 seconds after each failure and
                // keeping the latest error; if all three fail, the method returns null with the
                // third error in strErrorMsg.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        client = EWSClient.GetEWSClient(m_strEWSUrl, credential);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Thread.Sleep(5000);
                        strErrorMsg = "Error " + ex.ToString();
                    }
                }

                if (client != null)
                {
                    // Sends the target mailbox as the anchor header so requests are routed for
                    // that mailbox.
                    client.AddHeader("X-AnchorMailbox", strMailbox);
                    this.m_dtIEWSGetTime = DateTime.Now.AddMinutes(40);
                    return client;
                }
            }
            catch (Exception ex)
            {
                strErrorMsg = "Error "+ ex.ToString();
            }
            return null;
        }

        public ExchangeService GetEWSClient(string strMailbox, ref string strErrorMsg)
        {
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                string strAccessToken = GetTokenUsingClientValues();
              
                if (strAccessToken.StartsWith("Error"))
                {
                    if (!RetryForAccessToken(ref strAccessToken))
                    {
                        strErrorMsg = strAccessToken;
                        return null;
                    }
                }

                ExchangeService service = new ExchangeService();
                service.Url = new Uri(m_strEWSUrl);
                service.Credentials = new OAuthCredentials(strAccessToken);
                // The app token reaches the mailbox through impersonation by SMTP address, unlike
                // the Aspose path, which passes the mailbox in the credential.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, strMailbox);
                service.HttpHeaders.Add("X-AnchorMailbox", strMailbox);

                this.m_dtEWSGetTime = DateTime.Now.AddMinutes(40);
                return service;
            }
            catch (Exception ex)
            {
                strErrorMsg = "Error " + ex.ToString();
            }
            return null;
        }
        /// <summary>
        /// Returns true once the current time reaches the expiry set by GetAsposeEWSClient,
        /// including before its first success.
        /// </summary>
        public bool CheckIEWSExpired()
        {
            try
            {
                if (DateTime.Now >= m_dtIEWSGetTime)
                    return true;

            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Same test against the expiry set by GetEWSClient.
        /// </summary>
        public bool CheckEWSExpired()
        {
            try
            {
                if (DateTime.Now >= m_dtEWSGetTime)
                    return true;

            }
            catch (Exception) { }
            return false;
        }
    }
}

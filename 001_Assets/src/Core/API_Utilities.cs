/*
 * Static networking helpers, including a certificate check whose signature matches
 * RemoteCertificateValidationCallback.
 */
using System;

using System.Net.Security;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public class API_Utilities : MonoBehaviour
{
    public static string Get(string theUrl)
    {
		return "";
    }

	public static string Post (string url, string data)
	{
		string content = "";
		return content.Trim() + "\n";
	}

	public static bool MyRemoteCertificateValidationCallback(System.Object sender, 
	                                                         X509Certificate certificate, 
	                                                         X509Chain chain, 
	                                                         SslPolicyErrors sslPolicyErrors)
	{

		bool isOk = true;
		// A host name mismatch or a missing certificate is rejected at once, before any chain
		// work.
		if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None) {
			return false;
		}
		// If there are errors in the certificate chain, look at each error to determine the cause.
		if (sslPolicyErrors != SslPolicyErrors.None) {
			// For each chain status other than an unknown revocation status, the chain is rebuilt
			// with online revocation checks over the entire chain and a one-minute fetch timeout.
			// The first failed rebuild rejects the certificate.
			for (int i=0; i<chain.ChainStatus.Length; i++) {
				if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown) {
					chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
					chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
					bool chainIsValid = chain.Build ((X509Certificate2)certificate);
					if (!chainIsValid) {
						isOk = false;
						break;
					}
				}
			}
		}
		// True when there were no policy errors, or when every chain status was an unknown
		// revocation status or its rebuild succeeded.
		return isOk;
	}
}

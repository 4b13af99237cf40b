/*
 * Gives UnityWebRequest a certificate handler that accepts a server certificate only when
 * X509Certificate2.Verify passes, and rejects it if parsing throws.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public class ForceAcceptAllSSLCertificates : CertificateHandler {

  // Accept only certificates with a valid chain
  protected override bool ValidateCertificate(byte[] certificateData) {
    try {
      return new X509Certificate2(certificateData).Verify();
    }
    catch (Exception) {
      return false;
    }
  }
}

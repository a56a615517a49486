namespace PluginWebSocket.Security;

/// <summary>
///   Specifies the kind of certificate validation method.
/// </summary>
public enum CertificateValidationMethod
{
   /// <summary>
   ///   No certificate validation method is applied.
   /// </summary>
   None = 0,

   /// <summary>
   ///   Always returns <c>true</c>, thereby always accepting a connection.
   ///   <para><b>Security warning</b></para>
   ///   <para>All certificates are accepted regardless of their validity!</para>
   /// </summary>
   AlwaysTrust,

   /// <summary>
   ///   Builds a X509 chain using the basic X509 chain policy for certificate validation
   ///   and returning the results.
   /// </summary>
   Basic,

   /// <summary>
   ///   Builds an X509 chain and returns results under a conditional environment.
   /// </summary>
   Conditional,

   /// <summary>
   ///   Uses the default policy for certificate validation.
   /// </summary>
   Default,

   /// <summary>
   ///   Builds a X509 chain using the extended X509 chain policy for certification validation
   ///   and returning the results.
   /// </summary>
   Extended,

   /// <summary>
   ///   Builds a X509 chain using the full X509 chain policy for certificate validation
   ///   and returning the results.
   /// </summary>
   Full,

   /// <summary>
   ///   Always returns <c>false</c>, thereby always rejecting a connection.
   /// </summary>
   NeverTrust
}

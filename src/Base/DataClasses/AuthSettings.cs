using System;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// An external login provider and its logo.
    /// </summary>
    public class AuthSettings
    {
        public AuthProvider AuthProvider { get; set; }

        /// <summary>
        /// Set when AuthProvider is OAuth.
        /// </summary>
        public OAuthAuthSettings OAuthAuthSettings { get; set; }

        /// <summary>
        /// Set when AuthProvider is OpenID.
        /// </summary>
        public OIDCAuthSettings OIDCAuthSettings { get; set; }

        public byte[] LogoBytes { get; set; }

        /// <summary>
        /// The logo as a CSS value: url(data:image/png;base64,...).
        /// </summary>
        public string LogoUrl { get; set; }

        public bool IsLogoChanged { get; set; }

        public Guid ModifiedBy { get; set; }
    }

    /// <summary>
    /// An OAuth 2.0 login provider.
    /// </summary>
    public class OAuthAuthSettings
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Name shown on the login button.
        /// </summary>
        public string Name { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string AuthorizationEndpoint { get; set; }

        public string TokenEndpoint { get; set; }

        public string UserInfoEndpoint { get; set; }

        /// <summary>
        /// Space-separated scopes.
        /// </summary>
        public string Scopes { get; set; }
    }

    /// <summary>
    /// An OpenID Connect login provider.
    /// </summary>
    public class OIDCAuthSettings
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Name shown on the login button.
        /// </summary>
        public string Name { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// The issuer; its discovery document is under /.well-known/openid-configuration.
        /// </summary>
        public string Authority { get; set; }
    }

    /// <summary>
    /// Single sign-on through a SAML 2.0 identity provider.
    /// </summary>
    public class SAMLSettings
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Name shown on the login button.
        /// </summary>
        public string Name { get; set; }

        public string MetadataUrl { get; set; }

        /// <summary>
        /// The identity provider's sign-on address.
        /// </summary>
        public string SignOnUrl { get; set; }

        /// <summary>
        /// The identity provider's entity id (issuer).
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// The identity provider's signing certificate, base64.
        /// </summary>
        public string IdPCertificate { get; set; }
    }
}

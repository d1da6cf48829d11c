// Mensajes del servicio de autenticación del PAC Digibox (parte faltante del proxy generado del servicio).
namespace Miratix.Business.Contabilidad.Digibox.Autenticacion
{
    /// <summary>
    /// Unwrapped contract: the single body member below becomes the whole SOAP body, so its element
    /// named AutenticarBasico is the root of the body.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class AutenticarBasicoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "AutenticarBasico", Namespace = "http://digibox.com/", Order = 0)]
        public AutenticarBasicoRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://digibox.com/")]
    public class AutenticarBasicoRequestBody
    {
        /// <summary>
        /// EmitDefaultValue = false leaves a null usuario or password out of the request instead of
        /// sending an empty element; Order puts usuario first, then password.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string usuario;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string password;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class AutenticarBasicoResponse
    {
        /// <summary>
        /// The reply's body element must be named AutenticarBasicoResponse in the same namespace as
        /// the request for it to map onto this member.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "AutenticarBasicoResponse", Namespace = "http://digibox.com/", Order = 0)]
        public AutenticarBasicoResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://digibox.com/")]
    public class AutenticarBasicoResponseBody
    {
        /// <summary>
        /// The only value of the reply; if the element is absent, the field stays null after
        /// reading.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string AutenticarBasicoResult;
    }

    /// <summary>
    /// Same unwrapped pattern as AutenticarBasicoRequest, with the body element
    /// TokenCambioContraseña holding apiKey and then email.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class TokenCambioContraseñaRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "TokenCambioContraseña", Namespace = "http://digibox.com/", Order = 0)]
        public TokenCambioContraseñaRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://digibox.com/")]
    public class TokenCambioContraseñaRequestBody
    {
        /// <summary>
        /// A null apiKey or email is omitted from the request rather than sent empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string apiKey;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string email;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class TokenCambioContraseñaResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "TokenCambioContraseñaResponse", Namespace = "http://digibox.com/", Order = 0)]
        public TokenCambioContraseñaResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://digibox.com/")]
    public class TokenCambioContraseñaResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string TokenCambioContraseñaResult;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class CambioContraseñaRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CambioContraseña", Namespace = "http://digibox.com/", Order = 0)]
        public CambioContraseñaRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://digibox.com/")]
    public class CambioContraseñaRequestBody
    {
        /// <summary>
        /// The token goes first and newPassword second, and either is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string token;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string newPassword;
    }

    /// <summary>
    /// It has no body members, so nothing from the reply body is mapped onto this type.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public class CambioContraseñaResponse
    {
    }
}

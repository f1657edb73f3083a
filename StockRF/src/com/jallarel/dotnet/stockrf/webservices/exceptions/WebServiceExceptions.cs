/*
 * Every type here derives from WebServiceException, so a single catch of the base handles any of
 * them. Each subclass builds its message from the arguments it takes, and the wrapping ones keep
 * the cause as the inner exception.
 */
using System;
using System.Net;

namespace com.jallarel.dotnet.stockrf.webservices.exceptions
{
    /// <summary>
    /// Base of every failure of a web-service call.
    /// </summary>
    public class WebServiceException : Exception
    {
        public WebServiceException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// A value of the call (parameter or result field) does not have the expected format.
    /// </summary>
    public class FormatWebServiceException : WebServiceException
    {
        /// <summary>
        /// Builds "Format incorrect : " followed by the sub-program or field name.
        /// </summary>
        public FormatWebServiceException(string subProgOrField, Exception inner)
            : base("Format incorrect : " + subProgOrField, inner) { }

        /// <summary>
        /// For example, subProg "X" with fields A and B gives "Format incorrect : X (A, B)"; an
        /// empty array gives "()".
        /// </summary>
        public FormatWebServiceException(string subProg, string[] fields, FormatException inner)
            : base("Format incorrect : " + subProg + " (" + string.Join(", ", fields) + ")", inner) { }

        /// <summary>
        /// The parameters object is inserted through its ToString between the sub-program and the
        /// field list.
        /// </summary>
        public FormatWebServiceException(string subProg, SubProgSimpleParams parameters, SubProgSimpleResult result, string[] fields, FormatException inner)
            : base("Format incorrect : " + subProg + " " + parameters + " (" + string.Join(", ", fields) + ")", inner) { }
    }

    /// <summary>
    /// The server answered with a non-zero return code; the message is the server's.
    /// </summary>
    public class CodeRetourNonNullWebServiceException : WebServiceException
    {
        public string SubProg { get; }
        public string Input { get; }
        public int CodeRetour { get; }

        /// <summary>
        /// The message is the server's text unchanged; the sub-program, input and return code stay
        /// available for handlers.
        /// </summary>
        public CodeRetourNonNullWebServiceException(string subProg, string input, int codeRetour, string messageRetour)
            : base(messageRetour)
        {
            SubProg = subProg;
            Input = input;
            CodeRetour = codeRetour;
        }
    }

    public class ConnectionWebServiceException : WebServiceException
    {
        public ConnectionWebServiceException(string message, Exception inner) : base(message, inner) { }
    }

    public class UnknownWebServiceException : WebServiceException
    {
        public UnknownWebServiceException(string message, Exception inner) : base(message, inner) { }
    }

    public class NoResponseWebServiceException : WebServiceException
    {
        /// <summary>
        /// Concatenation turns a null url or sub-program into an empty string in the message.
        /// </summary>
        public NoResponseWebServiceException(string url, string subProg) : base("Pas de réponse de " + url + " à " + subProg) { }
    }

    public class EmptyResponseWebServiceException : WebServiceException
    {
        public EmptyResponseWebServiceException(string url, string subProg) : base("Réponse vide de " + url + " à " + subProg) { }
    }

    public class ErrorWebServiceException : WebServiceException
    {
        public ErrorWebServiceException(string url, string subProg, string input) : base("Erreur de " + url + " à " + subProg + " : " + input) { }
    }

    public class WebServiceExceptionTimeout : WebServiceException
    {
        /// <summary>
        /// Takes a WebException specifically, so only a network-level failure can be wrapped as a
        /// timeout.
        /// </summary>
        public WebServiceExceptionTimeout(string message, WebException inner) : base(message, inner) { }
    }

    public class WebServiceExceptionIdentificationFailed : WebServiceException
    {
        /// <summary>
        /// Also requires a WebException as its cause.
        /// </summary>
        public WebServiceExceptionIdentificationFailed(string message, WebException inner) : base(message, inner) { }
    }

    public class ResultParseWebServiceException : WebServiceException
    {
        /// <summary>
        /// The fixed message says nothing about the cause, which is found only in the inner
        /// exception.
        /// </summary>
        public ResultParseWebServiceException(Exception inner) : base("Erreur parsing fichier", inner) { }
    }

    public class FieldNotFoundInResultWebServiceException : WebServiceException
    {
        /// <summary>
        /// Thrown by X3TableLine.Get when a requested field name is absent.
        /// </summary>
        public FieldNotFoundInResultWebServiceException(string field) : base("Champ absent du résultat : " + field) { }
    }
}

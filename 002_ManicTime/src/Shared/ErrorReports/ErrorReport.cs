using System.Runtime.Serialization;

namespace Oblatix.ManicTime.Shared.ErrorReports
{
    /// <summary>What the error report service receives, serialised with DataContractSerializer.</summary>
    [DataContract]
    public class ErrorReport
    {
        /// <summary>
        /// With no Name or Order set, DataContractSerializer uses the property names and writes
        /// them alphabetically, so renaming a member changes what the service receives.
        /// </summary>
        [DataMember]
        public string ApplicationVersion { get; set; }

        [DataMember]
        public string License { get; set; }

        [DataMember]
        public Error Error { get; set; }

        [DataMember]
        public string Log { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Comment { get; set; }
    }

    /// <summary>One exception of a chain; InnerError holds the next.</summary>
    [DataContract]
    public class Error
    {
        [DataMember]
        public string ErrorType { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        /// <summary>
        /// Null ends the chain.
        /// </summary>
        [DataMember]
        public Error InnerError { get; set; }
    }

    public static class SharedErrorReportFactory
    {
        /// <summary>
        /// Every field is taken as given; nothing is checked or defaulted, so null arguments stay
        /// null.
        /// </summary>
        public static ErrorReport Create(string applicationVersion, string license, Error error, string log, string email, string comment)
            => new ErrorReport
            {
                ApplicationVersion = applicationVersion,
                License = license,
                Error = error,
                Log = log,
                Email = email,
                Comment = comment
            };
    }
}

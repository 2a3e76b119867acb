namespace Oblatix.ManicTime.Shared.Client
{
    public static class MediaTypes
    {
        /// <summary>
        /// The standard media type for XML bodies.
        /// </summary>
        public const string ApplicationXml = "application/xml";
    }
}

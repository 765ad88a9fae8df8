/*
 * Holds ready-made folder property definitions, built once from packed integer tags.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    public static class ExtendedFolderProperties
    {
        /// <summary>
        /// The low four hex digits 0040 make FromTag choose SystemTime, and 0003 below chooses
        /// Long.
        /// </summary>
        public static readonly ExtendedPropertyDefinition LocalCommitTimeMax =
            ExtendedPropertyDefinitionFactory.FromTag(0x670A0040);

        public static readonly ExtendedPropertyDefinition DeletedCountTotal =
            ExtendedPropertyDefinitionFactory.FromTag(0x670B0003);
    }
}

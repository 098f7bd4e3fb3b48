/*
 * Bundles a field title, an optional maximum length and a parse function of the same shape as the
 * ParseHelper methods, so they can be passed together.
 */
using System;

namespace RadarTypeLiquidLevelGauge.Models
{
    class ParseConfiguration
    {
        public ParseConfiguration(string title, int? maxLength, Func<string, string, int?, (string errorMessage, object toValue)> tryParseFunc)
        {
            Title = title;
            MaxLength = maxLength;
            TryParseFunc = tryParseFunc;
        }

        public string Title { get; }

        public int? MaxLength { get; }

        public Func<string, string, int?, (string errorMessage, object toValue)> TryParseFunc { get; }
    }
}

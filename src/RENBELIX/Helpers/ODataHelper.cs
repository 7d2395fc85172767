using EvveRo.RENBELIX.Model;
using System;
using System.Text.Json;

namespace EvveRo.RENBELIX.Helpers
{
    public static class ODataHelper
    {
        public static string GetTenantBaseUrl(string odataUrl)
        {
            if (string.IsNullOrWhiteSpace(odataUrl))
                throw new ArgumentException("Invalid URL", nameof(odataUrl));

            var uri = new Uri(odataUrl);

            // Pega apenas o "primeiro nível do path" (ex.: /Company('ABC'))
            var firstSegment = "/";
            if (uri.Segments.Length > 1)
            {
                // Segments geralmente vem como: ["/", "Company('ABC')", ...]
                // Pegamos o primeiro segmento real (depois do "/")
                foreach (var seg in uri.Segments)
                {
                    if (seg == "/") continue;
                    firstSegment += seg; // mantém exatamente como estava no path
                    break;
                }
            }

            // With no path segment this returns just scheme, host and any non-default port. A trailing slash on the
            // segment is removed.
            return $"{uri.Scheme}://{uri.Authority}{firstSegment.TrimEnd('/')}";
        }
    }
}

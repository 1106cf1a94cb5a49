using System;

namespace CalsaRen.Plugin.Services
{
    /// <summary>
    /// Base address of the vendor's web service, without a trailing slash. The environment variable
    /// CALSAREN_API_BASE replaces it, e.g. with the stand-in's address from stubs/VendorWebService.
    /// </summary>
    internal static class VendorApi
    {
        public static string BaseAddress =>
            Environment.GetEnvironmentVariable("CALSAREN_API_BASE") ?? "https://api.wheelvendor.example/simhub-api";
    }
}

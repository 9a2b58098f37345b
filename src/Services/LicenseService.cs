/*
 * Asks the host for a licensing slot on the first check and keeps it once granted, so later checks
 * return true without asking again. While no slot has been granted, each check retries and logs a
 * warning on refusal. Dispose releases the held slot, if there is one.
 */
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using System;

namespace Plugin.App.Services
{
    /// <summary>
    /// The licence is active while a slot of the host's licensing is held.
    /// </summary>
    public sealed class LicenseService(ILicensingService licensingService, Serilog.ILogger logger) : ILicenseService, IDisposable
    {
        private const int ModuleId = 21016;
        private static readonly Guid ClientId = new("6f3c2a1e-8d4b-4c7a-9e5f-2b1d0c9a8e71");
        /// <summary>
        /// Null until a slot is granted; only a successful acquisition sets it.
        /// </summary>
        private IDisposable? _slot;

        public bool IsLicenseActive()
        {
            try
            {
                _slot ??= licensingService.AcquireSlot(ModuleId, ClientId);
                return true;
            }
            catch (InsufficientLicenseException ex)
            {
                logger.Warning(ex, "No licence slot for module {ModuleId}", ModuleId);
                return false;
            }
        }

        public string GetNoLicenseMessage() => "The Dejavoo payment plug-in has no active licence.";

        public void Dispose() => _slot?.Dispose();
    }
}

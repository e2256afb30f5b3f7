/*
 * Hands a factory for the device installation service to ServiceContainer.Register; the factory is
 * passed along, not invoked here.
 */
using System;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;

namespace Lanrinex
{
    public static class Bootstrap
    {
        public static void Begin(Func<IDeviceInstallationService> deviceInstallationService)
        {
            ServiceContainer.Register(deviceInstallationService);
        }
    }
}

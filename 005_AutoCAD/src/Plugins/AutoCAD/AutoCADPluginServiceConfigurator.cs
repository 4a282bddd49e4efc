/*
 * Registers AutoCADRetriever as the single shared IDocumentRetreiver implementation when the host
 * calls ConfigureServices.
 */
using ManicTime;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AutoCAD
{
    public class AutoCADPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, AutoCADRetriever>();
        }
    }
}

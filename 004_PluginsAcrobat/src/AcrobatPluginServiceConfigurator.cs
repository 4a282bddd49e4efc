using ManicTime;

using Microsoft.Extensions.DependencyInjection;


namespace Plugins.Acrobat;

public class AcrobatPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.IDocumentRetreiver, AcrobatRetreiver>();
    }
}

/*
 * Registers the plugin's services with the dependency injection container. These are one
 * GoogleCalendarService built from the plugin's content directory, single shared instances of the
 * loader, fetcher and importer, and the wizard view model.
 */
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
    {
		private readonly Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager.PluginContext _pluginContext;

        public GoogleCalendarPluginServiceConfigurator(Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager.PluginContext pluginContext)
        {
			_pluginContext = pluginContext;
        }
        
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<GoogleCalendarService>(new GoogleCalendarService(_pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            services.AddSingleton<GoogleCalendarImporter>();
            // Transient, so each resolution produces a new view model instead of sharing one.
            services.AddTransient<Wizard.AddGoogleCalendarTimelineViewModel>();

        }
    }
}

/*
 * Registers the Exchange calendar timeline with the host application. ExchangeCalendarPlugin
 * receives its dependencies through its constructor and registers a timeline type that allows
 * several instances, a factory for new ExchangeCalendarTimeline objects and one for
 * SingleGroupActivity entities. It then registers the day view loader, the activity fetcher, the
 * source type and the add-timeline view model factory, all under one type name.
 * ExchangeCalendarPluginServiceConfigurator registers the services that constructor depends on.
 */
using System;
using System.Windows;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Shared;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarLoaderPluginConstants
{
	/// <summary>
	/// Source type and timeline type use the same string, and every registration below is keyed on
	/// it.
	/// </summary>
	public const string SourceTypeName = "ManicTime/ExchangeCalendar";
	public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
}

[Plugin]
public class ExchangeCalendarPlugin
{
	private const string NameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

	public ExchangeCalendarPlugin(
		ITranslator translator,
		ITimelineTypeRegistry timelineTypeRegistry,
		ISourceTypeRegistry sourceTypeRegistry,
		PluginContext pluginContext,
		ExchangeCalendarDayViewLoader loader,
		Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
		ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
	{
		// The name is read through the translator each time the delegate runs, not once at
		// registration.
		var timelineType =
			new TimelineType(
					pluginContext.Spec,
					ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
					() => translator.GetTranslation(NameTranslationKey))
				.WithAllowMultipleInstances(true);
		timelineTypeRegistry.RegisterTimelineFactory(
			ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
			() => new ExchangeCalendarTimeline(timelineType, "", "", timeline => timeline.TimelineType.GetDefaultDisplayName()));

		timelineTypeRegistry.RegisterTimeline(timelineType);
		timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
			ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

		// The loader and fetcher passed in are single instances registered as singletons, so every
		// timeline of this type shares them.
		sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, loader);
		sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName,
			exchangeCalendarActivityFetcher);
		sourceTypeRegistry.RegisterSourceType(
			new SourceType(
					ExchangeCalendarLoaderPluginConstants.SourceTypeName,
					() => translator.GetTranslation(NameTranslationKey),
					50)
				.WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
				.WithIcon32Path(
					"Finkit.ManicTime.ClientPlugins.ExchangeCalendarLoaderPlugin;component/Resources/Icon32.png")
				.WithGetDescription(() =>
					translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));
		sourceTypeRegistry.RegisterAddTimelineViewModelFactory(
			ExchangeCalendarLoaderPluginConstants.SourceTypeName,
			createAddExchangeCalendarSourceTimelineViewModel);
	}
}

public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
{
	public void ConfigureServices(IServiceCollection services)
	{
		services.AddSingleton<Office365Authentication>();
		services.AddSingleton<Office365Credentials>();
		// Transient, so each resolution yields a new view model, unlike the singletons registered
		// around it.
		services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
		// Singleton, so GetEvents and any other consumer receive the same calendar service
		// instance.
		services.AddSingleton<Office365CalendarService>();
		services.AddSingleton<ExchangeCalendarActivityFetcher>();
		services.AddSingleton<ExchangeCalendarDayViewLoader>();
	}


}

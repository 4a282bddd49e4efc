// Stand-in of the host's plug-in loading: configurators, container, [Plugin] classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ActivityTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.WindowEventTracker;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public string AssemblyDir { get; set; }
        public string ContentDir { get; set; }
        public string Spec { get; set; }
    }
}

namespace ManicTime.Client.Tracker.EventTracking.PluginManager
{
    using Finkit.ManicTime.Shared.Plugins;
    using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

    /// <summary>What the host holds of its loaded plug-ins.</summary>
    public class PluginHost
    {
        public List<object> Plugins { get; } = new();
        public List<IDocumentRetreiver> DocumentRetreivers { get; } = new();
        public List<IApplicationStatusProvider> StatusProviders { get; } = new();
        public IServiceCollection HostServices { get; } = new ServiceCollection();
        public TimelineRegistry Timelines { get; } = new();

        public PluginHost()
        {
            HostServices.AddSingleton<Finkit.ManicTime.Client.ISourceTypeRegistry>(Timelines);
            HostServices.AddSingleton<Finkit.ManicTime.Plugins.Timelines.ITimelineTypeRegistry>(Timelines);
            HostServices.AddSingleton<Finkit.ManicTime.Plugins.Timelines.ITimelineFactory>(Timelines);
            HostServices.AddSingleton<Finkit.ManicTime.Plugins.ITimelineEntityFactory>(Timelines);
            HostServices.AddSingleton<Finkit.ManicTime.Plugins.ITranslator, Translator>();
            HostServices.AddSingleton<Finkit.ManicTime.Common.Servers.Repositories.IPE, PlainPasswords>();
        }

        public void Load(Assembly assembly, string contentDir)
        {
            var context = new PluginContext
            {
                AssemblyDir = Path.GetDirectoryName(assembly.Location),
                ContentDir = contentDir,
                Spec = assembly.GetName().Name
            };
            var services = new ServiceCollection();
            foreach (var service in HostServices)
                ((ICollection<ServiceDescriptor>)services).Add(service);
            services.AddSingleton(context);
            var types = LoadableTypes(assembly);
            foreach (var type in types.Where(t => !t.IsAbstract && typeof(global::ManicTime.IServiceConfigurator).IsAssignableFrom(t)))
                ((global::ManicTime.IServiceConfigurator)Create(type, t => t == typeof(PluginContext) ? context : null)).ConfigureServices(services);
            var provider = services.BuildServiceProvider();
            foreach (var type in types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                Plugins.Add(Create(type, t => Resolve(provider, t)));
            DocumentRetreivers.AddRange(provider.GetServices<IDocumentRetreiver>());
            DocumentRetreivers.Sort((a, b) => CallOrder(a).CompareTo(CallOrder(b)));
            StatusProviders.AddRange(provider.GetServices<IApplicationStatusProvider>());
            StatusProviders.Sort((a, b) => Priority(b).CompareTo(Priority(a)));
        }

        /// <summary>Asks each document retriever in call order; a failing one is logged and skipped.</summary>
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            foreach (var retreiver in DocumentRetreivers)
            {
                try
                {
                    var document = retreiver.GetDocument(application);
                    if (document != null)
                        return document;
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
            return null;
        }

        /// <summary>The status that the first provider, by priority, has for the process.</summary>
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process)
        {
            return StatusProviders.Select(p => p.GetApplicationStatus(process, IntPtr.Zero)).FirstOrDefault(s => s != null);
        }

        private static ApplicationStatusPriority Priority(object provider) =>
            provider.GetType().GetCustomAttribute<ApplicationStatusProviderAttribute>()?.ApplicationStatusPriority ?? ApplicationStatusPriority.Average;

        // Types whose base cannot load here (WPF views) are left out.
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }

        private static int CallOrder(object retreiver) =>
            retreiver.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0;

        private static object Create(Type type, Func<Type, object> resolve)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return ctor.Invoke(ctor.GetParameters().Select(p => resolve(p.ParameterType)).ToArray());
        }

        private static object Resolve(IServiceProvider provider, Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>))
                return typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { provider });
            return provider.GetRequiredService(type);
        }

        private static Func<T> Factory<T>(IServiceProvider provider) => () => provider.GetRequiredService<T>();
    }
}

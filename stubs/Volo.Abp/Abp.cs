// Stand-in for ABP (Volo.Abp), which no registry here serves.
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.DependencyInjection
{
    public interface ITransientDependency
    {
    }
}

namespace Volo.Abp.Modularity
{
    public class ServiceConfigurationContext
    {
        public IServiceCollection Services { get; set; }
    }

    public abstract class AbpModule
    {
        internal IServiceCollection Services;

        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        protected void Configure<TOptions>(IConfiguration configuration) where TOptions : class
        {
            Services.Configure<TOptions>(configuration);
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpServiceCollectionExtensions
    {
        public static IConfiguration GetConfiguration(this IServiceCollection services)
        {
            return services.BuildServiceProvider().GetService<IConfiguration>();
        }

        public static void AddApplication<TStartupModule>(this IServiceCollection services) where TStartupModule : AbpModule, new()
        {
            foreach (var type in typeof(TStartupModule).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(ITransientDependency).IsAssignableFrom(t)))
            {
                services.AddTransient(type.GetInterface("I" + type.Name) ?? type, type);
            }
            // Only the startup module's ConfigureServices runs here; ABP also runs
            // PreConfigureServices, PostConfigureServices and the hooks of dependent modules,
            // scanning their assemblies too.
            new TStartupModule { Services = services }.ConfigureServices(new ServiceConfigurationContext { Services = services });
        }
    }
}

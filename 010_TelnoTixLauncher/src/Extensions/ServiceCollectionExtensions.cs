/*
 * Registers the launcher's services for dependency injection: Serilog-backed logging, three typed
 * HTTP clients, a singleton navigation service and update store, transient view models and a
 * factory that resolves view models by type. Each HTTP client gets its own retry and
 * circuit-breaker instances, so an open circuit on one does not block the others. The analytics
 * client also presents a client certificate.
 */
using System;
using System.Net.Http;
using System.Threading;
using TelnoTix.Launcher.Core;
using TelnoTix.Launcher.Services;
using TelnoTix.Launcher.Stores;
using TelnoTix.Launcher.Utilities;
using TelnoTix.Launcher.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace TelnoTix.Launcher.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddApplicationLogging(this IServiceCollection services)
    {
        services.AddLogging(builder =>
        {
            // Clearing the default providers leaves Serilog as the only sink; with no logger
            // passed, AddSerilog writes through the static Log.Logger.
            builder.ClearProviders();
            builder.AddSerilog();
        });
    }

    public static void AddHttpServices(this IServiceCollection services)
    {
        // The update client gives up after 10 seconds, while the download client below allows two
        // hours for large files.
        services.AddHttpClient<IUpdateService, UpdateService>(client => { client.Timeout = TimeSpan.FromSeconds(10); })
            .SetHandlerLifetime(Timeout.InfiniteTimeSpan)
            .AddPolicyHandler(HttpPolicyUtility.GetRetryPolicy())
            .AddPolicyHandler(HttpPolicyUtility.GetCircuitBreakerPolicy());

        services.AddHttpClient<IDownloadService, DownloadService>(client => { client.Timeout = TimeSpan.FromHours(2); })
            .SetHandlerLifetime(Timeout.InfiniteTimeSpan)
            .AddPolicyHandler(HttpPolicyUtility.GetRetryPolicy())
            .AddPolicyHandler(HttpPolicyUtility.GetCircuitBreakerPolicy());

        services.AddHttpClient<IAnalyticsService, SteelSeriesAnalyticsService>()
            .SetHandlerLifetime(Timeout.InfiniteTimeSpan)
            .AddPolicyHandler(HttpPolicyUtility.GetRetryPolicy())
            .AddPolicyHandler(HttpPolicyUtility.GetCircuitBreakerPolicy())
            .ConfigurePrimaryHttpMessageHandler(() =>
            {
                // The certificate is attached by hand, SslProtocols.None leaves the TLS version to
                // the operating system, and server certificates are judged by RegisterCallback.
                var handler = new HttpClientHandler
                {
                    ClientCertificateOptions = ClientCertificateOption.Manual,
                    SslProtocols = System.Security.Authentication.SslProtocols.None,
                    ClientCertificates = { SteelSeriesUtility.GetGGCertificate() },
                    ServerCertificateCustomValidationCallback = SslCertificateUtility.RegisterCallback
                };

                return handler;
            });
    }

    public static void AddApplicationDependencies(this IServiceCollection services)
    {
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<UpdateStore>();

        // Transient registration gives a fresh view model on each resolve.
        services.AddTransient<VerificationViewModel>();
        services.AddTransient<DownloadViewModel>();
        services.AddTransient<ProcessUpdateViewModel>();
        services.AddTransient<LaunchViewModel>();
        services.AddTransient<ErrorViewModel>();

        // The factory resolves a view model by its type; a type that is not registered throws from
        // GetRequiredService.
        services.AddSingleton<Func<Type, ViewModel>>(serviceProvider => viewModelType => (ViewModel)serviceProvider.GetRequiredService(viewModelType));
        services.AddSingleton<MainWindowViewModel>();
        services.AddSingleton<MainWindow>();
    }
}

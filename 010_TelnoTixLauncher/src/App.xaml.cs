/*
 * Starts and stops the launcher. On startup it prepares the app data folder, exports environment
 * variables and arguments when not in production, parses the launch arguments into the shared
 * AppUtility.LaunchOptions, builds the logger, runs the legacy migration, builds the dependency
 * container and shows the main window resolved from it. The order matters: the logger needs the
 * parsed options, and the window and its view model can only be resolved once the container
 * exists. On exit it disposes the container, deletes the temp folder and flushes the log.
 */
using System;
using System.Windows;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.Utilities;
using TelnoTix.Launcher.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace TelnoTix.Launcher;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
	private ServiceProvider _serviceProvider = null!;

	protected override void OnStartup(StartupEventArgs e)
	{
		AppUtility.EnsureAppDataPath();
		
		if (!AppUtility.IsProduction)
		{
			AppUtility.ExportEnvironmentVariables();
			AppUtility.ExportLaunchArguments(e.Args);
		}

		var launchOptions = AppUtility.ProcessLaunchArguments(e.Args);
		AppUtility.LaunchOptions = launchOptions;

		// Created only after the arguments are parsed so the debug-log switch from the command
		// line takes effect.
		Log.Logger = LoggerUtility.CreateLogger(launchOptions.DebugLogEnabled);

		LegacyUtility.MigrateToNewFlow();

		SetupDependencyInjection();
		SetupMainWindow();

		base.OnStartup(e);

		Log.Information("Application starting...");
	}


	protected override void OnExit(ExitEventArgs e)
	{
		Log.Information("Application shutting down...");

		// The null-conditional covers an exit before the container was built, since the field
		// starts as null.
		_serviceProvider?.Dispose();
		FileUtility.DeleteTempFolder();
		Log.CloseAndFlush();
		base.OnExit(e);
	}

	private void SetupDependencyInjection()
	{
		var services = new ServiceCollection();
		ConfigureServices(services);
		// ValidateOnBuild fails here if any registration cannot be constructed, and ValidateScopes
		// throws when a scoped service is resolved from the root provider.
		_serviceProvider = services.BuildServiceProvider(new ServiceProviderOptions
		{
			ValidateScopes = true, ValidateOnBuild = true
		});
	}

	private static void ConfigureServices(IServiceCollection services)
	{
		services.AddApplicationLogging();
		services.AddHttpServices();
		services.AddApplicationDependencies();
	}

	private void SetupMainWindow()
	{
		MainWindow = _serviceProvider.GetRequiredService<MainWindow>()
		             ?? throw new InvalidOperationException("MainWindow is null!");

		// The view model is attached before Show so bindings resolve on first render.
		MainWindow.DataContext = _serviceProvider.GetRequiredService<MainWindowViewModel>();
		MainWindow.Show();
	}
}

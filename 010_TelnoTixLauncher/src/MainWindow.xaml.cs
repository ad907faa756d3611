/*
 * Main launcher window, built by the container. On its first activation it raises the process to
 * the foreground and reports a launcher-opened analytics event; it can be dragged with the left
 * mouse button.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using TelnoTix.Launcher.Analytics;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.Services;

namespace TelnoTix.Launcher;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
	private readonly IAnalyticsService _analyticsService;

	public MainWindow(IAnalyticsService analyticsService)
	{
		_analyticsService = analyticsService;
		InitializeComponent();
		Activated += OnActivated;
	}

	private void OnActivated(object? sender, EventArgs e)
	{
		// Unsubscribing first makes this run only on the first activation, not every time the
		// window regains focus.
		Activated -= OnActivated;
		Process.GetCurrentProcess().BringToForeground();
		SendLauncherOpenedEvent();
	}

	private void Window_MouseDown(object sender, MouseButtonEventArgs e)
	{
		if (e.LeftButton == MouseButtonState.Pressed)
		{
			DragMove();
		}
	}

	private void SendLauncherOpenedEvent()
	{
		var analyticsEvent = new LauncherEventAppStarted("launcher");
		// The returned task is not awaited, so the window never waits on the analytics call.
		_analyticsService.SendEventAsync(analyticsEvent);
	}
}

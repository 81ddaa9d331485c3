/*
 * Builds the app's service container. It registers fonts under the aliases the pages use, and one
 * shared instance each of the shell helper, USB reader, view model and page, which the App then
 * receives.
 */
using VelmeRen.Utils;
using VelmeRen.ViewModels;

namespace VelmeRen;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				fonts.AddFont("materialdesignicons-webfont.ttf", "MaterialDesignIcons");
			});

		// One ShellCommandHelper keeps the single authorization for every privileged run.
		builder.Services.AddSingleton<ShellCommandHelper>();
		builder.Services.AddSingleton<USBInfoProvider>();
		builder.Services.AddSingleton<MainViewModel>();
		builder.Services.AddSingleton<MainPage>();

		return builder.Build();
	}
}
